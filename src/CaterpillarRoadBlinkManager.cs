using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blinks the start cell of every caterpillar road, one road cell per road id, every few seconds so
/// the player sees where the caterpillar goes next. The start moves on as the caterpillar enters
/// road cells (ChangeRoadStartCellBlink). One shared instance; any road view's Clear resets it.
/// </summary>
public class CaterpillarRoadBlinkManager
{
    /// <summary>
    /// Seconds between two blinks.
    /// </summary>
    private const float BLINK_PERIOD = 2f;

    private static CaterpillarRoadBlinkManager _instance;

    private readonly Dictionary<int, CaterpillarRoadCED> _startCells = new Dictionary<int, CaterpillarRoadCED>();
    private Coroutine _blinkCoroutine;

    public static CaterpillarRoadBlinkManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CaterpillarRoadBlinkManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Called by every road cell as it loads. The order 0 cell of a road becomes its start unless the
    /// road already has one, and the blinking starts with the first road.
    /// </summary>
    public void StartBlink(CaterpillarRoadCED road)
    {
        if (road == null)
        {
            return;
        }

        if (road.Order == 0 && !_startCells.ContainsKey(road.RoadId))
        {
            _startCells[road.RoadId] = road;
        }

        if (_blinkCoroutine == null && MainBehavior.Instance != null)
        {
            _blinkCoroutine = MainBehavior.Instance.StartCoroutine(BlinkLoop());
        }
    }

    public void ChangeRoadStartCellBlink(CaterpillarRoadCED road)
    {
        if (road == null)
        {
            return;
        }

        _startCells[road.RoadId] = road;
    }

    private IEnumerator BlinkLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(BLINK_PERIOD);

            foreach (CaterpillarRoadCED road in _startCells.Values)
            {
                CaterpillarRoadCEV roadView = road.listener as CaterpillarRoadCEV;
                if (roadView != null)
                {
                    roadView.OnBlink();
                }
            }
        }
    }

    public void Clear()
    {
        if (_blinkCoroutine != null && MainBehavior.Instance != null)
        {
            MainBehavior.Instance.StopCoroutine(_blinkCoroutine);
        }

        _blinkCoroutine = null;
        _startCells.Clear();
    }
}
