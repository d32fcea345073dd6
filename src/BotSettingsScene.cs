/*
 * Starts a bot run from the level ids and iteration count typed into the screen, shows progress
 * while BotChainFlow plays, then keeps the returned per-level analyzers and pages through them one
 * at a time with the previous and next buttons. The botDone flag ties the pieces together:
 * OnStartClick clears it and OnComplete sets it again, so the start button does nothing in
 * between.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bot balancing tool: plays the listed levels with a bot for the given number of iterations
/// each (BotChainFlow) and pages through one result per level. AdvencedBotScene replaces the run
/// with the analytics flow.
/// </summary>
public class BotSettingsScene : MonoBehaviour
{
    /// <summary>
    /// Separates the level ids in the ids input, e.g. "12,13, 14".
    /// </summary>
    protected const char DefaultSeparator = ',';

    [Header("Inputs")]
    [SerializeField] protected InputField _levelIdsInput;
    [SerializeField] protected InputField _iterationsInput;
    [SerializeField] protected Toggle _useLuckToggle;

    [Header("Buttons")]
    [SerializeField] protected Button _startButton;
    [SerializeField] protected Button _prevResultButton;
    [SerializeField] protected Button _nextResultButton;

    [Header("Results")]
    [SerializeField] protected Text _progressText;
    [SerializeField] protected Text _resultText;
    [SerializeField] protected Text _resultNavigatorText;

    /// <summary>
    /// False while a run is going; a new run starts only when it is true.
    /// </summary>
    protected bool botDone = true;
    protected int currentResultIndex;

    private List<BotResultsAnalyzer> _results;

    protected virtual void Start()
    {
        if (_startButton != null)
        {
            _startButton.onClick.AddListener(() =>
            {
                if (botDone)
                    OnStartClick();
            });
        }

        if (_prevResultButton != null)
            _prevResultButton.onClick.AddListener(OnPrevResultClick);

        if (_nextResultButton != null)
            _nextResultButton.onClick.AddListener(OnNextResultClick);
    }

    protected virtual void OnStartClick()
    {
        botDone = false;

        // Each comma-separated piece goes through int.Parse, which accepts surrounding spaces, so
        // "12,13, 14" gives 12, 13 and 14.
        int[] levelIds = Array.ConvertAll<string, int>(_levelIdsInput.text.Split(DefaultSeparator), int.Parse);

        // A blank or non-numeric count leaves iterations at 0, and Mathf.Max then lifts it to 1;
        // "0" and "-5" also become 1.
        int.TryParse(_iterationsInput.text, out int iterations);
        iterations = Mathf.Max(1, iterations);

        LuckManager.SetCheckpoints(_useLuckToggle.isOn ? "-default-" : string.Empty);

        BotChainFlow.Instance.Play(levelIds, iterations, -1, -1, OnProgress, OnComplete, typeof(BotAILogic), 0f);
    }

    private void OnProgress(float ratio, int done, int total, List<BotResult> results)
    {
        // The cast truncates, so a ratio of 0.456 shows as 45%.
        _progressText.text = "Прогресс: " + (int)(ratio * 100) + "% (" + done + "/" + total + "), прошло: "
            + BotChainFlow.Instance.ElapsedTime;
    }

    private void OnComplete(List<BotResultsAnalyzer> results)
    {
        _results = results;
        currentResultIndex = 0;
        ShowCurrentResult();

        _progressText.text = "Прогресс: 100%, прошло: " + BotChainFlow.Instance.ElapsedTime;
        botDone = true;
    }

    protected virtual void OnPrevResultClick()
    {
        if (_results == null)
            return;

        // The index is held at 0, so pressing previous on the first result shows it again.
        currentResultIndex = Mathf.Max(0, currentResultIndex - 1);
        ShowCurrentResult();
    }

    protected virtual void OnNextResultClick()
    {
        if (_results == null)
            return;

        // With 3 results, pressing next at index 2 stays at 2; with an empty list the index
        // becomes -1, and ShowCurrentResult then returns without showing anything.
        currentResultIndex = Mathf.Min(_results.Count - 1, currentResultIndex + 1);
        ShowCurrentResult();
    }

    protected virtual void ShowCurrentResult()
    {
        if (_results == null || _results.Count == 0)
            return;

        // The sum is worked out before the strings are joined, so index 0 of 3 reads "1/3".
        _resultNavigatorText.text = currentResultIndex + 1 + "/" + _results.Count;
        _resultText.text = _results[currentResultIndex].ToText();
    }
}
