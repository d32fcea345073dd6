/*
 * Runs a chosen bot against one level again and again inside Unity's update loop, then turns the
 * runs into statistics. Load configures BotGameMainFlow, and Start builds the level model and the
 * game logic and hooks OnUpdate into MainBehavior's update delegate. Each frame advances the game
 * in fixed steps. When a game ends, TryPlayNext records a BotResult and either reloads the same
 * level for another run or calls End, which unhooks and hands all results to the completion
 * callback. BotResult holds one run's outcome and can judge whether that run would count as a win
 * by a given turn. BotResultsAnalyzer takes a result list, computes averages, spreads and a
 * predicted win rate, and builds a text report and chart series from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class BotGameMainFlow
{
     /// <summary>
     /// Shared runner; Start and TryPlayNext reset its per-run fields instead of a new instance
     /// being made.
     /// </summary>
     public static readonly BotGameMainFlow Instance = new BotGameMainFlow();
     /// <summary>
     /// Step passed to MainLogic.Update on each inner iteration of OnUpdate.
     /// </summary>
     public const int TIME_DELTA = 71;
     /// <summary>
     /// Steps simulated per frame, so one frame advances the game by 600 × 71 = 42600 of the
     /// logic's time units.
     /// </summary>
     public const int MAX_CALC_TIME = 600;

     protected LevelData _level;
     protected MainLogic _logic;

     /// <summary>
     /// Start of the whole batch, checked against _maxTime in TryPlayNext; _startLevel is the start
     /// of the current game and feeds playTime.
     /// </summary>
     private DateTime _startTime;
     private DateTime _startLevel;
     
     protected int _levelId;
     private int _maxTime;
     private int _maxTurns;

     private Action<List<BotResult>, LevelLibItem> _onCompleteCallback;
     private List<BotResult> _results;
     
     /// <summary>
     /// Requested number of games; -1 means no count limit.
     /// </summary>
     private int _numIterations;
     private int _currentIteration;
     private Action<float, int, int, List<BotResult>> _onProgressCallback;
     private LevelLibItem _libItem;
     /// <summary>
     /// Turn count seen on the previous step, so OnUpdate can spot when a turn has ended.
     /// </summary>
     private int _lastTurnNumber;
     private BotResult _result;
     /// <summary>
     /// Set through BreakAfterCurrent and cleared each time TryPlayNext decides, so a request stops
     /// the batch at the next game end only.
     /// </summary>
     private bool _breakAfterCurrent;
     private IInputLogic _botLogic;
     /// <summary>
     /// Guard so a run is stored once, whichever of the bot's callback and TryPlayNext calls
     /// RecordResult first.
     /// </summary>
     private bool _resultsRecorded;
     private bool _infinitePlay;
     private LuckSettings _luckSettings;

     /// <summary>
     /// Only stores settings; nothing runs until Start. maxTime is in seconds and -1 means no time
     /// limit. The logic type must have a constructor taking the field, a MainLogic and an Action.
     /// </summary>
     public virtual void Load(int levelId, 
          int maxTime,
          int maxTurns,
          int numIterations,
          Action<List<BotResult>,LevelLibItem> onCompleteCallback, 
          Action<float, int, int, List<BotResult>> onProgressCallback,
          Type logic,
          LuckSettings luckSettings = null)
     {
          _onProgressCallback = onProgressCallback;
          _numIterations = numIterations;
          _onCompleteCallback = onCompleteCallback;
          _maxTurns = maxTurns;
          _maxTime = maxTime;
          // A positive turn cap both ends each game at that turn in OnUpdate and lets the bot keep
          // playing after a fail until then.
          _infinitePlay = maxTurns > 0;
          _levelId = levelId;
          _botLogicClass = logic;
          // Given luck settings replace the ones the level's rules give, on every run.
          _luckSettings = luckSettings;
     }

     /// <summary>
     /// Order matters: the library item must be fetched before InitModel sets conditions from it,
     /// and InitLogic needs the level built by InitModel.
     /// </summary>
     public virtual void Start()
     {
          _currentIteration = 1;
          _libItem = LevelLibrary.Instance.GetItem(_levelId);

          InitModel();
          InitLogic();

          StartPlay();
     }

     private void InitModel()
     {
		    _level = new LevelData();
          _level.Init();
          _level.SetConditions(_libItem);
     }

     private Type _botLogicClass;
     
     private void InitLogic()
     {
          _logic = new MainLogic(_level);
          // Reflection picks the bot constructor; the bot gets RecordResult so it can store the
          // run itself, and _resultsRecorded stops a later call from TryPlayNext adding it twice.
          _botLogic = (IInputLogic) Activator.CreateInstance(_botLogicClass, _level.field, _logic, (Action)RecordResult);

          _botLogic.ContinueAfterFail = _infinitePlay;
          _logic.SetLogic(_botLogic, new EngineDecisionLogic(), new EngineBoostLogic());
	     }

	     private void StartPlay()
	     {
          // From here OnUpdate runs every frame until End removes it.
          MainBehavior.Instance.updateDelegate += OnUpdate;

          _startTime = DateTime.Now;
          _startLevel = _startTime;
          // Conditions are set again before Load, the same sequence TryPlayNext uses for each
          // later game.
          _level.SetConditions(_libItem);
          _level.Load(_libItem);
          if (_luckSettings != null)
          {
               _level.luckManager.LoadBotLuck(_luckSettings);
          }
          _logic.Start();
         

          // A fresh list per Start, so each batch begins with no results.
          _results = new List<BotResult>();
          _lastTurnNumber = 0;
          _result = new BotResult();
          _resultsRecorded = false;
	     }

     /// <summary>
     /// Drives the game synchronously, up to MAX_CALC_TIME logic steps per frame.
     /// </summary>
     protected virtual void OnUpdate()
     {
          for (int i = 0; i < MAX_CALC_TIME; i++)
          {
               _logic.Update(TIME_DELTA);

               // A changed turn count marks a finished turn. Its score is appended every time, but
               // its completion percentage only until the run is recorded, so after a fail in
               // capped play later turns add points only.
               if (_lastTurnNumber != _level.turnsPassed)
               {
                    if (!_resultsRecorded)
                    {
                         _result.completePercentage.Add(GetCompletePercentage());
                    }
                    _result.pointsOnTurns.Add(_level.Score);
                    _lastTurnNumber = _level.turnsPassed;
               }

               // Ends a game when the logic finishes or, in capped play, when the cap is reached;
               // with maxTurns 30 the game stops at turnsPassed 30 even if the logic is still
               // running.
               if (_logic.isFinished || (_level.turnsPassed >= _maxTurns && _maxTurns > 0))
               {
                    if (!_logic.isSuccess)
                    {
                         _result.hitLimit = true;
                    }

                    // Score at the moment the game stopped, used later by WouldBeWinByTurn.
                    _result.pointsWhenHitLimit = _level.Score;
                    
                    // If another game started, the loop keeps stepping the fresh game within this
                    // same frame; if not, End has already unsubscribed and the method returns.
                    if (!TryPlayNext())
                    {
                         return;
                    }
               }
          }
     }

     /// <summary>
     /// Stores the finished game, then either resets the level for the next iteration or ends the
     /// batch; returns whether play continues.
     /// </summary>
     protected bool TryPlayNext()
     {
          RecordResult();
          // Set after RecordResult put _result in the list; the list holds the same object, so the
          // stored entry gets this turn count too.
          _result.infinitePlayMaxTurn = _level.turnsPassed;

          // With _numIterations 10 and _maxTime 60, play goes on after game 3 if under 60 seconds
          // have passed since the batch began and no break was requested.
          bool playNext = (_numIterations == -1 || _currentIteration < _numIterations)
                          && (_maxTime == -1 || (DateTime.Now - _startTime).TotalSeconds < _maxTime)
                          && !_breakAfterCurrent;

          _breakAfterCurrent = false;
          if (playNext)
          {
               _result = new BotResult();
               _lastTurnNumber = 0;
               // The level is cleared and reloaded from the same library item so each game starts
               // from the same setup.
               _level.Clear();

               _level.SetConditions(_libItem);
               _level.Load(_libItem);
               if (_luckSettings != null)
               {
                    _level.luckManager.LoadBotLuck(_luckSettings);
               }
               _logic.Start();
               _resultsRecorded = false;
               _startLevel = DateTime.Now;

               _currentIteration++;
               if (_onProgressCallback != null)
               {
                    // Progress fraction after the increment: with 10 iterations, finishing game 1
                    // reports 2 / 10 = 0.2.
                    _onProgressCallback((float) _currentIteration / _numIterations, _currentIteration, _numIterations, _results);
               }
          }
          else
          {
               End();
          }

          return playNext;
     }
     
     public bool BreakAfterCurrent
     {
          set { _breakAfterCurrent = value; }
     }

     public bool InfinitePlay
     {
          get { return _infinitePlay; }
     }

     /// <summary>
     /// Unhooks the per-frame update and gives every result of the batch to the completion
     /// callback.
     /// </summary>
     public virtual void End()
     {
          MainBehavior.Instance.updateDelegate -= OnUpdate;
          if (_onCompleteCallback != null)
          {
               _onCompleteCallback(_results, _level.LibItem);
          }
     }

     private void RecordResult()
     {
          if (_resultsRecorded)
          {
               return;
          }
          // Wall-clock milliseconds since this game started, rounded to an int.
          _result.playTime = Mathf.RoundToInt((float)(DateTime.Now - _startLevel).TotalMilliseconds);
          _result.completePercentage.Add(GetCompletePercentage());

          _result.points = _level.Score;
          _result.shuffles = _level.endTurnManager.shufflesCount;
          _result.isWin = _logic.isSuccess;
          _result.failReason = _level.FailedRestrictionType;
          _result.completionScore = _logic.CompletionScore;
          // The Dictionary constructor copies the counts, so the next game's changes to brickBlows
          // don't reach this result.
          _result.gemsDestroy = new Dictionary<int, int>(_level.brickBlows);
	  
          if (_logic.isSuccess)
          {
               // A win is counted one past the turns passed, so a win with turnsPassed 11 gives
               // turnWon 12; a fail keeps turnFailed at 11. The other field stays -1.
               _result.turnWon = _level.turnsPassed + 1;
          }
          else
          {
               _result.turnFailed = (_level.turnsPassed);
          }

          for (int i = 0; i < _level.ConditionList.Count; i++)
          {
               if (_level.ConditionList[i].IsDone)
               {
                    var conditionLibItem = _level.ConditionList[i].ConditionLibItem;
                    // -1 stands in for a finished condition that has no library item.
                    _result.completeConditionIDs.Add(conditionLibItem != null ? conditionLibItem.id : -1);
               }
          }
          _results.Add(_result);
          _resultsRecorded = true;
     }

     /// <summary>
     /// Averages progress over the non-score conditions, each capped at 1: counts 5/10 and 12/10
     /// plus a score condition give (0.5 + 1) / 2 = 0.75.
     /// </summary>
     private float GetCompletePercentage()
     {
          float percentageAvg = 0f;
          int numScoreConds = 0;
          for (int i = 0; i < _level.ConditionList.Count; i++)
          {
               if (_level.ConditionList[i] is ScoreConditionData)
               {
                    numScoreConds++;
                    continue;
               }
               percentageAvg += Math.Min(1f, (float)_level.ConditionList[i].currentCount / _level.ConditionList[i].TargetCount);
          }
          percentageAvg /= (_level.ConditionList.Count - numScoreConds);
          return (percentageAvg);
     }
}

/// <summary>
/// Outcome of one bot game, filled by BotGameMainFlow and read by BotResultsAnalyzer.
/// </summary>
public class BotResult
{
     public bool isWin;
     public int points;
     public int failReason;
     /// <summary>
     /// Turns passed when the game stopped, set by TryPlayNext after recording.
     /// </summary>
     public int infinitePlayMaxTurn;

     public bool hitLimit;
     public int pointsWhenHitLimit;

     public int playTime;

     /// <summary>
     /// -1 means unset; RecordResult fills exactly one of turnFailed and turnWon.
     /// </summary>
     public int turnFailed = -1;
     public int turnWon = -1;

     public float completionScore;
     public int shuffles;

     public List<int> completeConditionIDs = new List<int>();
     /// <summary>
     /// One value per turn finished before recording, plus one added by RecordResult.
     /// </summary>
     public List<float> completePercentage = new List<float>();
     public List<int> pointsOnTurns = new List<int>();
     /// <summary>
     /// Last entry, the value taken at recording; throws if the list is empty.
     /// </summary>
     public float LastCompletePercentage { get { return completePercentage[completePercentage.Count - 1]; } }
     public Dictionary<int, int> gemsDestroy = new Dictionary<int, int>();

     /// <summary>
     /// Decides whether this run would have passed if play had stopped at the given turn. Unused
     /// turns convert to points at convRatio each.
     /// </summary>
     public bool WouldBeWinByTurn(int turn, LevelLibItem libItem, int convRatio)
     {
          if (libItem.IsTimeRestricted)
          {
               // On a timed level, reaching the end by the given turn is enough.
               return infinitePlayMaxTurn <= turn;
          }

          int points5;
          if (isWin && turn > infinitePlayMaxTurn)
          {
               // Example: points 900, RestrictionCount 20, turn 25, convRatio 50 give 900 + 5 × 50
               // = 1150, a win when MinGradingPoints is 1000.
               points5 = points + (turn - libItem.RestrictionCount) * convRatio;
               return points5 >= libItem.MinGradingPoints;
          }

          // A run that failed, kept playing and reached its end by this turn counts as a win at
          // that turn.
          if (!isWin && !hitLimit && infinitePlayMaxTurn <= turn)
          {
               return true;
          }

          // Reason 4 is the one the analyzer's table labels as a points shortfall; only then can
          // extra turns turn the result into a win.
          if (hitLimit && infinitePlayMaxTurn <= turn && failReason == 4)
          {
               // Conversion counts from the later of the turn reached and the level's turn limit:
               // reached 22, limit 20, turn 25 gives pointsWhenHitLimit + 3 × convRatio.
               if (infinitePlayMaxTurn > libItem.RestrictionCount)
               {
                    points5 = pointsWhenHitLimit + (turn - infinitePlayMaxTurn) * convRatio;
               }
               else
               {
                    points5 = pointsWhenHitLimit + (turn - libItem.RestrictionCount) * convRatio;
               }
               return points5 >= libItem.MinGradingPoints;
          }

          return false;
     }

     /// <summary>
     /// Returns this same instance.
     /// </summary>
     public object Save()
     {
          return this;
     }
}

/// <summary>
/// Aggregates a list of BotResult into summary figures, a text report and chart series; LoadResults
/// must run before the other members.
/// </summary>
public class BotResultsAnalyzer
{
     private List<BotResult> _results;

     private int _wins;
     private float _avgWinTurn;
     private float _avgFailTurn;
     private float _avgPoints;
     private float _avgInfiniteTurn;
     private float _avgTurnTime;
     private readonly Dictionary<int, int> _brickBlow = new Dictionary<int, int>();
     private float _avgCompletionScore;

     private float _completionScoreStd;
     private float _targetScoreStd;
     private float _infiniteTurnStd;
     private float _winTurnStd;
     private float _failTurnStd;
     private float _completePercStd;
     private float _pointsStd;

     private float _hotScore;

     private float _completePercentageBeforeFailure;
     private List<int> _failReasons;
     private Dictionary<int, string> _failReasonDescription;

     private int _numInfiniteFinishedResults;
     private bool _hasInfinitePlay;

     private LevelLibItem _libItem;
     private float _predictedWinrate;
     private float _shufflesPerGame;
     /// <summary>
     /// One pass sums totals and counts, then averages are taken, and a second pass builds
     /// population standard deviations around those averages. target is the reference point for
     /// _targetScoreStd.
     /// </summary>
     public void LoadResults(List<BotResult> results, bool hasInfinitePlay, LevelLibItem libItem, float target = 0)
     {
          _libItem = libItem;
          _hasInfinitePlay = hasInfinitePlay;
          _results = results;
          _failReasons = new List<int>();
          // Seven slots hold fail reasons -1 to 5 at index reason + 1.
          for (int i = 0; i < 7; i++)
          {
               _failReasons.Add(0);
          }
          _wins = 0;
          _avgWinTurn = 0;
          _avgFailTurn = 0;
          _avgPoints = 0;
          _pointsStd = 0;
          _completePercentageBeforeFailure = 0;
          _winTurnStd = 0;
          _failTurnStd = 0;
          _completePercStd = 0;
          _avgInfiniteTurn = 0;
          _infiniteTurnStd = 0;
          int timeMs = 0;
          int turns = 0;
          _avgCompletionScore = 0;
          _completionScoreStd = 0;
          _targetScoreStd = 0;
          _hotScore = 0;
          _shufflesPerGame = 0;
          
          _numInfiniteFinishedResults = 0;

          for (int i = 0; i < results.Count; i++)
          {
               var result = results[i];
               if (!result.isWin)
               {
                    _failReasons[result.failReason + 1]++;
                    _avgFailTurn += result.turnFailed;
                    _completePercentageBeforeFailure += result.LastCompletePercentage;
               }
               else
               {
                    _avgWinTurn += result.turnWon;
                    _wins++;
               }

               _avgCompletionScore += result.completionScore;
               _avgPoints += result.points;
               timeMs += result.playTime;
               // Turn count at the end of each run, won or failed, used for the time per turn.
               turns += results[i].isWin ? results[i].turnWon : results[i].turnFailed;

               // Only runs that did not hit the limit enter the infinite-play average and its
               // spread.
               if (!results[i].hitLimit)
               {
                    _avgInfiniteTurn += results[i].infinitePlayMaxTurn;
                    _numInfiniteFinishedResults++;
               }

               // Mean squared completion over runs short of 1; scores 0.5, 0.9 and 1.0 give (0.25
               // + 0.81 + 0) / 3 ≈ 0.353.
               _hotScore += results[i].completionScore >= 1 ? 0 : (float)Math.Pow(results[i].completionScore, 2);
               _shufflesPerGame += results[i].shuffles;
               foreach (var pair in _results[i].gemsDestroy)
               {
                    if (_brickBlow.ContainsKey(pair.Key))
                    {
                         _brickBlow[pair.Key] += pair.Value;
                    }
                    else
                    {
                         _brickBlow.Add(pair.Key, pair.Value);
                    }
               }
          }
	    
	    	  List<int> keys = new List<int>(_brickBlow.Keys);
          foreach (int key in keys)
          {
               // Integer division per color: 250 stones over 3 games becomes 83.
               _brickBlow[key] = _brickBlow[key] / results.Count;
          }
          int fails = results.Count - _wins;

          // Integer milliseconds per turn: 10000 ms over 30 turns gives 333.
          _avgTurnTime = turns > 0 ? timeMs / turns : 0;

          _avgWinTurn = _wins > 0 ? _avgWinTurn / _wins : 0;
          _avgFailTurn = fails > 0 ? _avgFailTurn / fails : 0;
          _completePercentageBeforeFailure = fails > 0 ? _completePercentageBeforeFailure / fails : 0;
          _avgPoints /= results.Count;
          _avgInfiniteTurn = _avgInfiniteTurn / _numInfiniteFinishedResults;

          _avgCompletionScore /= results.Count;
          _hotScore /= results.Count;
          _shufflesPerGame /= results.Count;

          // Second pass: squared distances from the averages just computed, divided by the group
          // size below, so these are population deviations.
          for (int i = 0; i < results.Count; i++)
          {
               // Distance from target, not from the mean, giving the root-mean-square gap to
               // target.
               _targetScoreStd += (float) Math.Pow(target - results[i].completionScore, 2);
               _pointsStd += (float)Math.Pow(_avgPoints - results[i].points, 2);
               _completionScoreStd += (float)Math.Pow(_avgCompletionScore - results[i].completionScore, 2);
               if (!results[i].hitLimit)
               {
                    _infiniteTurnStd += (float)Math.Pow(_avgInfiniteTurn - results[i].infinitePlayMaxTurn, 2);
               }

               if (results[i].isWin)
               {
                    _winTurnStd += (float)Math.Pow(_avgWinTurn - results[i].turnWon, 2);
               }
               else
               {
                    _failTurnStd += (float)Math.Pow(_avgFailTurn - results[i].turnFailed, 2);
                    _completePercStd += (float) Math.Pow(_completePercentageBeforeFailure - results[i].LastCompletePercentage, 2);
               }
          }

          _pointsStd = (float)Math.Sqrt(_pointsStd / results.Count);
          _winTurnStd = _wins > 0 ? (float)Math.Sqrt(_winTurnStd / _wins) : 0;
          _failTurnStd = fails > 0 ? (float)Math.Sqrt(_failTurnStd / fails) : 0;
          _completePercStd = fails > 0 ? (float)Math.Sqrt(_completePercStd / fails) : 0;
          _infiniteTurnStd = (float)Math.Sqrt(_infiniteTurnStd / _numInfiniteFinishedResults);

          _completionScoreStd = (float)Math.Sqrt(_completionScoreStd / results.Count);
          _targetScoreStd = (float)Math.Sqrt(_targetScoreStd / results.Count);

          GFXLazyLoadCheckList gfxCheckList = new GFXLazyLoadCheckList();
          gfxCheckList.LoadLevelInfoSync(libItem, null);

          // Linear model clamped to 0..1: weights from SettingsLibrary times level features,
          // namely which special pieces appear, time restriction, color and condition counts, the
          // bot win rate, and condition count times win rate, plus a constant term.
          _predictedWinrate = Math.Max(0, Math.Min(1f, 
               (gfxCheckList.HasCat ? 1 : 0) * SettingsLibrary.Instance.mlCat + 
               (gfxCheckList.HasWhale ? 1 : 0) * SettingsLibrary.Instance.mlWhale + 
               (gfxCheckList.HasLocust ? 1 : 0) * SettingsLibrary.Instance.mlLocust + 
               (gfxCheckList.HasCaterpillar ? 1 : 0) * SettingsLibrary.Instance.mlCaterpillar + 
               (gfxCheckList.HasTimeBomb ? 1 : 0) * SettingsLibrary.Instance.mlTimebomb + 
               (libItem.IsTimeRestricted ? 1 : 0) * SettingsLibrary.Instance.mlTimeRestricted +
               (float)((float) libItem.condition.Length * _wins / _results.Count) * SettingsLibrary.Instance.mlBotByCondition + 
               libItem.Colors.Count * SettingsLibrary.Instance.mlColor +
               libItem.condition.Length * SettingsLibrary.Instance.mlConditions + 
               (float) _wins / (float) _results.Count * SettingsLibrary.Instance.mlBot + 
               SettingsLibrary.Instance.mlAdd));

     }

     /// <summary>
     /// Builds the Russian-language report from the figures LoadResults stored, creating the
     /// fail-reason labels on first use.
     /// </summary>
     public string ToText()
     {
          if (_failReasonDescription == null)
          {
               InitFailReasonsDict();
          }

          string results = string.Empty;
          results += "Уровень id " + _libItem.id + "  (" + _results.Count + " игр)";
          results += "\nПобед: " + _wins;
          results += "\nПоражений: " + (_results.Count - _wins);
          results += "\nWin ratio: " + ((float)_wins / _results.Count).ToString("N2");
          results += "\n<+Luck results here>";
          results += "\n<prediction here>";
          results += "\nСтарый предсказанный WR: " + ((float)_predictedWinrate).ToString("N2");
          results += "\nПобеда на " + _avgWinTurn.ToString("N1") + " + - " + _winTurnStd.ToString("N1") + "  ходу";
          results += "\nПоражение на " + _avgFailTurn.ToString("N1") + " + - " + _failTurnStd.ToString("N1") + "  ходу";
          // Closeness to victory is the mean last completion percentage of failed runs, shown as a
          // whole percent.
          results += "\nБлизость к победе: " + (int) (_completePercentageBeforeFailure * 100) + "%  + - " + _completePercStd.ToString("N1") + "%";
          results += "\nКоэффициент \"почти прошёл\": " + (_hotScore).ToString("N3");
          results += "\nОчки " + _avgPoints.ToString("N0") + " + - " + _pointsStd.ToString("N0");
          results += "\nСредняя продолжительность хода: " + _avgTurnTime.ToString("N0") + " мс.";
          results += "\nШаффлов за игру: " + _shufflesPerGame.ToString("N3");
          if (_hasInfinitePlay)
          {
               results += "\nБесконечная игра:";
               results += "\n\tПобеда на " + _avgInfiniteTurn.ToString("N1") + " + - " + _infiniteTurnStd.ToString("N1");
               results += "\n\tНе закончилось победой: " + (_results.Count - _numInfiniteFinishedResults);
          }
          else
          {
               results += "\nКоэффициент завершения " + (_avgCompletionScore * 100).ToString("N0") + " + - " + (_completionScoreStd * 100).ToString("N0");
          }
		
          results += "\nКамней уничтожено:";

          int sum = 0;
          foreach (ColorLibItem item in _libItem.Colors)
          {
               // Average per game from LoadResults; games with no entry for a color still count in
               // the divisor there.
               int blow = _brickBlow.ContainsKey(item.id) ? _brickBlow[item.id] : 0; 
               
               // min and max only cover games that have an entry for this color; with none, min
               // prints as int.MaxValue and max as 0.
               int min = int.MaxValue;
               int max = 0;
               
               for (int i = 0; i < _results.Count; i++)
               {
                    int value;
                    
                    if (_results[i].gemsDestroy.TryGetValue(item.id, out value))
                    {
                         if (value < min)
                              min = value;
                         if (value > max)
                              max = value;
                    }
               }
               // Median of the per-game counts: [3, 5, 8, 10] gives (8 + 5) / 2 = 6.5; an odd
               // count takes the middle value.
               var meanList = _results.Where(t => t.gemsDestroy.ContainsKey(item.id)).Select(t => t.gemsDestroy[item.id]).ToList();
               meanList.Sort();
               float mean;
               if (meanList.Count <= 0)
                    mean = 0;
               else if (meanList.Count % 2 > 0)
                    mean = meanList[meanList.Count / 2];
               else
                    mean = (meanList[meanList.Count / 2] + meanList[(meanList.Count - 1) / 2]) / 2f;
               results += "\n\t" + item.title + ": " + blow + " (min: " + min + ", max: " + max + ", med: " + mean + ")";
               
               sum += blow;
          }

          results += "\n";
          if (_libItem.Colors.Count > 0)
          {
               results += "\n\tсреднее: " + ((float)sum / _libItem.Colors.Count);
          }
          results += "\n\tвсего: " + sum;

          results += "\nПричины поражений:";
          for (int i = 0; i < _failReasons.Count; i++)
          {
               // Slot i holds reason i - 1, matching the +1 shift in LoadResults.
               results += "\n\t" + _failReasonDescription[i - 1] + "  " + _failReasons[i];
          }

          return results;
     }

     /// <summary>
     /// Labels for fail reason codes -1 to 5.
     /// </summary>
     private void InitFailReasonsDict()
     {
          _failReasonDescription = new Dictionary<int, string>();
          _failReasonDescription[-1] = "Вышел из уровня";
          _failReasonDescription[0] = "Саранча";
          _failReasonDescription[1] = "Бомба с таймером";
          _failReasonDescription[2] = "Кончились ходы";
          _failReasonDescription[3] = "Вышло время";
          _failReasonDescription[4] = "Недобор очков";
          _failReasonDescription[5] = "Нет доступных ходов";
     }

     public LevelLibItem LibItem
     {
          get { return _libItem; }
     }

     public float WinRatio
     {
          // Divides by the result count, so it needs LoadResults with at least one result.
          get { return (float) _wins / (float) _results.Count; }
     }

     public float AvgCompletionScore
     {
          get { return _avgCompletionScore; }
     }

     public List<BotResult> Results
     {
          get { return _results; }
     }

     /// <summary>
     /// Histogram of points over the results passing filter; inputs are the lower edges of the
     /// buckets and outputs the counts.
     /// </summary>
     public ChartIO GetIOPoints(Func<BotResult, bool> filter = null)
     {
          List<BotResult> inputs = new List<BotResult>();

          for (int i = 0; i < _results.Count; i++)
          {
               if (filter == null || filter(_results[i]))
               {
                    inputs.Add(_results[i]);
               }
          }

          // 100 results give 30 columns, still under 100 / 2, then 45 after × 1.5; 20 results give
          // 20, then 30.
          float columns = Math.Min(inputs.Count, 30);
          if (columns < inputs.Count)
          {
               columns = Math.Min(columns, inputs.Count / 2f);
          }

          columns *= 1.5f;
          int min = int.MaxValue;
          int max = int.MinValue;
          List<float> inp = new List<float>();
          List<float> outp = new List<float>();
          for (int i = 0; i < inputs.Count; i++)
          {
               min = Math.Min(min, inputs[i].points);
               max = Math.Max(max, inputs[i].points);
          }

          // Bucket width; the float column count means a fractional value such as 22.5 still
          // yields 23 buckets in the loop below.
          float elemLen = (max - min) / columns;
          for (int i = 0; i < columns; i++)
          {
               inp.Add(min + i * elemLen);
               outp.Add(0);
          }

          for (int i = 0; i < inputs.Count; i++)
          {
               try
               {
                    // The bucket index is offset by one point below min; an index outside the list
                    // throws, and the catch logs the index, points, min and width without counting
                    // that result.
                    outp[(int)((inputs[i].points - min - 1) / elemLen)]++;
               }
               catch (Exception)
               {
                    Debug.Log((int)((inputs[i].points - min - 1) / elemLen));
                    Debug.Log(inputs[i].points);
                    Debug.Log(min);
                    Debug.Log(elemLen);
               }

          }

          return new ChartIO
          {
               inputs = inp,
               outputs = outp
          };
     }

     /// <summary>
     /// Same bucketing for completionScore over all results, with up to 50 columns before the ×
     /// 1.5.
     /// </summary>
     public ChartIO GetIOCompletionScore()
     {
          List<BotResult> inputs = new List<BotResult>();
          for (int i = 0; i < _results.Count; i++)
          {
               inputs.Add(_results[i]);
          }

          float columns = Math.Min(inputs.Count, 50);
          if (columns < inputs.Count)
          {
               columns = Math.Min(columns, inputs.Count / 2f);
          }

          columns *= 1.5f;
          float min = float.MaxValue;
          float max = float.MinValue;
          List<float> inp = new List<float>();
          List<float> outp = new List<float>();
          for (int i = 0; i < inputs.Count; i++)
          {
               min = Math.Min(min, inputs[i].completionScore);
               max = Math.Max(max, inputs[i].completionScore);
          }
          // Raising max by 1% keeps the top score's index inside the last bucket.
          max *= 1.01f;

          float elemLen = (max - min) / columns;
          for (int i = 0; i < columns; i++)
          {
               // Bucket edges are turned into percent.
               inp.Add((min + i * elemLen) * 100);
               outp.Add(0);
          }

          for (int i = 0; i < inputs.Count; i++)
          {
               outp[(int) ((inputs[i].completionScore - min)/ elemLen)]++; 
          }

          return new ChartIO
          {
               inputs = inp,
               outputs = outp
          };
     }

     /// <summary>
     /// For each turn from the lowest to the highest finished-play turn, the percent of all results
     /// that WouldBeWinByTurn counts as won by then.
     /// </summary>
     public ChartIO GetIOWinRatio()
     {
          List<BotResult> inputs = new List<BotResult>();
          int max = 0;
          int min = Int32.MaxValue;
          for (int i = 0; i < _results.Count; i++)
          {
               if (!_results[i].hitLimit)
               {
                   max = Math.Max(max,_results[i].infinitePlayMaxTurn);
                   min = Math.Min(min,_results[i].infinitePlayMaxTurn);
               }
               inputs.Add(_results[i]);
          }

          List<float> inp = new List<float>();
          List<float> outp = new List<float>();

          // Turns 18 to 25 give 8 points on the chart.
          int turnValuesCount = max - min + 1;

          for (int i = 0; i < turnValuesCount; i++)
          {
               int wins = 0;
               for (int j = 0; j < inputs.Count; j++)
               {
                    if (inputs[j].WouldBeWinByTurn(i + min, _libItem, SettingsLibrary.Instance.client.convertionTurnsToScore))
                    {
                         wins++;
                    }
               }

               inp.Add(min + i);
               // Divides by every result, including those that hit the limit.
               outp.Add(wins * 100f / (float)_results.Count);
          }

          return new ChartIO()
          {
               inputs = inp,
               outputs = outp
          };
     }

     /// <summary>
     /// Count of runs ending on each turn, over runs that did not hit the limit.
     /// </summary>
     public ChartIO GetIOWinTurns()
     {
          List<BotResult> inputs = new List<BotResult>();
          int max = 0;
          int min = Int32.MaxValue;
          for (int i = 0; i < _results.Count; i++)
          {
               if (!_results[i].hitLimit)
               {
                    max = Math.Max(max, _results[i].infinitePlayMaxTurn);
                    min = Math.Min(min, _results[i].infinitePlayMaxTurn);
                    inputs.Add(_results[i]);
               }
          }

          List<float> inp = new List<float>();
          List<float> outp = new List<float>();

          int turnValuesCount = max - min + 1;

          for (int i = 0; i < turnValuesCount; i++)
          {
               inp.Add(min + i);
               outp.Add(0);
          }

          for (int i = 0; i < inputs.Count; i++)
          {
               // Offset from the lowest turn, so turn min lands in slot 0.
               int index = inputs[i].infinitePlayMaxTurn - min;
               outp[index]++;
          }

          return new ChartIO
          {
               inputs = inp,
               outputs = outp
          };
     }

     /// <summary>
     /// For each turn from 1 to the longest run, the average score over runs that lasted past it.
     /// </summary>
     public ChartIO GetIOPointsOnTurn()
     {
          List<BotResult> results = new List<BotResult>();

          int maxTurn = 0;
          for (int i = 0; i < _results.Count; i++)
          {
               maxTurn = Math.Max(maxTurn, _results[i].infinitePlayMaxTurn);
               results.Add(_results[i]);
          }

          List<float> inputs = new List<float>();
          List<float> outputs = new List<float>();

          int turns = maxTurn;
          for (int i = 0; i < turns; i++)
          {
               inputs.Add(i + 1);
          }

          for (int t = 0; t < turns; t++)
          {
               int sum = 0;
               int winsCount = 0;
               for (int i = 0; i < results.Count; i++)
               {
                    if (results[i].infinitePlayMaxTurn > t)
                    {
                         winsCount++;
                         // Reads entry t and so needs pointsOnTurns to hold more than t values for
                         // each run longer than t turns.
                         sum += results[i].pointsOnTurns[t];
                    }
               }

               // Integer division truncates the average.
               sum /= winsCount;
               outputs.Add(sum);
          }

          return new ChartIO
          {
               inputs = inputs,
               outputs = outputs
          };
     }

     /// <summary>
     /// Filter for GetIOPoints that keeps only wins.
     /// </summary>
     public static bool FilterWins(BotResult botResult)
     {
          return botResult.isWin;
     }

     /// <summary>
     /// Reasons 2 and 3 are labeled in the analyzer's table as out of moves and out of time.
     /// </summary>
     public static bool IsLossByRestriction(BotResult result)
     {
	  return !result.isWin && (result.failReason == 3 || result.failReason == 2);
     }
}
