/*
 * Drives a 24-hour day/night cycle. An elapsed-time counter is turned into an hour of day, and
 * from that hour the script re-tints or moves the light, ground, water, sun, moon, stars, flies,
 * windows, sun shafts, rainbow and night decor. Start picks the time source. With a current global
 * quest, the hour comes from quest progress, placed between 7:00 and 19:00, or set to midnight for
 * a house quest. Otherwise a random start time advances by 0.1 every 0.1 s of real time. A
 * separate 0.1 s coroutine chain keeps _currentTimeInHour in step with _timePassed, and every
 * Process* method reads that shared hour. Quest updates wait on the _started flag until Start has
 * finished.
 */
using DigitalRuby.RainMaker;
using ColorComponent = Garmerel.Components.Animation.Color;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DayNightCircleController : MonoBehaviour
{
    /// <summary>
    /// Root whose NightDecorController children are gathered into _nightsDecor, and under which
    /// ProcessRoad looks for "decor_18/decor".
    /// </summary>
    [SerializeField] GameObject _decorCollection;

    /// <summary>
    /// Length of a full day in the units of _timePassed; Start overwrites it from the client
    /// settings.
    /// </summary>
    [Header("Time settings")]
    [SerializeField] float _dayDuration;
    /// <summary>
    /// One twenty-fourth of _dayDuration, set in Start; every conversion between hours and
    /// _timePassed multiplies or divides by it.
    /// </summary>
    [SerializeField] float _hourDuration;
    /// <summary>
    /// Elapsed time within the day, in _dayDuration units; it wraps to 0 once it exceeds
    /// _dayDuration.
    /// </summary>
    [SerializeField] float _timePassed = 6.0f;
    /// <summary>
    /// Hour of day in 0..24, derived as _timePassed / _hourDuration. Example: _dayDuration 240
    /// gives _hourDuration 10, so _timePassed 135 maps to 13.5.
    /// </summary>
    [SerializeField] float _currentTimeInHour;

    /// <summary>
    /// The light is tinted through four six-hour segments: night to morning, morning to day, day to
    /// evening, evening to night.
    /// </summary>
    [Header("Light")]
    [SerializeField] Light _directionalLight;
    [SerializeField] Color _morningLightColor;
    [SerializeField] Color _dayLightColor;
    [SerializeField] Color _eveningLightColor;
    [SerializeField] Color _nightLightColor;

    /// <summary>
    /// The ground color is written to sharedMaterial, so it changes the material for every renderer
    /// that uses it.
    /// </summary>
    [Header("Ground")]
    [SerializeField] MeshRenderer _ground;
    [SerializeField] Color _morningGroundColor;
    [SerializeField] Color _dayGroundColor;
    [SerializeField] Color _eveningGroundColor;
    [SerializeField] Color _nightGroundColor;

    /// <summary>
    /// Water and waterfall use only two colors, blended across the two twelve-hour halves of the
    /// day.
    /// </summary>
    [Header("Water")]
    [SerializeField] MeshRenderer _water;
    [SerializeField] Color _dayWaterColor;
    [SerializeField] Color _nightWaterColor;

    /// <summary>
    /// The sun is placed between these local positions from 6:00 to 18:00 and hidden otherwise.
    /// </summary>
    [Header("Sun")]
    [SerializeField] Transform _sun;
    [SerializeField] Vector3 _sunrise;
    [SerializeField] Vector3 _midday;
    [SerializeField] Vector3 _sunset;

    /// <summary>
    /// Only the local x of _sunWay is driven between the three x values; y and z are kept as they
    /// are.
    /// </summary>
    [Header("Sun Way")]
    [SerializeField] Transform _sunWay;
    [SerializeField] float _sunriseX;
    [SerializeField] float _middayX;
    [SerializeField] float _sunsetX;
    Vector3 _sunWayPos;

    /// <summary>
    /// The moon is visible from 18:00 to 6:00. It moves from moonrise to midnight before 24:00 and
    /// from midnight to moonset after 0:00.
    /// </summary>
    [Header("Moon")]
    [SerializeField] Transform _moon;
    [SerializeField] Vector3 _moonrise;
    [SerializeField] Vector3 _midnight;
    [SerializeField] Vector3 _moonset;

    [Header("Moon Way")]
    [SerializeField] Transform _moonWay;
    [SerializeField] float _moonriseX;
    [SerializeField] float _midnightX;
    [SerializeField] float _moonsetX;
    Vector3 _moonWayPos;

    /// <summary>
    /// All three systems receive the same start color, taken from _nightFlies1, whose alpha serves
    /// as the on/off state.
    /// </summary>
    [Header("Night Flies")]
    [SerializeField] ParticleSystem _nightFlies1;
    [SerializeField] ParticleSystem _nightFlies2;
    [SerializeField] ParticleSystem _nightFlies3;

    /// <summary>
    /// Both window lights share one alpha, applied to the color read from _windowLight1.
    /// </summary>
    [Header("Window Lights")]
    [SerializeField] SpriteRenderer _windowLight1;
    [SerializeField] SpriteRenderer _windowLight2;

    [Header("Window")]
    [SerializeField] SpriteRenderer _window;
    [SerializeField] Color _windowDayColor;
    [SerializeField] Color _windowNightColor;

    [Header("Sun Shafts")]
    [SerializeField] GameObject _sunShaftsGO;
    [SerializeField] SpriteRenderer _sunShafts;
    [SerializeField] float _sunShaftsShowTime;
    /// <summary>
    /// The animation component is switched off while this script fades the shafts in or out, and on
    /// again between the fades; its from alpha is the fade-in target.
    /// </summary>
    [SerializeField] ColorComponent _sunShaftsColorComponent;
    /// <summary>
    /// Alpha captured when the 16:00 fade-out begins, used as the start value of that fade.
    /// </summary>
    float _sunShaftsAlpha;

    [Header("Stars")]
    [SerializeField] GameObject _starsGO;
    /// <summary>
    /// Parallel to _starsColorComponent: index i in both arrays refers to the same star. Loops run
    /// to _starsColorComponent.Length, so this array must be at least that long.
    /// </summary>
    [SerializeField] SpriteRenderer[] _stars;
    [SerializeField] ColorComponent[] _starsColorComponent;
    /// <summary>
    /// Alpha captured from a star when the 4:00 fade-out begins.
    /// </summary>
    float _starsAlpha;

    [Header("Rainbow")]
    [SerializeField] GameObject _rainbowGO;
    [SerializeField] SpriteRenderer _rainbow;
    [SerializeField] SpriteRenderer _rainbowReflection;
    [SerializeField] ColorComponent _rainbowColorComponent;
    [SerializeField] ColorComponent _rainbowReflectionColorComponent;
    /// <summary>
    /// Alpha captured when the 14:00 fade-out begins; the reflection reuses the rainbow's color.
    /// </summary>
    float _rainbowAlpha;

    [Header("Rain")]
    [SerializeField] RainScript _rain;

    /// <summary>
    /// The waterfall start color is blended like the water; only newly emitted particles take the
    /// new color.
    /// </summary>
    [Header("Waterfall")]
    [SerializeField] ParticleSystem _waterfall;
    [SerializeField] Color _dayWaterfallColor;
    [SerializeField] Color _nightWaterfallColor;

    /// <summary>
    /// _road is not serialized; ProcessRoad finds it at runtime and tries again on each call while
    /// it is null.
    /// </summary>
    [Header("Road")]
    MeshRenderer _road;
    [SerializeField] Color _morningRoadColor;
    [SerializeField] Color _dayRoadColor;
    [SerializeField] Color _nightRoadColor;
    [SerializeField] Color _eveningRoadColor;

    /// <summary>
    /// Added to _nightsDecor only when showNewYear is on; otherwise these objects are deactivated.
    /// </summary>
    [SerializeField] NightDecorController[] _eventNightLights;

    /// <summary>
    /// Switched on or off once in Start from showNewYear.
    /// </summary>
    [SerializeField] GameObject[] _simpleEventDecor;

    /// <summary>
    /// The snow object is switched off in Start.
    /// </summary>
    [Header("Show")]
    [SerializeField] GameObject _snow;

    /// <summary>
    /// Decor driven by ProcessNightDecor. It is rebuilt from _decorCollection's children in Start
    /// and OnDecorBuy, then extended with the event lights.
    /// </summary>
    List<NightDecorController> _nightsDecor;

    /// <summary>
    /// Scratch colors. The star, sun shaft and rainbow ones also carry RGB between calls during a
    /// fade, because they are re-read from the renderer only when the fade begins.
    /// </summary>
    Color _nightFliesTempColor = Color.white;
    Color _windowTempColor = Color.white;
    Color _sunShaftsTempColor = Color.white;
    Color _starsTempColor = Color.white;
    Color _rainbowTempColor = Color.white;

    /// <summary>
    /// Follows _timePassed whenever it falls more than _delayValue behind, and resets to 0 when the
    /// day wraps.
    /// </summary>
    float _lastTime;

    /// <summary>
    /// Set at the end of Start; quest time updates poll it before acting.
    /// </summary>
    bool _started;

    /// <summary>
    /// Tick period of both 0.1 s chains, and also the amount UpdateEnumerator adds per tick, so
    /// free-running time advances about one unit per real second.
    /// </summary>
    const float _delayValue = 0.10f;

    /// <summary>
    /// Cached wait objects, reused on every yield instead of allocating a new one each time.
    /// </summary>
    WaitForSeconds _delayWaitByValue = new WaitForSeconds(_delayValue);
    WaitForSeconds waitForSeconds025 = new WaitForSeconds(.25f);
    WaitForSeconds _waitForSeconds003 = new WaitForSeconds(.03f);

    /// <summary>
    /// Handle of the gradual quest catch-up, kept so OnDestroy can stop it.
    /// </summary>
    Coroutine _updateTimePassedCoroutine;

    void Start()
    {
        // Off snow
        _snow.SetActive(false);

        foreach (GameObject go in _simpleEventDecor)
        {
            // Each object follows the same client setting.
            go.SetActive(SettingsLibrary.Instance.client.showNewYear);
        }


        _dayDuration = SettingsLibrary.Instance.client.dayDuration;
        // Example: a _dayDuration of 240 gives 10 units per hour.
        _hourDuration = _dayDuration / 24.0f;
        _lastTime = _timePassed;
        // Computed after _hourDuration, since it divides by it; the default _timePassed of 6.0
        // with _hourDuration 10 gives hour 0.6.
        _currentTimeInHour = _timePassed / _hourDuration;

        // Copied into a List so TryToAddEventNightLights can append to it.
        _nightsDecor = _decorCollection.GetComponentsInChildren<NightDecorController>().ToList();

        TryToAddEventNightLights();

        // Applies the visuals once right away so the first frame matches the starting time.
        ProcessAfterUdpateTime();

        // Starts the chain that recomputes _currentTimeInHour every 0.1 s without advancing time.
        // The quest catch-up loop relies on it to refresh the hour.
        StartCoroutine(UpdateTimeValuesEnumerator());


        QuestLibItem currentGlobalQuest = UserData.Instance.quest.GetCurrentQuest();
        if (currentGlobalQuest != null)
        {
            GlobalQuestLibItem item = GlobalQuestLibrary.Instance.GetItemByQuest(currentGlobalQuest.id);
            // Progress fraction: the quest's order divided by the number of quests in its global
            // quest. Both sides are cast to float first; with integer division, order 3 of 6 would
            // give 0 instead of 0.5.
            float percent = (float)item.GetQuestOrder(currentGlobalQuest.id)
                / (float)item.quests.Count();
            // _started is still false at this point, so the coroutine waits one 0.25 s step before
            // setting the time.
            UpdateTimeByGlobalQuest(currentGlobalQuest, percent);
        }
        else if (currentGlobalQuest == null || currentGlobalQuest.id > SettingsLibrary.Instance.client.lastQuest)
        {
            // No current quest: the day starts at a random point and then runs freely.
            _timePassed = Random.Range(0.0f, _dayDuration);

            StartCoroutine(UpdateEnumerator());
        }

        // Lets any UpdateTimeByGlobalQuestEnumerator waiting in its poll loop proceed.
        _started = true;
    }

    /// <summary>
    /// Recomputes the hour first so Process reads a value that matches the current _timePassed.
    /// </summary>
    void ProcessAfterUdpateTime()
    {
        UpdateTimeValues();
        Process();
    }

    /// <summary>
    /// Re-arms itself with a new StartCoroutine each tick instead of looping; the chain runs for
    /// the life of the component.
    /// </summary>
    IEnumerator UpdateTimeValuesEnumerator()
    {
        yield return _delayWaitByValue;

        UpdateTimeValues();

        StartCoroutine(UpdateTimeValuesEnumerator());
    }

    /// <summary>
    /// Wraps only when _timePassed is greater than _dayDuration, so the hour can reach exactly
    /// 24.0. Every Process* branch requires a value below 24, so at that point the visuals stay as
    /// they were.
    /// </summary>
    void UpdateTimeValues()
    {
        if (_timePassed > _dayDuration)
        {
            _timePassed = 0;
            _lastTime = 0;
        }

        _currentTimeInHour = _timePassed / _hourDuration;


        if (_lastTime + _delayValue < _timePassed)
        {
            _lastTime = _timePassed;
        }
    }

    /// <summary>
    /// Free-running clock: each tick advances time, wraps, recomputes the hour and redraws, then
    /// starts itself again.
    /// </summary>
    IEnumerator UpdateEnumerator()
    {
        yield return _delayWaitByValue;

        // The simulated time gained per tick equals the real wait, so a full day lasts roughly
        // _dayDuration seconds.
        _timePassed += _delayValue;

        if (_timePassed > _dayDuration)
        {
            _timePassed = 0;
            _lastTime = 0;
        }

        _currentTimeInHour = _timePassed / _hourDuration;

        Process();

        if (_lastTime + _delayValue < _timePassed)
        {
            _lastTime = _timePassed;
        }

        StartCoroutine(UpdateEnumerator());
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for Start to finish. With immediately false, time is
    /// animated forward instead of jumping.
    /// </summary>
    public void UpdateTimeByGlobalQuest(QuestLibItem quest, float percentOfComplite, bool immediately = true)
    {
        StartCoroutine(UpdateTimeByGlobalQuestEnumerator(quest, percentOfComplite, immediately));
    }

    IEnumerator UpdateTimeByGlobalQuestEnumerator(QuestLibItem quest, float percentOfComplite, bool immediately = true)
    {
        // Polls every 0.25 s until Start has set _hourDuration and collected the decor.
        while (!_started)
        {
            yield return waitForSeconds025;
        }

        if (quest == null) yield break;

        // A house quest shows midnight.
        if (quest.IsHouse())
        {
            _timePassed = 0.0f;
            ProcessAfterUdpateTime();
            yield break;
        }

        if (immediately)
        {
            // Maps progress 0..1 onto 7:00..19:00. Example: _hourDuration 10 and percent 0.5 give
            // 70 + 60 = 130, which is hour 13.0.
            _timePassed = (7.0f * _hourDuration) + percentOfComplite * (12.0f * _hourDuration);
            ProcessAfterUdpateTime();
        }
        else
        {
            // Stored so OnDestroy can stop the animation.
            _updateTimePassedCoroutine = StartCoroutine(UpdateTimeEnumerator(percentOfComplite));
        }
    }

    IEnumerator UpdateTimeEnumerator(float percentOfComplite)
    {
        //Time from 7 a.m to 7 p.m 
        float needTime = (7.0f * _hourDuration) + percentOfComplite * (12.0f * _hourDuration);

        // Only moves forward: if _timePassed is already at or past the target, nothing changes.
        while (_timePassed < needTime)
        {
            yield return _waitForSeconds003;

            // Advances 0.05 per 0.03 s. Example: going from 0 to 130 takes 2600 steps, about 78 s
            // at minimum.
            _timePassed += 0.05f;

            if (_timePassed > needTime)
            {
                // Clamps so the last step lands exactly on the target and the loop ends.
                _timePassed = needTime;
            }


            // This loop does not recompute _currentTimeInHour; the 0.1 s
            // UpdateTimeValuesEnumerator chain does. Most visuals therefore trail _timePassed by
            // up to one tick, while ProcessWindows reads _timePassed directly.
            Process();
        }
    }

    /// <summary>
    /// Replaces the list with a fresh query so newly added children are included, appends the event
    /// lights to the new list, then redraws.
    /// </summary>
    void OnDecorBuy(int decorId)
    {
        _nightsDecor = _decorCollection.GetComponentsInChildren<NightDecorController>().ToList();

        TryToAddEventNightLights();
        Process();
    }

    /// <summary>
    /// Either registers the event night lights for day/night switching or hides them.
    /// </summary>
    void TryToAddEventNightLights()
    {
        if (SettingsLibrary.Instance.client.showNewYear)
        {
            _nightsDecor.AddRange(_eventNightLights);
        }
        else
        {
            foreach (NightDecorController nightsDecor in _eventNightLights)
            {
                nightsDecor.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each step reads only the shared time fields and writes to its own objects.
    /// </summary>
    void Process()
    {
        ProcessLight();
        ProcessGround();
        ProcessSun();
        ProcessSunWay();
        ProcessMoon();
        ProcessMoonWay();
        ProcessStars();
        ProcessWater();
        ProcessNightFlies();
        ProcessWindows();
        ProcessSunShafts();
        ProcessRainbow();
        ProcessNightDecor();

    }

    void ProcessLight()
    {
        // Night to Morning (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            // Example: hour 3 gives factor 0.5, halfway between the night and morning colors.
            _directionalLight.color = Color.Lerp(_nightLightColor, _morningLightColor, _currentTimeInHour / 6.0f);
        }

        // Morning to Day (6:00 AM to 12:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 12.0f)
        {
            _directionalLight.color = Color.Lerp(_morningLightColor, _dayLightColor, (_currentTimeInHour - 6.0f) / 6.0f);
        }

        // Day to Evening (12:00 PM to 6:00 PM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
        {
            // Example: hour 15 gives (15 - 12) / 6 = 0.5.
            _directionalLight.color = Color.Lerp(_dayLightColor, _eveningLightColor, (_currentTimeInHour - 12.0f) / 6.0f);
        }

        // Evening to Night (6:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _directionalLight.color = Color.Lerp(_eveningLightColor, _nightLightColor, (_currentTimeInHour - 18.0f) / 6.0f);
        }
    }

    void ProcessGround()
    {
        // Night to Morning (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            // Uses the same four segments as ProcessLight, written to the shared material.
            _ground.sharedMaterial.color = Color.Lerp(_nightGroundColor, _morningGroundColor, _currentTimeInHour / 6.0f);
        }

        // Morning to Day (6:00 AM to 12:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 12.0f)
        {
            _ground.sharedMaterial.color = Color.Lerp(_morningGroundColor, _dayGroundColor, (_currentTimeInHour - 6.0f) / 6.0f);
        }

        // Day to Evening (12:00 PM to 6:00 PM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
        {
            _ground.sharedMaterial.color = Color.Lerp(_dayGroundColor, _eveningGroundColor, (_currentTimeInHour - 12.0f) / 6.0f);
        }

        // Evening to Night (6:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _ground.sharedMaterial.color = Color.Lerp(_eveningGroundColor, _nightGroundColor, (_currentTimeInHour - 18.0f) / 6.0f);
        }
    }

    void ProcessSun()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            _sun.gameObject.SetActive(false);
        }

        // Sunrise (6:00 AM to 12:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 12.0f)
        {
            _sun.gameObject.SetActive(true);
            // Example: hour 9 gives factor 0.5, halfway from the sunrise point to the midday
            // point.
            _sun.transform.localPosition = Vector3.Lerp(_sunrise, _midday, (_currentTimeInHour - 6.0f) / 6.0f);
        }

        // Midday to Sunset (12:00 PM to 6:00 PM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
        {
            _sun.gameObject.SetActive(true);
            _sun.localPosition = Vector3.Lerp(_midday, _sunset, (_currentTimeInHour - 12.0f) / 6.0f);
        }

        // Night (6:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _sun.gameObject.SetActive(false);
        }
    }

    void ProcessSunWay()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            _sunWay.gameObject.SetActive(false);
        }

        // Sunrise (6:00 AM to 12:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 12.0f)
        {
            _sunWay.gameObject.SetActive(true);
            // The position is read back each time so only x is replaced.
            _sunWayPos = _sunWay.localPosition;
            _sunWayPos.x = Mathf.Lerp(_sunriseX, _middayX, (_currentTimeInHour - 6.0f) / 6.0f);
            _sunWay.localPosition = _sunWayPos;
        }

        // Midday to Sunset (12:00 PM to 6:00 PM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
        {
            _sunWay.gameObject.SetActive(true);
            _sunWayPos = _sunWay.localPosition;
            _sunWayPos.x = Mathf.Lerp(_middayX, _sunsetX, (_currentTimeInHour - 12.0f) / 6.0f);
            _sunWay.localPosition = _sunWayPos;
        }

        // Night (6:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _sunWay.gameObject.SetActive(false);
        }
    }

    void ProcessMoon()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            _moon.gameObject.SetActive(true);
            // Example: hour 3 places the moon halfway from midnight to moonset.
            _moon.localPosition = Vector3.Lerp(_midnight, _moonset, _currentTimeInHour / 6.0f);
        }

        // Morning (6:00 AM to 06:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
        {
            _moon.gameObject.SetActive(false);
        }

        // Night (06:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _moon.gameObject.SetActive(true);
            // Example: hour 21 places the moon halfway from moonrise to midnight.
            _moon.localPosition = Vector3.Lerp(_moonrise, _midnight, (_currentTimeInHour - 18.0f) / 6.0f);
        }
    }

    void ProcessMoonWay()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            _moonWay.gameObject.SetActive(true);
            _moonWayPos = _moonWay.localPosition;
            // Mirrors ProcessMoon's segments, driving only the x coordinate.
            _moonWayPos.x = Mathf.Lerp(_midnightX, _moonsetX, _currentTimeInHour / 6.0f);
            _moonWay.localPosition = _moonWayPos;
        }

        // Morning (6:00 AM to 06:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
        {
            _moonWay.gameObject.SetActive(false);
        }

        // Night (06:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _moonWay.gameObject.SetActive(true);
            _moonWayPos = _moonWay.localPosition;
            _moonWayPos.x = Mathf.Lerp(_moonriseX, _midnightX, (_currentTimeInHour - 18.0f) / 6.0f);
            _moonWay.localPosition = _moonWayPos;
        }
    }

    void ProcessStars()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            int count = _starsColorComponent.Length;
            _starsGO.SetActive(true);

            // Before 4:00 the color components animate the stars. At exactly 4.0 neither branch
            // runs and the stars keep their state.
            if (_currentTimeInHour < 4.0f)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!_starsColorComponent[i].enabled)
                    {
                        _starsColorComponent[i].enabled = true;
                    }
                }
            }
            else if (_currentTimeInHour > 4.0f)
            {
                for (int i = 0; i < count; i++)
                {
                    // The first call after 4:00 still finds the component on. It switches the
                    // component off and captures the star's color and alpha as the fade start;
                    // later calls skip this because the component stays off.
                    if (_starsColorComponent[i].enabled)
                    {
                        _starsColorComponent[i].enabled = false;
                        _starsTempColor = _stars[i].color;
                        _starsAlpha = _starsTempColor.a;
                    }

                    // Fades over two hours, 4:00 to 6:00. Example: a captured alpha of 0.8 at hour
                    // 5 gives 0.4.
                    _starsTempColor.a = Mathf.Lerp(_starsAlpha, 0.0f, (_currentTimeInHour - 4.0f) / 2.0f);
                    _stars[i].color = _starsTempColor;
                }
            }
        }

        // Morning (6:00 AM to 06:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
        {
            // Stars are hidden for the whole day span.
            _starsGO.SetActive(false);
        }
        // Night (06:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            int count = _starsColorComponent.Length;
            _starsGO.SetActive(true);

            if (_currentTimeInHour < 20.0f)
            {
                for (int i = 0; i < count; i++)
                {
                    if (_starsColorComponent[i].enabled)
                    {
                        _starsColorComponent[i].enabled = false;
                        // Evening fade-in captures RGB only; the target alpha is the component's
                        // from alpha.
                        _starsTempColor = _stars[i].color;
                    }

                    // Example: a from alpha of 1 at 19:00 gives 0.5.
                    _starsTempColor.a = Mathf.Lerp(0.0f, _starsColorComponent[i].from.a, (_currentTimeInHour - 18.0f) / 2.0f);
                    _stars[i].color = _starsTempColor;
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    // From 20:00 on, the components animate the stars again.
                    if (!_starsColorComponent[i].enabled)
                    {
                        _starsColorComponent[i].enabled = true;
                    }
                }
            }
        }
    }

    void ProcessWater()
    {
        // Night to Day (0:00 AM to 12:00 PM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 12.0f)
        {
            // Example: hour 6 gives 0.5, halfway from the night color to the day color.
            _water.sharedMaterial.color = Color.Lerp(_nightWaterColor, _dayWaterColor, _currentTimeInHour / 12.0f);

            // Assigning through the MainModule copy still writes to the particle system, because
            // the module refers back to it.
            ParticleSystem.MainModule main = _waterfall.main;
            main.startColor = Color.Lerp(_nightWaterfallColor, _dayWaterfallColor, _currentTimeInHour / 12.0f);
        }

        // Day to Night (12:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 24.0f)
        {
            _water.sharedMaterial.color = Color.Lerp(_dayWaterColor, _nightWaterColor, (_currentTimeInHour - 12.0f) / 12.0f);

            ParticleSystem.MainModule main = _waterfall.main;
            main.startColor = Color.Lerp(_dayWaterfallColor, _nightWaterfallColor, (_currentTimeInHour - 12.0f) / 12.0f);
        }
    }

    void ProcessNightFlies()
    {
        // Night (0:00 AM to 06:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            // The alpha of _nightFlies1 acts as the state. The early return skips reassigning when
            // the flies are already shown.
            _nightFliesTempColor = _nightFlies1.main.startColor.color;

            if (_nightFliesTempColor.a > 0.5f)
            {
                return;
            }

            // Only the alpha changes; the RGB read from _nightFlies1 is kept for all three
            // systems.
            _nightFliesTempColor.a = 1.0f;

            ParticleSystem.MainModule main = _nightFlies1.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies2.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies3.main;
            main.startColor = _nightFliesTempColor;
        }
        // Day (6:00 AM to 6:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
        {
            _nightFliesTempColor = _nightFlies1.main.startColor.color;

            // Already hidden, so nothing needs to be reassigned.
            if (_nightFliesTempColor.a < 0.5f)
            {
                return;
            }

            _nightFliesTempColor.a = 0.0f;

            ParticleSystem.MainModule main = _nightFlies1.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies2.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies3.main;
            main.startColor = _nightFliesTempColor;
        }
        // Night (06:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _nightFliesTempColor = _nightFlies1.main.startColor.color;

            if (_nightFliesTempColor.a > 0.5f)
            {
                return;
            }

            _nightFliesTempColor.a = 1.0f;

            ParticleSystem.MainModule main = _nightFlies1.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies2.main;
            main.startColor = _nightFliesTempColor;

            main = _nightFlies3.main;
            main.startColor = _nightFliesTempColor;
        }
    }

    void ProcessWindows()
    {
        // Night (0:00 AM to 6:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
        {
            // At night the window lights are fully opaque and the window uses its night color.
            _windowTempColor = _windowLight1.color;
            _windowTempColor.a = 1.0f;
            _windowLight1.color = _windowTempColor;
            _windowLight2.color = _windowTempColor;

            _window.color = _windowNightColor;
        }
        // Day (6:00 AM to 6:00 PM)
        else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
        {
            // The factor is raw _timePassed units since 6:00, clamped to 0..1 by Lerp, so the
            // change completes within one unit. Example: _hourDuration 10 and _timePassed 60.5
            // give 0.5; from 61 on, the full day color applies.
            _window.color = Color.Lerp(_windowNightColor, _windowDayColor, _timePassed - 6.0f * _hourDuration);

            _windowTempColor = _windowLight1.color;
            _windowTempColor.a = Mathf.Lerp(1.0f, 0.0f, _timePassed - 6.0f * _hourDuration);
            _windowLight1.color = _windowTempColor;
            _windowLight2.color = _windowTempColor;
        }
        // Night (06:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            // Same clamped factor, counted from 18:00.
            _window.color = Color.Lerp(_windowDayColor, _windowNightColor, _timePassed - 18.0f * _hourDuration);

            _windowTempColor = _windowLight1.color;
            _windowTempColor.a = Mathf.Lerp(0.0f, 1.0f, _timePassed - 18.0f * _hourDuration);
            _windowLight1.color = _windowTempColor;
            _windowLight2.color = _windowTempColor;
        }
    }

    void ProcessRoad()
    {
        if (_road == null)
        {
            // Looks up the road under a fixed child path of the decor collection.
            Transform kindergartenDecor18 = _decorCollection.transform.Find("decor_18").Find("decor");
            if (kindergartenDecor18 != null)
            {
                // Takes the first MeshRenderer in that subtree as the road.
                _road = kindergartenDecor18.GetComponentInChildren<MeshRenderer>();
            }
        }

        if (_road != null)
        {
            // Night (0:00 AM to 06:00 AM)
            if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
            {
                // Same four segments and shared-material write as the ground.
                _road.sharedMaterial.color = Color.Lerp(_nightRoadColor, _morningRoadColor, _currentTimeInHour / 6.0f);
            }
            // Morning (6:00 AM to 12:00 PM)
            else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 12.0f)
            {
                _road.sharedMaterial.color = Color.Lerp(_morningRoadColor, _dayRoadColor, (_currentTimeInHour - 6.0f) / 6.0f);
            }
            // Day (12:00 PM to 06:00 PM)
            else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
            {
                _road.sharedMaterial.color = Color.Lerp(_dayRoadColor, _eveningRoadColor, (_currentTimeInHour - 12.0f) / 6.0f);
            }
            // Evening (06:00 PM to 0:00 AM)
            else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
            {
                _road.sharedMaterial.color = Color.Lerp(_eveningRoadColor, _nightRoadColor, (_currentTimeInHour - 18.0f) / 6.0f);
            }
        }
    }

    void ProcessSunShafts()
    {
        // Night (0:00 AM to 8:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 8.0f)
        {
            _sunShaftsGO.SetActive(false);
        }

        // 8:00 AM
        else if (_currentTimeInHour >= 8.0f && _currentTimeInHour < 12.0f)
        {
            _sunShaftsGO.SetActive(true);

            // From 8:00 to 9:00 the shafts fade in under script control.
            if (_currentTimeInHour < 9.00f)
            {
                if (_sunShaftsColorComponent.enabled)
                {
                    _sunShaftsColorComponent.enabled = false;
                    _sunShaftsTempColor = _sunShafts.color;
                }

                // The factor hour minus 8 spans exactly one hour. Example: 8.5 gives half of the
                // component's from alpha.
                _sunShaftsTempColor.a = Mathf.Lerp(0.0f, _sunShaftsColorComponent.from.a, _currentTimeInHour - 8.0f);
                _sunShafts.color = _sunShaftsTempColor;
            }
            else if (_currentTimeInHour > 9.00f)
            {
                // After 9:00 the component animates the shafts; at exactly 9.0 neither branch
                // runs.
                _sunShaftsColorComponent.enabled = true;
            }
        }

        // Day to Evening (12:00 PM to 6:00 PM)
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 18.0f)
        {
            _sunShaftsGO.SetActive(true);

            if (_currentTimeInHour < 16.00f)
            {
                // Between 12:00 and 16:00 the animation component stays on.
                _sunShaftsColorComponent.enabled = true;
            }
            else if (_currentTimeInHour > 16.00f)
            {
                if (_sunShaftsColorComponent.enabled)
                {
                    // Entering the fade-out: capture the current color and alpha once, while the
                    // component is still on.
                    _sunShaftsColorComponent.enabled = false;
                    _sunShaftsTempColor = _sunShafts.color;
                    _sunShaftsAlpha = _sunShaftsTempColor.a;
                }

                // Example: a captured alpha of 0.6 at hour 16.25 gives 0.45. From 17:00 the alpha
                // stays 0 until the shafts are hidden at 18:00.
                _sunShaftsTempColor.a = Mathf.Lerp(_sunShaftsAlpha, 0.0f, _currentTimeInHour - 16.0f);
                _sunShafts.color = _sunShaftsTempColor;
            }
        }

        // Night (6:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
        {
            _sunShaftsGO.SetActive(false);
        }
    }

    void ProcessRainbow()
    {
        // Night (0:00 AM to 11:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 11.0f)
        {
            _rainbowGO.SetActive(false);
        }

        // 11:00 AM
        else if (_currentTimeInHour >= 11.0f && _currentTimeInHour < 12.0f)
        {
            _rainbowGO.SetActive(true);

            // Entering the fade-in: both components stop so the script controls the alpha, and the
            // color is captured once.
            if (_rainbowColorComponent.enabled)
            {
                _rainbowColorComponent.enabled = false;
                _rainbowReflectionColorComponent.enabled = false;
                _rainbowTempColor = _rainbow.color;
            }

            // The factor spans 11:00 to 12:00. Example: 11.5 gives half of the component's from
            // alpha.
            _rainbowTempColor.a = Mathf.Lerp(0.0f, _rainbowColorComponent.from.a, _currentTimeInHour - 11.0f);
            _rainbow.color = _rainbowTempColor;
            _rainbowReflection.color = _rainbowTempColor;
        }

        // 12:00 PM to 03:00 PM
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 15.0f)
        {
            _rainbowGO.SetActive(true);

            // Both comparisons are strict, so at exactly 12.0 or 14.0 neither inner branch runs.
            if (_currentTimeInHour > 12.0f && _currentTimeInHour < 14.0f)
            {
                _rainbowColorComponent.enabled = true;
                _rainbowReflectionColorComponent.enabled = true;
            }
            else if (_currentTimeInHour > 14.0f && _currentTimeInHour < 15.0f)
            {
                if (_rainbowColorComponent.enabled)
                {
                    _rainbowColorComponent.enabled = false;
                    _rainbowReflectionColorComponent.enabled = false;
                    _rainbowTempColor = _rainbow.color;
                    // The alpha at the moment the fade-out starts becomes its start value.
                    _rainbowAlpha = _rainbowTempColor.a;
                }

                // Example: a captured alpha of 0.8 at hour 14.5 gives 0.4; the reflection gets the
                // same color.
                _rainbowTempColor.a = Mathf.Lerp(_rainbowAlpha, 0.0f, _currentTimeInHour - 14.0f);
                _rainbow.color = _rainbowTempColor;
                _rainbowReflection.color = _rainbowTempColor;
            }
        }
        // Night (3:00 PM to 0:00 AM)
        else if (_currentTimeInHour >= 15.0f && _currentTimeInHour < 24.0f)
        {
            _rainbowGO.SetActive(false);
        }
    }

    void ProcessRain()
    {
        // Night (0:00 AM to 10:00 AM)
        if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 10.0f)
        {
            _rain.gameObject.SetActive(false);
        }

        // 10:00 AM to 12:00 PM
        else if (_currentTimeInHour >= 10.0f && _currentTimeInHour < 12.0f)
        {
            _rain.gameObject.SetActive(true);

            if (_currentTimeInHour < 11.0f)
            {
                // Intensity changes by a fixed step per call, not per hour. Example: 100 calls
                // from 10:00 to 11:00 raise it by 0.15, and 100 calls from 11:00 to 12:00 lower it
                // by 0.15.
                _rain.RainIntensity += 0.0015f;
            }
            else if (_currentTimeInHour < 12.0f)
            {
                _rain.RainIntensity -= 0.0015f;
            }
        }

        // 12:00 PM to 0:00 AM
        else if (_currentTimeInHour >= 12.0f && _currentTimeInHour < 24.0f)
        {
            _rain.gameObject.SetActive(false);
        }
    }

    void ProcessNightDecor()
    {
        foreach (NightDecorController nightsDecor in _nightsDecor)
        {
            // Decor that is mid-animation is left alone and picked up on a later Process call.
            if (nightsDecor.IsInAnimationState) continue;

            // Night (0:00 AM to 6:00 AM)
            if (_currentTimeInHour >= 0.0f && _currentTimeInHour < 6.0f)
            {
                // Both night spans pass true and the day span passes false.
                nightsDecor.SetDayNight(true);
            }

            // Day (6:00 AM to 6:00 PM)
            else if (_currentTimeInHour >= 6.0f && _currentTimeInHour < 18.0f)
            {
                nightsDecor.SetDayNight(false);
            }

            // Night (6:00 PM to 0:00 AM)
            else if (_currentTimeInHour >= 18.0f && _currentTimeInHour < 24.0f)
            {
                nightsDecor.SetDayNight(true);
            }
        }
    }

    void ProcessGarlands()
    {
    }

    void OnDestroy()
    {
        // Stops the gradual quest catch-up if it is still running and clears its handle.
        if (_updateTimePassedCoroutine != null)
        {
            StopCoroutine(_updateTimePassedCoroutine);
            _updateTimePassedCoroutine = null;
        }
    }
}
