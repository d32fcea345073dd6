/*
 * Drives a looping idle animation for a beehive decoration. Once the "decor/anim" Animator exists,
 * it plays a random clip, waits a random time and then picks again, with no end. Start decides
 * whether to begin at once or to wait until quest 201 completes. FindDecorEnumerator polls until
 * the decor child has loaded before it makes the first pick.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class BeehiveController : MonoBehaviour
{
    private readonly WaitForSeconds _wfs = new WaitForSeconds(.5f);
    private Animator _animatorBuf;
    public Animator Animator
    {
        get
        {
            if (transform.childCount == 0)
            {
                return null;
            }

            var animTransform = transform.Find("decor/anim");
            if (animTransform == null)
            {
                return null;
            }

            // The Animator is cached only after the child path is found, so the lookup repeats for
            // as long as the decor is absent.
            if (_animatorBuf == null)
            {
                _animatorBuf = animTransform.GetComponent<Animator>();
            }

            return _animatorBuf;
        }
    }

    private Action onActionEnd;

    private void ChoiceAction()
    {
        // The int overload of Random.Range excludes the upper bound, so ids run from 0 to 4. Cases
        // 3 and 4 share look_out, which gives it a 2 in 5 chance.
        var actionId = Random.Range(0, 5);
        switch (actionId)
        {
            case 0:
                CallAction("action_01", Random.Range(7f, 12f));
                break;
            case 1:
                CallAction("action_02", Random.Range(8f, 11f));
                break;
            case 2:
                CallAction("action_03", Random.Range(7f, 12f));
                break;
            case 3:
            case 4:
                CallAction("look_out", Random.Range(4f, 9f));
                break;
        }
    }

    private IEnumerator ActionEndEnumerator(float time)
    {
        yield return new WaitForSeconds(time);
        // onActionEnd is ChoiceAction (set in Start), so each finished wait schedules the next
        // action and the cycle keeps running.
        onActionEnd();
    }

    private void CallAction(string name, float time)
    {
        if (Animator.gameObject.activeInHierarchy)
        {
            Animator.Play(name);
        }

        StartCoroutine(ActionEndEnumerator(time));
    }

    private void Start()
    {
        onActionEnd = ChoiceAction;

        // With no current quest, or a quest id above 201, the animation starts now. Otherwise it
        // waits for quest 201 to complete.
        if (UserData.Instance.quest.GetCurrentQuest() == null || UserData.Instance.quest.GetCurrentQuest().id > 201)
        {
            StartCoroutine(FindDecorEnumerator());
        }
        else
        {
            QuestWindow.OnQuestComplete += OnQuestComplete;
        }
    }

    private void OnQuestComplete(int id)
    {
        if (id == 201)
        {
            QuestWindow.OnQuestComplete -= OnQuestComplete;
            StartCoroutine(FindDecorEnumerator());
        }
    }

    private IEnumerator FindDecorEnumerator()
    {
        while (true)
        {
            yield return _wfs;

            if (!Animator)
                continue;

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            ChoiceAction();
            break;
        }
    }

    private void OnDestroy()
    {
        QuestWindow.OnQuestComplete -= OnQuestComplete;
    }

}
