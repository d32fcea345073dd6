/*
 * Turns a table of progress checkpoints and win rates into a luck signal and uses that signal to
 * bias the color of newly filled bricks. Init stores the level in a static field shared by all
 * instances. Load parses the rules, builds the checkpoint table and subscribes to turn ends. Each
 * turn end re-rolls a target of 1 or 0 from the win rate of the checkpoint reached, or sets -1
 * when none applies. GetLuck maps the target to +1, -1 or 0, and GetColorToFillCell repeats or
 * avoids colors around the landing spot. Clear unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using ZalmeNex;
using UnityEngine;

//базовый класс для управления механикой удачи и бота
public class LuckManager
{
    public static int iii;


    private static LevelData _level;
    private LuckSettings _settings;
    private List<LuckSettings> _settingsList;
    /// <summary>
    /// Maps progress threshold to win rate, both as fractions. It is rebuilt from the checkpoints
    /// string on each settings refresh.
    /// </summary>
    private readonly Dictionary<float, float> _checkpoints = new Dictionary<float, float>();
    
    /// <summary>
    /// Holds 1 or 0 after a roll, or -1 when no checkpoint applies or luck is off; read through
    /// CompletionDeviation.
    /// </summary>
    private float _targetCompletion;

    public void Init(LevelData levelData)
    {
        iii = 0;
        _level = levelData;
    }

    public void Load()
    {
        _settings = new LuckSettings();
        // Needs Init first, because the rules are read from the stored level.
        _settingsList = ParseLuckRules(_level.rulesManager.Rule);
        RefreshCurrentSettings();
        EndTurnManager.OnTurnEnd += OnTurnEnd;
    }

    public void Clear()
    {
        EndTurnManager.OnTurnEnd -= OnTurnEnd;
    }

    /// <summary>
    /// Creates one LuckSettings per rule, each holding that rule's single checkpoint and win rate.
    /// A null array yields an empty list.
    /// </summary>
    public static List<LuckSettings> ParseLuckRules(LuckOptions[] rules)
    {
        var settingsList = new List<LuckSettings>();
        if (rules == null)
        {
            return settingsList;
        }
        for (var i = 0; i < rules.Length; i++)
        {
            var settings = new LuckSettings();
            var rule = rules[i];
            {
                settings.id = rule.id;
                settings.checkpoints.Add(rule.fields.checkpoints, rule.fields.winRate);
            }
            settingsList.Add(settings);
        }

        return settingsList;
    }

    private void RefreshCurrentSettings()
    {
        _settings = null;
        // The static string has the form "threshold,winRate;threshold,winRate", for example
        // "0,0.2;0.5,0.7". The marker "-default-" rebuilds it from the level's rules with
        // invariant-culture numbers. A null or empty result leaves _settings null, which turns
        // luck off.
        var checkpointsString = CheckpointsString;

        if (string.IsNullOrEmpty(checkpointsString))
        {
            return;
        }

        if (checkpointsString == "-default-")
        {
            checkpointsString = string.Empty;
            if (_level.rulesManager.Rule != null)
            {
                foreach (var rule in _level.rulesManager.Rule)
                {
                    checkpointsString += rule.fields.checkpoints.ToString(CultureInfo.InvariantCulture) + "," + rule.fields.winRate.ToString(CultureInfo.InvariantCulture) + ";";
                }
            }
            checkpointsString = checkpointsString.TrimEnd(';');
        }

        if (string.IsNullOrEmpty(checkpointsString))
        {
            return;
        }

        // Leaves _settings as the first list entry when the list has any; an empty list gets a
        // fresh LuckSettings instead.
        for (var le = 0; le < _settingsList.Count; le++)
        {
            _settings = _settingsList[0];
        }

        if (_settings == null && !string.IsNullOrEmpty(checkpointsString))
        {
            _settings = new LuckSettings();
        }

        if (_settings != null)
        {
            _checkpoints.Clear();
            var pairs = Array.Empty<string>();
            if (!string.IsNullOrEmpty(checkpointsString))
            {
                pairs = checkpointsString.Split(';');
            }
            // Each pair needs two invariant-culture numbers and a distinct threshold: float.Parse
            // throws on bad text, and Dictionary.Add throws on a repeated key.
            foreach (var pair in pairs)
            {
                var p = pair.Split(',');
                _checkpoints.Add(float.Parse(p[0], CultureInfo.InvariantCulture),
                    float.Parse(p[1], CultureInfo.InvariantCulture));
            }

            if (!_checkpoints.TryGetValue(0f, out var f))
            {
                f = -1;
            }

            _targetCompletion = f;
            RefreshTargetCompletion();
        }
    }

    private void OnTurnEnd()
    {
        RefreshTargetCompletion();
    }

    public void Update(int timePassed)
    {
    }

    /// <summary>
    /// On success, completion counts as 1, and the turns or time left are added as a bonus weighted
    /// by completion per unit used. On failure the weight is zero, so the score is the completion
    /// fraction. Scores above 1 become 2 - 1/score. Example: a win with 9 turns passed and 6 left
    /// gives bonus 5, weight 1/10, score 1.5, returned as 1.333.
    /// </summary>
    public float GetCompletionScore(bool isFailed)
    {
        var completion = isFailed ? _level.conditionManager.CompletePercentage : 1f;
        
        int bounusAmount;
        float iter;

        if (_level.LibItem.IsTimeRestricted)
        {
            bounusAmount = _level.LeftTime;
            iter = completion / _level.timeLineManager.CurrentTime;
        }
        else
        {
            bounusAmount = Math.Max(0, _level.LeftTurnCount - (isFailed ? 0 : 1));
            iter = completion / (_level.turnsPassed + (isFailed ? 0 : 1));
        }

        if (isFailed)
        {
            iter = 0;
        }

        var score = completion + bounusAmount * iter;
        if (score > 1)
        {
            score = 2 - 1 / score;
        }
        
        
        
        return score;
    }

    /// <summary>
    /// Progress is the larger of goal completion and the share of turns or time used, so
    /// checkpoints advance even when goals stall.
    /// </summary>
    private float CompletePercentage()
    {
        return Mathf.Max(_level.conditionManager.CompletePercentage, TurnRatio);
    }

    private void RefreshTargetCompletion()
    {
        _targetCompletion = -1;
        
        if (_settings == null)
        {
            return;
        }
        // Picks the last threshold, in dictionary enumeration order, that progress has reached.
        // Key 0 is looked up before any threshold is reached. Example: thresholds 0 and 0.5 with
        // rates 0.2 and 0.7, at progress 0.6, select 0.5; the target is then 1 with 70% chance,
        // else 0.
        var i = 0f;
        
        foreach (var check in _checkpoints)
        {
            if (CompletePercentage() >= check.Key)
                i = check.Key;
        }

        if (!_checkpoints.TryGetValue(i, out var f))
        {
            f = -1;
            _targetCompletion = -1;
        }
        else
        {
            _targetCompletion = UnityEngine.Random.value < f ? 1f : 0f;
        }

        Debug.Log("Luck settings: " + i + ":" + f);
        if (BotVisualizerLevelScreen.Instance != null)
        {
            BotVisualizerLevelScreen.Instance.SetCurrentCheckpoint(i);
            BotVisualizerLevelScreen.Instance.SetCurrentLuck(f);
        }
    }

    /// <summary>
    /// Returns 0 when luck is off, the goals are complete, the target is -1, or the result is
    /// tolerated. Otherwise it returns +1 for target 1 and -1 for target 0.
    /// </summary>
    public int GetLuck(bool noLog = false)
    {
        if (_settings == null)
        {
            return 0;
        }
        if (_level.conditionManager.IsComplete())
        {
            return 0;
        }

        var dev = CompletionDeviation;
        if (Math.Abs(dev + 1) < 0.001)
        {
            return 0;
        }
        if (WillTolerate(dev))
        {
            return 0;
        }
        var b = dev > 0.5;
        return b ? 1 : -1;
    }

    public float CompletionDeviation => _targetCompletion;

    /// <summary>
    /// Only a target of 1 can be tolerated. It always is when completion is over 0.75 with under
    /// half the turns used, and by coin flip when completion exceeds twice the turn ratio. Example:
    /// completion 0.6 at ratio 0.25 gets the coin flip.
    /// </summary>
    public bool WillTolerate(float dev)
    {
        if (dev > .95f)
        {
            if (_level.conditionManager.CompletePercentage > 0.75f && TurnRatio < 0.5f)
                return true;
            if (_level.conditionManager.CompletePercentage > TurnRatio * 2f)
                return UnityEngine.Random.value > 0.5f;
        }

        return false;
    }

    private float TurnRatio 
    {
        get
        {
            // Fraction of the restriction used. Time levels multiply the count by 1000 before
            // subtracting the remaining time. Example: 20 turns with 15 left give 0.25.
            var totalRestrictionCount = _level.LibItem.RestrictionCount * (_level.isTimeRestricted?1000:1);
            var leftCount = _level.isTimeRestricted ? _level.LeftRestrictionTime : _level.LeftTurnCount;
            var ratio = (float) (totalRestrictionCount - leftCount) / totalRestrictionCount;
            return ratio;
        } 
    } 
    
    /// <summary>
    /// Follows the fall path down from the cell through empty cells that accept a brick, recording
    /// bricks moving along it. A diagonal step follows an outgoing brick to its destination cell.
    /// The walk stops at a cell that cannot pass a brick out.
    /// </summary>
    public ColorLibItem GetColorToFillCell(CellData cell, bool luckIsPositive, ColorLibItem bannedColor = null)
    {
        var cellsList = new List<CellData>();
        var bricksList = new List<BrickData>();

        BrickData b = null;
        var f = false;
        {
            bool diag = false;
            CellData next;
            for (; CanProceed(cell, diag); cell = next)
            {
                cellsList.Add(cell);
                f = false;
                next = cell.fallBottomCell;
                diag = false;
                if (cell.incomingBrick != null && b != cell.incomingBrick)
                {
                    b = cell.incomingBrick;
                    bricksList.Add(cell.incomingBrick);
                }

                if (cell.outcomingBrick != null && b != cell.outcomingBrick)
                {
                    b = cell.outcomingBrick;
                    bricksList.Add(cell.outcomingBrick);
                    f = true;
                    next = cell.outcomingBrick.destCell;
                    diag = true;
                }
                
                if (!cell.TestIsAbleToPassOutBrick(false))
                {
                    break;
                }
            }
        }

        if (f)
            bricksList.RemoveAt(bricksList.Count - 1);

        // Bricks in transit settle in the lowest path cells, so the new brick lands at index k.
        // Example: four path cells with one falling brick give k = 2, the third cell. A k of -1
        // falls back to the current cell.
        var k = cellsList.Count - 1 - bricksList.Count;
        
        CellData nextCell;
        if (k == -1)
        {
            nextCell = cell;
        }
        else
        {
            nextCell = cellsList[k];
        }
        // Neighbour colors of the landing cell: the brick below (the first brick in transit, or
        // the fixed brick under the cell when none is falling), then left, top and right.
        // Duplicates are kept.
        var colors = new List<ColorLibItem>();
        if (bricksList.Count > 0 && bricksList[0].isColored)
        {
            colors.Add(bricksList[0].color);
        }
        else if (bricksList.Count == 0 && nextCell.bottomCell != null && nextCell.bottomCell.fixedBrick != null && nextCell.bottomCell.fixedBrick.isColored)
        {
            colors.Add(nextCell.bottomCell.fixedBrick.color);
        }
        if (nextCell.leftCell != null && nextCell.leftCell.fixedBrick != null && nextCell.leftCell.fixedBrick.isColored)
        {
            colors.Add(nextCell.leftCell.fixedBrick.color);
        }
        if (nextCell.topCell != null && nextCell.topCell.fixedBrick != null && nextCell.topCell.fixedBrick.isColored)
        {
            colors.Add(nextCell.topCell.fixedBrick.color);
        }
        if (nextCell.rightCell != null && nextCell.rightCell.fixedBrick != null && nextCell.rightCell.fixedBrick.isColored)
        {
            colors.Add(nextCell.rightCell.fixedBrick.color);
        }
        // Positive luck with at most one neighbour color is left to chance. Otherwise the shuffled
        // level colors are scanned, skipping bannedColor. Positive luck returns the first color
        // present among the neighbours, negative luck the first absent one, and a random color is
        // the fallback.
        if (colors.Count <= 1 && luckIsPositive)
        {
            return _level.GetRandomColor(null);
        }
        var list = _level.CopyColors();
        list.Shuffle();
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i] == bannedColor)
                continue;
            if (!colors.Contains(list[i]) && !luckIsPositive)
            {
                return list[i];
            }
            if (colors.Contains(list[i]) && luckIsPositive)
            {
                return list[i];
            }
        }
        return _level.GetRandomColor(null);
    }

    private bool CanProceed(CellData cell, bool diagonal)
    {
        return cell != null && cell.fixedBrick == null && 
                !cell.blocksBricks && cell.TestIsAbleToPassInBrick(diagonal);
    }

    /// <summary>
    /// Makes the given settings the only list entry. The checkpoint table still comes from the
    /// static string, not from settings.checkpoints.
    /// </summary>
    public void LoadBotLuck(LuckSettings settings)
    {
        _settings = settings;
        _settingsList = new List<LuckSettings>() { _settings };
        RefreshCurrentSettings();
    }
    
    /// <summary>
    /// The new string takes effect at the next Load or LoadBotLuck.
    /// </summary>
    public static void SetCheckpoints(string checkpoints)
    {
        CheckpointsString = checkpoints;
    }

    private static string CheckpointsString = "-default-";
}

public class LuckSettings
{
    public int id;
    public Dictionary<float, float> checkpoints = new Dictionary<float, float>();

    /// <summary>
    /// Compares only id.
    /// </summary>
    public bool IsIdentical(LuckSettings settings)
    {
        return settings.id == id;
    }
}
