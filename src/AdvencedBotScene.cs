/*
 * Runs a batch bot analysis over several levels from the bot settings screen. On start it parses
 * level ids and an iteration count, sets the luck checkpoints and hands everything to
 * BotAnalyticFlow with a progress callback and a completion callback. While the run goes on,
 * OnProgress rebuilds the progress text from the flow's position in its chain and shows a live
 * summary of the current level. When the run completes, the per-level analytics list is stored,
 * and the inherited previous/next buttons page through it by moving currentResultIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdvencedBotScene : BotSettingsScene {
	[Header("Advenced Inputs")]
	[SerializeField] private Toggle _useVisualizeToggle;
	[SerializeField] private InputField _checkpointsInput;
	[SerializeField] private Toggle _lastTurnToggle;

	private List<BotAnalytics> _analyticResults;

	protected override void Start() {
		base.Start();
		// The checkpoints field's parent container is visible only while the luck toggle is on,
		// both at start and after every later toggle change.
		_checkpointsInput.transform.parent.gameObject.SetActive(_useLuckToggle.isOn);
		_useLuckToggle.onValueChanged.AddListener(
			(bool isOn) => {
				_checkpointsInput.transform.parent.gameObject.SetActive(isOn);
			}
		);
	}

	protected override void OnStartClick() {
		botDone = false;

		// Each token split by DefaultSeparator goes through int.Parse, so an empty or non-numeric
		// token throws before any run starts.
		int[] levelIds =
			Array.ConvertAll<string, int>(_levelIdsInput.text.Split(DefaultSeparator), int.Parse);

		// A failed parse leaves 0, and the clamp below raises it to 1, so at least one iteration
		// always runs.
		int.TryParse(_iterationsInput.text, out int iterations);
		iterations = Mathf.Max(1, iterations);
		
		// Luck off passes an empty string. Luck on with an empty field passes the "-default-"
		// marker. Otherwise the typed text is passed.
		LuckManager.SetCheckpoints(
			_useLuckToggle.isOn ? _checkpointsInput.text == string.Empty ? "-default-" : _checkpointsInput.text : string.Empty
		);

		BotAnalyticFlow.Instance.Play(levelIds, iterations, OnProgress,
			OnAnalyticComplete, true, _useVisualizeToggle.isOn);
	}

	private void OnProgress(float ratio, int done, int total, List<BotResult> results) {
		_progressText.text = string.Empty;

		// The overall percentage counts finished levels plus the current level's fraction. For
		// example, with 4 levels in the chain, NextIndex 1 and ratio 0.5, it gives (0.5 + 1) * 100
		// / 4 = 37.5.
		string text = "Прогресс: "
			+ (ratio + BotAnalyticFlow.Instance.NextIndex) * 100 / BotAnalyticFlow.Instance.Chain.Length
			+ "%, прошло: " + BotAnalyticFlow.Instance.ElapsedTime;
		text += "\nСейчас тестируется id "
			+ BotAnalyticFlow.Instance.Chain[BotAnalyticFlow.Instance.NextIndex] + " (" + ratio * 100 + "%)";
		_progressText.text = text;

		// A fresh analyzer summarises only the results passed to this callback, against the level
		// at the chain's NextIndex.
		BotResultsAnalyzer analyzer = new BotResultsAnalyzer();
		analyzer.LoadResults(results, BotGameMainFlow.Instance.InfinitePlay,
			LevelLibrary.Instance.GetItem(BotAnalyticFlow.Instance.Chain[BotAnalyticFlow.Instance.NextIndex]),
			0);

		string resultText = analyzer.ToText();

		// Removes the text from the marker up to, but not including, the next newline, so that
		// line's content disappears while its line break stays.
		int startWRIndex = resultText.IndexOf("Старый предсказанный WR:");
		int endWRIndex = resultText.IndexOf("\n", startWRIndex);
		resultText = resultText.Replace(resultText.Substring(startWRIndex, endWRIndex - startWRIndex), string.Empty);

		_resultText.text = resultText;
	}

	private void OnAnalyticComplete(List<BotAnalytics> res) {
		_analyticResults = res;
		// Starts the navigator on the last level handled, which sits one position before
		// NextIndex.
		currentResultIndex = BotAnalyticFlow.Instance.NextIndex - 1;

		_resultNavigatorText.text = currentResultIndex + 1 + "/" + _analyticResults.Count;
		ShowCurrentResult();

		_progressText.text = "Прогресс: 100%, прошло: " + BotAnalyticFlow.Instance.ElapsedTime;
		botDone = true;
	}

	protected override void OnPrevResultClick() {
		// Clamped at the first entry, so pressing previous on entry 0 just redraws it.
		currentResultIndex = Mathf.Max(0, currentResultIndex - 1);
		_resultNavigatorText.text = currentResultIndex + 1 + "/" + _analyticResults.Count;
		ShowCurrentResult();
	}

	protected override void OnNextResultClick() {
		// Clamped at the last entry, so pressing next at the end redraws the same result.
		currentResultIndex = Mathf.Min(_analyticResults.Count - 1, currentResultIndex + 1);
		_resultNavigatorText.text = currentResultIndex + 1 + "/" + _analyticResults.Count;
		ShowCurrentResult();
	}

	protected override void ShowCurrentResult() {
		_resultText.text = _analyticResults[currentResultIndex].ToText();
	}
}
