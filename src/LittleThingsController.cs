/*
 * Shows a sprite effect that follows a target and fades in. It counts "end" state events from one
 * or two effect animators, and once enough have arrived it fades out in Update, calls the end
 * callback and destroys itself. Show must run first, because it sets the position sources, repeat
 * count, callback and renderer list that Update and FadeAll read.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class LittleThingsController : MonoBehaviour
{
    private Action _onEffectEnd;

    [SerializeField]
    private AnimatorStateEvent stateEventEffect1;
    [SerializeField]
    private AnimatorStateEvent stateEventEffect2;

    /// <summary>
    /// Number of "end" events received so far; OnActionEnd compares it with _repeatCount.
    /// </summary>
    private int _endActionCount;
    /// <summary>
    /// Alpha lost per second while fading, so a fully opaque sprite disappears after about 0.67
    /// seconds.
    /// </summary>
    private const float FADE_SPEED = 1.5f;

    private int _repeatCount = 2;
    private bool _needFade = false;

    private SpriteRenderer[] _renderers;

    private Transform _objHead;
    private Transform _obj;
    private Vector3 _objVector;

    private Vector3 _curPos;

    bool _doubleThing;

    public void Show(Transform objHead, Vector3 objVector, Transform obj = null, int repeatCount = 2, bool doubleThing = false, Action onEnd = null)
    {
        _doubleThing = doubleThing;

        if (stateEventEffect1 != null)
        {
            stateEventEffect1.statesEnterActions.Add("end", OnActionEnd);
        }

        if (stateEventEffect2 != null && _doubleThing)
        {
            stateEventEffect2.statesEnterActions.Add("end", OnActionEnd);
        }

        _objHead = objHead;
        _obj = obj;
        _objVector = objVector;
        // With obj given, the effect takes x and z from objHead and y from obj; without it,
        // objVector is a fixed world position. Update repeats this every frame.
        _curPos = obj == null ? objVector : new Vector3(objHead.position.x, obj.position.y, objHead.position.z);
        transform.position = _curPos;

        _repeatCount = repeatCount;

        if (_doubleThing)
        {
            // For example, repeatCount = 2 with two effects means waiting for 4 "end" events.
            _repeatCount *= 2;
        }

        _onEffectEnd = onEnd;

        // Inactive renderers are taken too: the object itself may still be inactive until the
        // SetActive below.
        _renderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

        foreach (var item in _renderers)
        {
            item.color = new Color(item.color.r, item.color.g, item.color.b, 0);
        }

        gameObject.SetActive(true);
        foreach (var item in _renderers)
        {
            item.DOFade(1, 0.5f);
        }
    }

    private void OnActionEnd()
    {
        _endActionCount++;

        // Uses >= so that events beyond the target leave the fade switched on.
        if (_endActionCount >= _repeatCount)
        {
            _needFade = true;
        }
    }

    private void FadeAll()
    {
        bool _firstOneIsDone = false;

        foreach (var item in _renderers)
        {
            if (item != null)
            {
                Color color = item.color;
                color = new Color(color.r, color.g, color.b, color.a - Time.deltaTime * FADE_SPEED);
                item.color = color;

                // The first renderer whose alpha drops below zero calls the callback once in this
                // pass and destroys the whole effect object.
                if (color.a < 0)
                {

                    if (_onEffectEnd != null && !_firstOneIsDone)
                    {
                        _onEffectEnd();
                        _firstOneIsDone = true;
                    }

                    Destroy(gameObject);
                }
            }
        }
    }

    public void FadeAllManually()
    {
        _needFade = true;
    }

    void Update()
    {
        if (_needFade)
        {
            FadeAll();
        }

        _curPos = _obj == null ? _objVector : new Vector3(_objHead.position.x, _obj.position.y, _objHead.position.z);
        transform.position = _curPos;
    }
}
