/*
 * Plays the loading-screen transition and calls back into the game at two points of its animation.
 * StartLoad sets the "start" animator flag and registers an "idle" state action that fades the
 * label in, optionally unloads unused resources, then runs the caller's action. EndLoad sets
 * "isLoaded" and registers an "end" state action that runs the action passed to it. Meanwhile a
 * repeating coroutine redraws the localized loading text with zero to three dots.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class LoaderScene : MonoBehaviour {
    [SerializeField] private Animator _animator;
    [SerializeField] private TMP_Text _loading;
    [SerializeField] private AnimatorStateEvent _stateEvent;
    private Action _action;

    private int _loadingDotCount;

    private void Start() {
        _stateEvent.statesEnterActions.Clear();
        if (_loading != null) {
            _loading.gameObject.GetComponent<CanvasGroup>().alpha = 0;

            StartCoroutine(LoadingCoroutine());
        }
    }

    /// <summary>
    /// Only the first call after Start takes effect, because the "idle" entry is only cleared in
    /// Start.
    /// </summary>
    public void StartLoad(Action action, bool needUnloadResources) {
        if (!_stateEvent.statesEnterActions.ContainsKey("idle")) {
            _action = action;
            _animator.SetBool("start", true);
            _stateEvent.statesEnterActions.Add("idle", needUnloadResources ? new Action(OnIdleWithUnload) : OnIdle);
            AudioManager.Instance.PlaySound("windowLoadOpen", false, .8f);
        }
    }

    public void EndLoad(Action action) {
        Main.SetCloseOnBackKeyState(false);
        
        PostPlaySound("windowLoadClose");
        if (_loading != null) {
            _loading.gameObject.GetComponent<CanvasGroup>().DOFade(0, .5f);
        }

        _action = action;
        _animator.SetBool("isLoaded", true);
        _stateEvent.statesEnterActions.Add("end", OnEnd);
    }

    private void PostPlaySound(string soundName) {
        AudioManager.Instance.PlaySound(soundName, false, .05f);
        AudioManager.Instance.FadeMusic(false, 1.5f);
    }

    private void OnEnd() {
        if (_action != null) {
            _action();
        }
    }

    private void OnIdle() {
        if (_loading != null) {
            _loading.gameObject.GetComponent<CanvasGroup>().DOFade(1, .5f);
        }

        if (_action != null) {
            _action();
        }
    }

    private void OnIdleWithUnload() {
        // The caller's action waits until the unload finishes, while the label fades in right
        // away.
        MemoryManager.Instance.UnloadUnusedResources(() => {
            if (_action != null) {
                _action();
            }
        });
        if (_loading != null) {
            _loading.gameObject.GetComponent<CanvasGroup>().DOFade(1, .5f);
        }
    }

    private IEnumerator LoadingCoroutine() {
        yield return new WaitForSeconds(.5f);

        // The dot count cycles 1, 2, 3, 0 and repeats, one step every half second.
        _loadingDotCount++;
        if (_loadingDotCount > 3) {
            _loadingDotCount = 0;
        }
        _loading.text = Localization.Instance.locale.scenes.loader.text;

        for (int i = 0; i < _loadingDotCount; i++) {
            _loading.text += ". ";
        }

        // Each pass starts a fresh copy of itself rather than looping, so the cycle runs for as
        // long as the object lives.
        StartCoroutine(LoadingCoroutine());
    }
}
