/*
 * Plays a named sound through AudioManager when the pointer clicks this object; ButtonPressed only
 * logs the selected object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AudioClickController : MonoBehaviour, IPointerClickHandler
{
    public string SoundName = "click";

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.Instance.ButtonPressed(SoundName);
    }

    public void ButtonPressed(PointerEventData ev)
    {
        Debug.Log(ev.selectedObject);
    }
}
