/*
 * Rate window variant that requires a message below five stars, and whose Rate always sets both
 * rating flags and opens the store page.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Native.Crossplatform;
using Garmerel;

public class RateFakeWindow : RateWindow
{
    [SerializeField]
    private InputField _message;
    [SerializeField]
    private Text _messagePlaceholder;
    public override void Load(params object[] options)
    {
        base.Load(options);
        _messagePlaceholder.text = Localization.Instance.locale.windows.rate.messagePlaceholder;
        _message.onValueChanged.AddListener((string _) => UpdateButton());
    }
    protected override void UpdateButton()
    {
        // && binds tighter than ||: five stars is enough alone, 1 to 4 stars need non-empty text,
        // and zero stars never enables the button.
        _rateBtn.interactable = _starsSetted == 5 || _starsSetted > 0 && !string.IsNullOrEmpty(_message.text);
    }
    protected override void Rate()
    {
        UserData.Instance.rate.Rated5Stars = true;
        UserData.Instance.rate.CloseWithLowRating = true;
        Store.OpenAppPage();
    }
}
