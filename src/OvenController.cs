/*
 * Once quest 13 is completed, a tap toggles a target decor object.
 */
using UnityEngine;

public class OvenController : DecorController {

	[SerializeField] GameObject _targetDecor;

	public override void TapHandler()
	{
		base.TapHandler();
	}

    protected override void TapEventStart()
	{
		base.TapEventStart();
        if (UserData.Instance.quest.IsCompleted(13))
        {
            Transform targetVisualElement = _targetDecor.transform.Find("decor");

            // If the target's "decor" child exists and is active, the target flips; otherwise it
            // is forced on.
            if (targetVisualElement && targetVisualElement.gameObject.activeSelf)
                _targetDecor.SetActive(!_targetDecor.activeSelf);
            else
                _targetDecor.SetActive(true);
        }
	}
}
