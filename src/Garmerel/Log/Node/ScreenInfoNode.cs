/*
 * HUD toggle node whose OnToggle only passes the new state on to HUDNode's own handling.
 */
namespace Garmerel.Log.Node
{
    public class ScreenInfoNode : HUDNode
    {
        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);
        }
    }
}
