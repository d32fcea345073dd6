/*
 * Runs prediction analytics over a list of level ids and formats the results. BotAnalyticFlow, a
 * singleton, plays each level with BotAI3Logic through BotGameMainFlow or the visualizer flow.
 * When prediction is on and the level's first rule yields luck settings, a second attempt runs
 * with the first parsed settings. Each level's attempts go into one BotAnalytics. It renders
 * report text and predicts a win ratio from a linear model whose weights come from
 * SettingsLibrary. It also writes tab-separated feature rows whose columns follow the model's
 * feature order.
 */
using System.Collections.Generic;
using UnityEngine;

public class BotAnalyticFlow
{
	public static readonly BotAnalyticFlow Instance = new BotAnalyticFlow();

	int[] _ids;
	int _iters;
	System.Action<float, int, int, List<BotResult>> _onProgress;
	System.Action<List<BotAnalytics>> _onComplete;
	int _nextIndex;
	List<BotAnalytics> _results;
	System.DateTime _startTime;
	System.TimeSpan _elapsedTime;
	bool _breakAfterCurrent;
	System.Type _logic;
	int _attemptNum;
	/// <summary>
	/// True only when prediction is on and the level has more than one rule; it affects progress
	/// scaling only.
	/// </summary>
	bool _willDoTwoAttempts;
	bool _predict;
	bool _visualize;
	BotAnalytics _currentAnalytics;

	public System.TimeSpan ElapsedTime
	{
		get
		{
			return _elapsedTime;
		}
	}

	public void Play(int[] ids, int iters, System.Action<float, int, int, List<BotResult>> onProgress, System.Action<List<BotAnalytics>> onComplete, bool predict, bool visualize = false)
	{
		_logic = typeof(BotAI3Logic);
		Debug.LogFormat("Use {0}", _logic);
		_predict = predict;
		_onProgress = onProgress;
		_onComplete = onComplete;
		_iters = iters;
		_ids = ids;
		_nextIndex = 0;
		_results = new List<BotAnalytics>();
		_startTime = System.DateTime.Now;
		_visualize = visualize;
		StartNext();
	}

	void StartNext()
	{
		// The first argument is true when the logic is BotAI3Logic.
		_currentAnalytics = new BotAnalytics(_logic == typeof(BotAI3Logic), _predict);
		_attemptNum = 0;
		_willDoTwoAttempts = false;
		LevelLibItem item = LevelLibrary.Instance.GetItem(_ids[_nextIndex]);

		if (item.levelRules != null)
		{
			_willDoTwoAttempts = item.levelRules.Length > 1 && _predict;
		}

		// Only the first attempt can use the visualizer; the second always runs through
		// BotGameMainFlow.
		BotGameMainFlow gmf = _visualize ? BotVisualizerFlow.Instance : BotGameMainFlow.Instance;
		gmf.Load(_ids[_nextIndex], -1, -1, _iters, OnFirstAttemptComplete, OnProgress, _logic);
		gmf.Start();
	}

	void OnProgress(float ratio, int done, int total, List<BotResult> results)
	{
		_elapsedTime = System.DateTime.Now - _startTime;
		float realRatio;

		if (_willDoTwoAttempts)
		{
			// Each attempt covers half the bar: a ratio of 0.4 during the second attempt reports
			// 0.5 + 0.2 = 0.7.
			realRatio = (_attemptNum > 0 ? 0.5f : 0f) + ratio / 2f;
		}
		else
		{
			realRatio = ratio;
		}

		_onProgress.Invoke(realRatio, done, total, results);
	}

	void OnLevelComplete(List<BotResult> results, LevelLibItem libItem)
	{
		// The index advances before the next level starts, so NextIndex counts finished levels.
		_nextIndex++;
		_currentAnalytics.LoadResults(results, libItem, 1);
		_results.Add(_currentAnalytics);

		if (_ids.Length > _nextIndex && !_breakAfterCurrent)
		{
			StartNext();
		}
		else
		{
			_breakAfterCurrent = false;
			_elapsedTime = System.DateTime.Now - _startTime;
			_onComplete(_results);
		}
	}

	void OnFirstAttemptComplete(List<BotResult> results, LevelLibItem libItem)
	{
		_attemptNum++;
		_currentAnalytics.LoadResults(results, libItem, 0);
		// The second attempt runs with the luckiest settings in place of the rules' ones.
		LuckSettings ls = GetLuckiestSettings(_ids[_nextIndex]);

		// Without prediction or luck settings, the first attempt's results are stored again as
		// attempt 1 and the level ends.
		if (!_predict || ls == null)
		{
			OnLevelComplete(results, libItem);
		}
		else
		{
			BotGameMainFlow.Instance.Load(_ids[_nextIndex], -1, -1, _iters, OnLevelComplete, OnProgress, _logic, ls);
			BotGameMainFlow.Instance.Start();
		}
	}

	public int NextIndex
	{
		get
		{
			return _nextIndex;
		}
	}

	public int[] Chain
	{
		get
		{
			return _ids;
		}
	}

	/// <summary>
	/// Follows the first level rule to its luck item and returns the first parsed settings; returns
	/// null when the rules, the luck item or the parsed list are missing or empty.
	/// </summary>
	LuckSettings GetLuckiestSettings(int id)
	{
		LevelLibItem item = LevelLibrary.Instance.GetItem(id);

		if (item.levelRules != null && item.levelRules.Length > 0)
		{
			LuckLibItem l = LuckLibrary.Instance.GetItem(item.levelRules[0].luck);

			if (l != null)
			{
				List<LuckSettings> lss = LuckManager.ParseLuckRules(l.options);

				if (lss.Count > 0)
				{
					return lss[0];
				}
			}
		}

		return null;
	}
}

public class BotAnalytics
{
	public List<BotResultsAnalyzer> attempts = new List<BotResultsAnalyzer>();
	bool _useSimpleBot;
	bool _predict;

	public BotAnalytics(bool useSimpleBot, bool predict)
	{
		_useSimpleBot = useSimpleBot;
		_predict = predict;
	}

	public void LoadResults(List<BotResult> results, LevelLibItem libItem, int attempt)
	{
		// Inserting at the attempt index requires attempt 0 to be loaded before attempt 1.
		attempts.Insert(attempt, new BotResultsAnalyzer());
		// The analyzer gets no turn-limit flag and a completion target of 0.
		attempts[attempt].LoadResults(results, false, libItem, 0f);
	}

	public string ToText()
	{
		string result = attempts[0].ToText();

		if (_predict)
		{
			// Fills the placeholders in attempt 0's text with attempt 1's win ratio and the
			// predicted ratio.
			result = result.Replace("<+Luck results here>", "WR при лучшей удаче: " + attempts[1].WinRatio.ToString("N2"));

			if (attempts.Count >= 2)
			{
				result = result.Replace("<prediction here>", "Предсказанный WR: " + PredictWR(attempts.ToArray(), _useSimpleBot).ToString("N2"));
			}
		}

		if (!_useSimpleBot)
		{
			// For a non-simple bot, the text from the older-prediction marker up to the next win
			// line is cut out.
			int mlIndex = result.IndexOf("Старый предсказанный WR:");
			int wrIndex = result.IndexOf("\nПобеда на", mlIndex);
			result = result.Replace(result.Substring(mlIndex, wrIndex - mlIndex), string.Empty);
		}

		return result;
	}

	/// <summary>
	/// A linear model: 17 features times the weights pars[0..16], plus the intercept pars[17], so
	/// the array needs 18 entries. The features are colour count and condition count, then seven
	/// level flags and four condition-id flags. The last four are attempt 0's squared win ratio,
	/// its average completion and its win ratio, then attempt 1's win ratio. Fewer than two
	/// attempts give 0.
	/// </summary>
	public static float PredictWR(BotResultsAnalyzer[] attempts, bool isSimpleBot)
	{
		if (attempts.Length < 2)
		{
			return 0f;
		}

		float result = 0f;
		float[] pars = isSimpleBot ? SettingsLibrary.Instance.mlParamsSimple : SettingsLibrary.Instance.mlParams;
		LevelLibItem libItem = attempts[0].LibItem;
		GFXLazyLoadCheckList ll = new GFXLazyLoadCheckList();
		// Level info is loaded synchronously so the Has flags are filled before they are read.
		ll.LoadLevelInfoSync(libItem, null);
		int indexPar = 0;
		result += pars[indexPar++] * libItem.Colors.Count;
		result += pars[indexPar++] * libItem.condition.Length;
		result += pars[indexPar++] * (ll.HasFly ? 1 : 0);
		result += pars[indexPar++] * (ll.HasLocust ? 1 : 0);
		result += pars[indexPar++] * (ll.HasCaterpillar ? 1 : 0);
		result += pars[indexPar++] * (ll.HasCat ? 1 : 0);
		result += pars[indexPar++] * (ll.HasSpider ? 1 : 0);
		result += pars[indexPar++] * (ll.HasFog ? 1 : 0);
		result += pars[indexPar++] * (libItem.IsTimeRestricted ? 1 : 0);
		result += pars[indexPar++] * (CheckHasType(libItem.condition, 8) ? 1 : 0);
		result += pars[indexPar++] * (CheckHasType(libItem.condition, 1) ? 1 : 0);
		result += pars[indexPar++] * (CheckHasType(libItem.condition, 4) ? 1 : 0);
		result += pars[indexPar++] * (CheckHasType(libItem.condition, 3) ? 1 : 0);
		result += pars[indexPar++] * attempts[0].WinRatio * attempts[0].WinRatio;
		result += pars[indexPar++] * attempts[0].AvgCompletionScore;
		result += pars[indexPar++] * attempts[0].WinRatio;
		result += pars[indexPar++] * attempts[1].WinRatio;
		result += pars[indexPar] * 1;

		return result;
	}

	/// <summary>
	/// Columns are id, ThroughDotId, then the 13 level features in PredictWR order. With both
	/// attempts given, it appends the four attempt features and the predicted win ratio.
	/// </summary>
	public static string ToML(LevelLibItem libItem, bool useSimpleBot, BotResultsAnalyzer attempt1 = null, BotResultsAnalyzer attempt2 = null)
	{
		GFXLazyLoadCheckList ll = new GFXLazyLoadCheckList();
		ll.LoadLevelInfoSync(libItem, null);
		string result = string.Empty;
		result += libItem.id;
		result += "\t" + libItem.ThroughDotId;
		result += "\t" + libItem.Colors.Count;
		result += "\t" + libItem.condition.Length;
		result += "\t" + (ll.HasFly ? 1 : 0);
		result += "\t" + (ll.HasLocust ? 1 : 0);
		result += "\t" + (ll.HasCaterpillar ? 1 : 0);
		result += "\t" + (ll.HasCat ? 1 : 0);
		result += "\t" + (ll.HasSpider ? 1 : 0);
		result += "\t" + (ll.HasFog ? 1 : 0);
		result += "\t" + (libItem.IsTimeRestricted ? 1 : 0);
		result += "\t" + (CheckHasType(libItem.condition, 8) ? 1 : 0);
		result += "\t" + (CheckHasType(libItem.condition, 1) ? 1 : 0);
		result += "\t" + (CheckHasType(libItem.condition, 4) ? 1 : 0);
		result += "\t" + (CheckHasType(libItem.condition, 3) ? 1 : 0);

		if (attempt1 != null && attempt2 != null)
		{
			result += "\t" + attempt1.WinRatio * attempt1.WinRatio;
			result += "\t" + attempt1.AvgCompletionScore;
			result += "\t" + attempt1.WinRatio;
			result += "\t" + attempt2.WinRatio;
			result += "\t" + PredictWR(new BotResultsAnalyzer[] { attempt1, attempt2 }, useSimpleBot);
		}

		return result;
	}

	public LevelLibItem LibItem
	{
		get
		{
			// Needs at least one loaded attempt.
			return (attempts[0] as BotResultsAnalyzer).LibItem;
		}
	}

	public bool UseSimpleBot
	{
		get
		{
			return _useSimpleBot;
		}
	}

	static bool CheckHasType(Condition[] data, int type)
	{
		for (int n = 0; n < data.Length; ++n)
		{
			if (data[n].id == type)
			{
				return true;
			}
		}

		return false;
	}

	public void Load(object file, LevelLibItem libItem)
	{ }

	public object Save()
	{
		List<object> attemtps = new List<object>();

		for (int index = 0; index < attempts.Count; ++index)
		{
			List<object> winResults = new List<object>();
			BotResultsAnalyzer botres = attempts[index];

			for (int rIndex = 0; rIndex < botres.Results.Count; ++rIndex)
			{
				winResults.Add(botres.Results[rIndex].Save());
			}

			attemtps.Add(winResults);
		}

		return new object();
	}
}
