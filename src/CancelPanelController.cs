/*
 * Cancel panel that shows a boost's icon; a click hides the panel before the base raises OnClick.
 */
using UnityEngine;
using UnityEngine.UI;


public class CancelPanelController : ButtonPanelController
{
    [SerializeField]
    private Image _boostIcon;

    public void ShowAppearing(int boostId)
    {
        SetBoostIcon(boostId);
        gameObject.SetActive(true);
    }

    private void SetBoostIcon(int boostId)
    {
        // The icon is loaded by boost id from Resources; for example, id 7 gives
        // Pictures/Boosts/boost_7.
        var sprite = Resources.Load<Sprite>($"Pictures/Boosts/boost_{boostId}");
        _boostIcon.overrideSprite = sprite;
        var iconAspect = _boostIcon.GetComponent<ImageAspectController>();
        iconAspect.Setup();
    }


    protected override void ButtonClickHandler()
    {
        gameObject.SetActive(false);
    }

    protected override string ButtonText
    {
        get { return Localization.Instance.locale.progressPanel.cancel; }
    }
}
