/*
 * Level-screen popup that borrows the level's MoneyBoxTurnsPanel. Load stores the close callback
 * from options[0], sets collapsed start values for the background and title, and gets the panel
 * from LevelScreen. Show moves the panel under this window and runs a tween sequence that unrolls
 * the background, brings in the title and slides the panel into place. Start schedules an
 * automatic Close after 3 s. CloseAnimation collapses everything, and OnClose runs the stored
 * callback.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoneyBoxTurnsWindow : WindowController
{
    [SerializeField] private Image _bg;
    [SerializeField] private TMPro.TMP_Text _title;

    
    
    
    private Action _onCloseCallback;
    
    private MoneyBoxTurnsPanel _moneyBoxTurnsPanel;
    private RectTransform _moneyBoxTurnsPanelRect;

    public override void Load(object[] options)
    {
        base.Load();
        
        _title.text = Localization.Instance.locale.windows.moneyBoxOffer.titleOnlevel;
        InitializeAnimation();
        // options[0] must be an Action or null; OnClose checks for null.
        _onCloseCallback = (Action)options[0];
        _moneyBoxTurnsPanel = LevelScreen.MoneyBoxTurnPanel;
        _moneyBoxTurnsPanelRect = _moneyBoxTurnsPanel.GetComponent<RectTransform>();
    }

    private void InitializeAnimation()
    {
        var color = _bg.color;
        color.a = 0;
        _bg.color = color;
        // Start state: background width -1800, title at double scale, everything transparent. Show
        // tweens away from these values and CloseAnimation tweens back.
        _bg.GetComponent<RectTransform>().sizeDelta = new Vector2(-1800, 1);
        _title.GetComponent<RectTransform>().localScale = new Vector3(2, 2, 2);
        _title.alpha = 0;
    }
    

    public override void Show()
    {
        base.Show();

        // Reparenting with the default world-position flag keeps the panel where it was on screen
        // before it starts moving.
        _moneyBoxTurnsPanelRect.SetParent(transform);

        // Timeline: background fades and widens to 200 over 0.4 s, then grows to 500x300 by 0.8 s.
        // At 0.6 s the title scales and fades in and the panel moves for 1.5 s, so the sequence
        // ends near 2.1 s.
        Sequence seq = DOTween.Sequence().OnComplete(() =>
        {
            _moneyBoxTurnsPanelRect.SetParent(_bg.transform, true);
        }); 
        
        seq.Insert(0, _bg.DOFade(1, 0.4f));
        seq.Insert(0, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(200, 1), 0.4f));
        // Insert returns the Sequence, so this SetEase applies to the whole sequence, not just
        // this tween.
        seq.Insert(0.4f, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(500, 300), 0.4f)).SetEase(Ease.OutBack);
        
        seq.Insert(0.6f,_title.GetComponent<RectTransform>().DOScale(Vector3.one, 0.5f));
        // When the panel reaches its anchor, it shows the crystal text.
        seq.Insert(0.6f, _moneyBoxTurnsPanelRect.DOAnchorPos(new Vector2(-30f, -33f), 1.5f).OnComplete(_moneyBoxTurnsPanel.ShowCrystalText));
        seq.Insert(0.6f, _title.DOFade(1, 0.5f));
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _moneyBoxTurnsPanel.DOKill();
        
        Sequence seq = DOTween.Sequence(); 
        
        float timeOfStart = 0f;
        
        // At 0 s the background flattens to 500x1 and the panel fades. At 0.3 s the background
        // collapses to -1800 and fades while the title shrinks and fades. onAnimateComplete runs
        // at about 0.6 s.
        seq.Insert(timeOfStart, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(500, 1), 0.3f));
        seq.Insert(timeOfStart, _moneyBoxTurnsPanelRect.GetComponent<CanvasGroup>().DOFade(0, 0.2f));

        seq.Insert(timeOfStart + 0.3f, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(-1800, 1), 0.3f));
        seq.Insert(timeOfStart + 0.3f, _bg.DOFade(0, 0.3f));
        
        seq.Insert(timeOfStart + 0.3f,_title.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.3f));
        seq.Insert(timeOfStart + 0.3f, _title.DOFade(0, 0.3f));

        seq.OnComplete(() =>
        {
            onAnimateComplete();
        });
    }

    public override void Hide()
    {
        base.Hide();
    }

    private void Start()
    {
        // The 3 s timer runs from Start and closes the window regardless of input, shortly after
        // the roughly 2.1 s show sequence ends.
        StartCoroutine(CloseTimeout());
    }

    private IEnumerator CloseTimeout()
    {
        yield return new WaitForSeconds(3);
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
        
        // The callback runs after the base close handling.
        if(_onCloseCallback != null)
            _onCloseCallback();
    }
}
