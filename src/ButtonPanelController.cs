/*
 * Base for progress-panel buttons. Start wires the button and sets its label from ButtonText. A
 * click runs the subclass handler and then raises OnClick, but only while the ProgressPanel found
 * at Start reports a free cell.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class ButtonPanelController : MonoBehaviour
{
    [SerializeField]
    protected Button _button;
    [SerializeField]
    protected Text _buttonText;

    private ProgressPanel _progressPanel;

    public event Action OnClick;

    protected abstract void ButtonClickHandler();


    protected virtual void Start()
    {
        _progressPanel = FindObjectOfType<ProgressPanel>();
        _button.onClick.AddListener(OnButtonClick);

        if (_buttonText != null)
        {
            _buttonText.text = ButtonText;
        }
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        // Makes the button interactable again before hiding, so the next Show starts with a usable
        // button.
        Activate();
        gameObject.SetActive(false);
    }

    public virtual void HideButton()
    {
        _button.gameObject.SetActive(false);
    }

    private void OnButtonClick()
    {
        if (!_progressPanel.FreeCellExists())
        {
            return;
        }

        ButtonClickHandler();
        OnClick?.Invoke();
    }

    /// <summary>
    /// Placeholder label that subclasses replace with localized text.
    /// </summary>
    protected virtual string ButtonText
    {
        get { return "[N/A]"; }
    }

    public virtual void Activate()
    {
        _button.interactable = true;
    }

    public virtual void Deactivate()
    {
        _button.interactable = false;
    }
}
