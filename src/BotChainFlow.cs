/*
 * Plays a chain of levels one after another through BotGameMainFlow, using fixed iteration, time
 * and turn limits and one bot logic type. Each level's results become a BotResultsAnalyzer. Play
 * stores the settings and starts the first level. Each completion advances the index and starts
 * the next level, until the chain ends or BreakAfterCurrent was called; then all analyzers go to
 * the completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BotChainFlow
{
	public static readonly BotChainFlow Instance = new BotChainFlow();

	int[] _ids;
	int _iters;
	int _maxTime;
	int _maxTurn;
	Action<float, int, int, List<BotResult>> _onProgress;
	Action<List<BotResultsAnalyzer>> _onComplete;
	int _nextIndex;
	List<BotResultsAnalyzer> _results;
	DateTime _startTime;
	TimeSpan _elapsedTime;
	bool _breakAfterCurrent;
	Type _logic;
	float _completionTarget;

	public void Play(int[] ids, int iters, int maxTime, int maxTurn, Action<float, int, int, List<BotResult>> onProgress,
		Action<List<BotResultsAnalyzer>> onComplete, Type logic, float completionTarget)
	{
		_completionTarget = completionTarget;
		_logic = logic;
		_maxTurn = maxTurn;
		_maxTime = maxTime;
		_onProgress = onProgress;
		_onComplete = onComplete;
		_iters = iters;
		_ids = ids;
		_nextIndex = 0;
		_results = new List<BotResultsAnalyzer>();
		_startTime = DateTime.Now;
		StartNext();
	}

	void OnLevelComplete(List<BotResult> results, LevelLibItem libItem)
	{
		_nextIndex++;
		BotResultsAnalyzer bf = new BotResultsAnalyzer();
		// Turn-limit mode is flagged whenever maxTurn is positive.
		bf.LoadResults(results, _maxTurn > 0, libItem, _completionTarget);
		_results.Add(bf);

		if (_ids.Length > _nextIndex && !_breakAfterCurrent)
		{
			StartNext();
		}
		else
		{
			_breakAfterCurrent = false;
			_elapsedTime = DateTime.Now - _startTime;
			_onComplete(_results);
		}
	}

	void StartNext()
	{
		BotGameMainFlow.Instance.Load(_ids[_nextIndex], _maxTime, _maxTurn, _iters, OnLevelComplete, OnProgress, _logic);
		BotGameMainFlow.Instance.Start();
	}

	void OnProgress(float ratio, int done, int total, List<BotResult> results)
	{
		_elapsedTime = DateTime.Now - _startTime;
		_onProgress(ratio, done, total, results);
	}

	public void BreakAfterCurrent()
	{
		// Sets the flag on both this chain and BotGameMainFlow; the chain's flag is cleared once
		// completion fires.
		_breakAfterCurrent = true;
		BotGameMainFlow.Instance.BreakAfterCurrent = true;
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

	public TimeSpan ElapsedTime
	{
		get
		{
			return _elapsedTime;
		}
	}
}
