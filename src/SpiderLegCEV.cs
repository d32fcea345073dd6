/*
 * Shows one leg of a spider element as an animated prefab in the cell's front layer. Load
 * registers the view as the element's feedback listener, creates the leg hidden, and places it by
 * the element's Index. Indexes 0–3 sit on the right and are mirrored horizontally, and 4–7 sit on
 * the left. On each side the legs run from lower to upper, using vertical flips and ±45° tilts.
 * The leg appears 0.7s after the level's start animation ends. OnDestroyed plays "hide" and
 * destroys the leg one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpiderLegCEV : BaseCellElementView, IFeedbacker
{
    private SpiderLegCED _legElement;
    private GameObject _anim;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        // Direct cast, so a data element of any other type throws here.
        _legElement = (SpiderLegCED)element;
        _legElement.feedbackListener = this;

        GameObject legResource = Resources.Load<GameObject>("Level/ivy_leg");
        _anim = Object.Instantiate(legResource, _view.frontLayer);
        // Stays inactive until ShowLeg, so the leg does not appear during the level's start
        // animation.
        _anim.SetActive(false);

        // An Index outside 0–7 leaves the prefab's own position, scale and rotation.
        switch (_legElement.Index)
        {
            case 0:
                _anim.transform.localPosition = new Vector3(21f, -20f, 0f);
                // Negating x flips whatever scale the prefab starts with, so the result depends on
                // the prefab's initial scale.
                _anim.transform.localScale = new Vector3(-_anim.transform.localScale.x, _anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                _anim.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
                break;
            case 1:
                _anim.transform.localPosition = new Vector3(21f, 0f, 0f);
                _anim.transform.localScale = new Vector3(-_anim.transform.localScale.x, _anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                break;
            case 2:
                _anim.transform.localPosition = new Vector3(21f, 0f, 0f);
                _anim.transform.localScale = new Vector3(-_anim.transform.localScale.x, -_anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                break;
            case 3:
                _anim.transform.localPosition = new Vector3(21f, 20f, 0f);
                _anim.transform.localScale = new Vector3(-_anim.transform.localScale.x, -_anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                _anim.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                break;

            case 4:
                _anim.transform.localPosition = new Vector3(-21f, -20f, 0f);
                _anim.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                break;
            case 5:
                _anim.transform.localPosition = new Vector3(-21f, 0f, 0f);
                break;
            case 6:
                _anim.transform.localPosition = new Vector3(-21f, 0f, 0f);
                _anim.transform.localScale = new Vector3(_anim.transform.localScale.x, -_anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                break;
            case 7:
                _anim.transform.localPosition = new Vector3(-21f, 20f, 0f);
                _anim.transform.localScale = new Vector3(_anim.transform.localScale.x, -_anim.transform.localScale.y,
                    _anim.transform.localScale.z);
                _anim.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
                break;
        }

        if (LevelScreen.Instance.IsStartAnimDone)
        {
            ShowLeg();
        }
        else
        {
            // Otherwise waits for the event. ShowLeg unsubscribes itself, so it runs once.
            LevelScreen.Instance.OnStartAnimDone += ShowLeg;
        }
    }

    private void ShowLeg()
    {
        LevelScreen.Instance.OnStartAnimDone -= ShowLeg;
        // The delay coroutine runs on the MainBehavior singleton.
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ShowLegCrtn());
    }

    private IEnumerator ShowLegCrtn()
    {
        yield return new WaitForSeconds(0.7f);
        // Clear may destroy the leg during the 0.7s wait, and Unity's null check then skips it.
        if (_anim != null)
        {
            _anim.SetActive(true);
            _anim.GetComponentInChildren<Animator>().Play("show");
        }
    }

    public override void Clear()
    {
        _legElement = null;
        Object.Destroy(_anim);
        base.Clear();
    }

    public override void OnDestroyed()
    {
        FeedbackOff();
        // Detaches from the data element before the view is unlinked, so no further feedback calls
        // reach it.
        _legElement.feedbackListener = null;
        _legElement = null;
        _view.UnlinkCellElementView(this, _element);
        // OnHide destroys the leg after one second, which gives the hide clip that long to play.
        _anim.GetComponentInChildren<Animator>().Play("hide");
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnHide());
    }

    IEnumerator OnHide()
    {
        yield return new WaitForSeconds(1f);
        Object.Destroy(_anim);
    }

    public void FeedbackOn()
    {
    }

    public void FeedbackOff()
    {
    }

    public void FeedbackImpulse()
    {
    }
}
