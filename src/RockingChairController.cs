using DG.Tweening;
using UnityEngine;

/// <summary>
/// The rocking chair of the house. Swing rocks it a few times (quest 184, when the cover tears).
/// </summary>
public class RockingChairController : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Transform _chair;
    [SerializeField] private float _angle = 8f;
    [SerializeField] private int _swings = 3;

    public void Swing()
    {
        // The chair's own animation when it has one; otherwise the chair model rocks on its x axis.
        if (_animator != null && _animator.isActiveAndEnabled)
        {
            _animator.Play("swing");
            return;
        }

        Transform chair = _chair != null ? _chair : transform;
        Vector3 rest = chair.localEulerAngles;
        chair.DOKill();
        Sequence seq = DOTween.Sequence();
        for (int i = 0; i < _swings; i++)
        {
            // Each swing is smaller than the one before.
            float angle = _angle * (_swings - i) / _swings;
            seq.Append(chair.DOLocalRotate(rest + new Vector3(angle, 0, 0), 0.4f).SetEase(Ease.InOutSine));
            seq.Append(chair.DOLocalRotate(rest - new Vector3(angle, 0, 0), 0.4f).SetEase(Ease.InOutSine));
        }
        seq.Append(chair.DOLocalRotate(rest, 0.3f).SetEase(Ease.OutSine));
    }
}
