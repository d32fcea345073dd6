using System.Collections;
using TMPro;
using UnityEngine;
using QuickPool;

/// <summary>
/// Timer bomb: the pooled "timer_bomb_{color}" sprite with a "counter" text that shows the turns
/// left. The counter is refreshed whenever the state reports a change (a turn passed or the timer
/// was reset). The explosion that fails the level is shown by the field (OnTimeBombBoom).
/// </summary>
public class TimerBombBrickViewState : BaseBrickViewState
{
    /// <summary>
    /// From this many turns left down, each change plays "alarm" instead of "tick".
    /// </summary>
    private const int ALARM_TURNS = 3;

    public TimerBombBrickViewState() { }

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);
        AddIdleState(view);
    }

    private void AddIdleState(BrickView view)
    {
        DespawnBomb();
        _anim = PFPoolManager.Instance.Spawn("timer_bomb_" + _brick.color.id, false);
        if (_anim == null)
        {
            return;
        }

        _anim.transform.SetParent(view.brickLayer.transform, false);
        UpdateCounter();
    }

    private void UpdateCounter()
    {
        TimerBombBrickState state = _brick.State as TimerBombBrickState;
        Transform counter = _anim.transform.Find("counter");
        if (state == null || counter == null)
        {
            return;
        }

        TextMeshPro text = counter.GetComponent<TextMeshPro>();
        if (text != null)
        {
            text.text = state.TurnsLeft.ToString();
        }
    }

    public override void OnStateSpecificDataChanged()
    {
        if (_anim == null || _brick == null)
        {
            return;
        }

        UpdateCounter();

        TimerBombBrickState state = _brick.State as TimerBombBrickState;
        Animator animator = _anim.GetComponent<Animator>();
        if (state != null && animator != null)
        {
            animator.Play(state.TurnsLeft <= ALARM_TURNS ? "alarm" : "tick");
        }
    }

    public override void OnColorChanged()
    {
        if (_view == null || _brick == null)
        {
            return;
        }

        AddIdleState(_view);
    }

    public override void DespawnStateObject()
    {
        DespawnBomb();
    }

    /// <summary>
    /// The pooled object is put back in its idle look (splash off, sprite on) for reuse.
    /// </summary>
    private void DespawnBomb()
    {
        if (_view != null)
        {
            _view.SetDefaultState();
        }
        if (_anim == null)
        {
            return;
        }

        _anim.Despawn();
        Transform splash = _anim.transform.Find("splash");
        if (splash != null)
        {
            splash.gameObject.SetActive(false);
        }
        SpriteRenderer sprite = _anim.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.enabled = true;
        }
        _anim = null;
    }

    public override void Clear()
    {
        DespawnBomb();
        base.Clear();
    }

    /// <summary>
    /// A defused bomb (matched away) shows the splash, hides the sprite and is removed after 0.5 s.
    /// </summary>
    public override void OnBrickBlow(bool isForcedSimple)
    {
        base.OnBrickBlow(isForcedSimple);
        if (_anim != null)
        {
            Transform splash = _anim.transform.Find("splash");
            if (splash != null)
            {
                splash.gameObject.SetActive(true);
            }
            SpriteRenderer sprite = _anim.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                sprite.enabled = false;
            }
        }

        _brick = null;
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    private IEnumerator OnBlow()
    {
        yield return new WaitForSeconds(0.5f);
        DespawnBomb();
        if (_view != null)
        {
            _view.fieldView.RemoveBrickView(_view);
        }
    }
}
