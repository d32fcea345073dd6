/*
 * Free-boost panel that pops its circle in, then spins the rays clockwise while it stays active. A
 * click disables the button and shrinks the boost image away.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;


public class FreePanelController : ButtonPanelController
{
    private const float RAY_SPEED = 30;

    [SerializeField]
    private Transform _circle;
    [SerializeField]
    private Transform _boostTemplate;
    [SerializeField]
    private Transform _rays;
    
    /// <summary>
    /// Ray speed multiplier: 1 after ShowAppearing, 4 after SpeedupRays.
    /// </summary>
    private float _raySpeedKoef = 1;

    public void ResetAll()
    {
        _circle.localScale = new Vector3(0, 0, 1);
        _boostTemplate.localScale = new Vector3(1, 1, 1);
    }

    public void ShowAppearing()
    {
        _raySpeedKoef = 1;
        _button.interactable = true;

        ResetAll();
        gameObject.SetActive(true);

        _circle.DOScale(1, 0.1f).SetEase(Ease.OutBack, 2).OnComplete(() =>
        {
            // The panel may be hidden during the 0.1 s pop, and a coroutine cannot be started on
            // an inactive object.
            if (gameObject.activeSelf)
            {
                StartCoroutine(RotateRaysCrtn());
            }
        });
    }

    public void SpeedupRays()
    {
        _raySpeedKoef = 4;
    }

    public void HideBoostTemplate()
    {
        _boostTemplate.DOScale(0, 0.2f);
    }

    private IEnumerator RotateRaysCrtn()
    {
        while (true)
        {
            yield return null;
            // Each frame turns the rays by -30 × koef × deltaTime degrees; at 60 fps with koef 4
            // that is -2 per frame, or 120 degrees per second.
            _rays.rotation *= Quaternion.Euler(0, 0, -RAY_SPEED * _raySpeedKoef * Time.deltaTime);
        }
    }

    protected override void ButtonClickHandler()
    {
        _button.interactable = false;
        HideBoostTemplate();
    }

    protected override string ButtonText
    {
        get { return Localization.Instance.locale.progressPanel.free; }
    }
}
