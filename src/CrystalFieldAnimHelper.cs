/*
 * Sits on a crystal prefab. Start collects the child transforms whose names contain "diamond" and
 * starts a random timer that toggles the shine particles while shining is allowed. On destruction,
 * each collected piece is sent to the boost panel in turn.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class CrystalFieldAnimHelper : MonoBehaviour
{
    public Animator animator;
    public GameObject ShineParticles;

    private bool _isShiningAllowed;
    private bool _isShiningOn;
    private IEnumerator _coroutine;

    public List<Transform> elements = new List<Transform>();

    // Use this for initialization
    void Start()
    {
        foreach (Transform child in transform)
        {
            if (child.name.Contains("diamond"))
            {
                elements.Add(child);
            }
        }

        UpdateCoroutine();
    }

    private void UpdateCoroutine()
    {
        _coroutine = ToggleShining();
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(_coroutine);
    }

    private IEnumerator ToggleShining()
    {
        // Each run waits 1 to 5 s and flips _isShiningOn. It restarts itself only while
        // ShineParticles is set, and the particles show only when shining is both on and allowed.
        yield return new WaitForSeconds(Random.Range(1f, 5f));

        _isShiningOn = !_isShiningOn;
        if (ShineParticles != null)
        {
            ShineParticles.SetActive(_isShiningOn && _isShiningAllowed);
            UpdateCoroutine();
        }
    }

    public void EnableShining(bool value)
    {
        animator.SetBool("shiningEnabled", value);
        ShineParticles.SetActive(value);
        // The next timer tick respects this flag, so disabling shining keeps the particles off.
        _isShiningAllowed = value;
    }

    public void OnCellElementDestroyed()
    {
        Debug.Log("Cell element destroyed: " + this.gameObject.name);
        float time = 0.0f;

        foreach (Transform element in elements)
        {
            // Pieces are staggered by 0.1 s: the first goes at 0, the second at 0.1 and the third
            // at 0.2.
            StartCoroutine(FlyCrystal(element.gameObject, time));
            time += 0.1f;
        }

        // The list is emptied, so a second call sends nothing.
        elements.Clear();
    }

    private IEnumerator FlyCrystal(GameObject element, float time)
    {
        yield return new WaitForSeconds(time);
        Debug.Log("flying element == " + element.name);
        LevelScreen.boostPanel.CreateCrystalFromField(element);
    }
}
