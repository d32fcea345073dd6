/*
 * Shows the turns or seconds left as a number and as water in a flask, filled to the share left of
 * the starting value. Load sizes the backgrounds for the number of conditions, records the
 * starting value and subscribes to restriction count changes; Clear undoes the subscription. Two
 * coroutines started in Start run for the object's whole life. One tilts the water with the device
 * accelerometer; the other reshapes the water surface while the fill tween is moving.
 */
using System.Collections;
using System.Collections.Generic;
using QuickPool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TurnsPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _text;

    [SerializeField]
    private RectTransform _background;

    [SerializeField]    
    private RectTransform _conditionBackground;

    [SerializeField]
    private Transform _waterTr;

    [SerializeField]
    private RectTransform _waterTop;

    [SerializeField]
    private Image _waterBack;

    [SerializeField] 
    private Image waterEffectBack;

    private LevelData _level;
    /// <summary>
    /// Restriction value at Load time; later counts are divided by it, so the flask starts full.
    /// </summary>
    private int _standartValue;
    /// <summary>
    /// Fill target for the tweens; ScaleTopOfWater compares the current fill against it.
    /// </summary>
    private float _newFillAmountValue;
    private RectTransform _rectTransform;

    public RectTransform RectTransform { get { return _rectTransform; } }

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Init()
    {

        _text.text = string.Empty;
    }

    private void Start()
    {
        StartCoroutine(RotateWater());
        StartCoroutine(ScaleTopOfWater());
    }

    IEnumerator RotateWater()
    {
        if (_waterTr == null)
            yield break;

        while (true)
        {
            yield return new WaitForSeconds(0.025f);
            // Every 0.025 s, eases the rotation toward the sideways tilt times 90 degrees; for
            // example, x = 0.5 targets 45 degrees.
            _waterTr.rotation = Quaternion.Slerp(_waterTr.rotation, Quaternion.Euler(0, 0, Input.acceleration.x * 90), 5*Time.deltaTime);
        }
    }

    public void Load(LevelData levelData)
    {
        _level = levelData;

        // Heights are reset to their base values before rows are added, so repeated Load calls
        // don't accumulate.
        if (_background != null)
            _background.sizeDelta = new Vector2(_background.sizeDelta.x, 463f);
            
        if (_conditionBackground != null)
            _conditionBackground.sizeDelta = new Vector2(_conditionBackground.sizeDelta.x, 148f);        

        // The background grows 61 units per condition after the first, capped at three extra rows.
        // For example, six conditions give 463 + 3 * 61 = 646, while the uncapped condition
        // background becomes 148 + 5 * 61 = 453.
        int rowOffset = levelData.ConditionList.Count <= 4 ? levelData.ConditionList.Count - 1 : 3;

        if (_background != null)
            _background.sizeDelta = new Vector2(_background.sizeDelta.x, _background.sizeDelta.y + (rowOffset * 61f));

        if (_conditionBackground != null)
            _conditionBackground.sizeDelta = new Vector2(_conditionBackground.sizeDelta.x, _conditionBackground.sizeDelta.y + (levelData.ConditionList.Count - 1) * 61f);

        _standartValue = _level.isTimeRestricted ? _level.LeftTime : _level.LeftTurnCount;
        _level.restrictionCountChangeHandler += UpdateTF;
        UpdateTF();
    }

    private void UpdateTF()
    {
        if (_level == null)
            return;

        int turnsLeft = _level.isTimeRestricted ? _level.LeftTime : _level.LeftTurnCount;
        _newFillAmountValue = (float)turnsLeft / (float)_standartValue;
        SetWaterFillAmount();
        _text.text = turnsLeft.ToString();
    }

    void SetWaterFillAmount()
    {        
        if (_waterBack != null)
            _waterBack.GetComponent<Image>().DOFillAmount(_newFillAmountValue, 2f);
        if (waterEffectBack != null)
            waterEffectBack.GetComponent<Image>().DOFillAmount(_newFillAmountValue, 2f);   
    }

    IEnumerator ScaleTopOfWater()
    {
        if (_waterBack == null)
            yield break;

        while (true)
        {
            yield return new WaitForSeconds(0.03f);

            // The surface is recomputed only while the fill tween is still under way.
            if (_waterBack.fillAmount != _newFillAmountValue)
            {                
                // Maps fill to an angle, nudged 0.06 toward the middle: fill 0.25 gives 270 - 180
                // * 0.31 = 214.2 degrees, whose absolute cosine of about 0.83 becomes the surface
                // width, which is widest near half fill.
                float alpha = 180f - (180f * (_waterBack.fillAmount + (_waterBack.fillAmount>0.5f?-0.06f:0.06f))) + 90f;
                float beta = Mathf.Deg2Rad * alpha;
                var modCos = Mathf.Abs(Mathf.Cos(beta));                
                // The surface sits at 100 units per full flask minus 4; assigning a Vector3 to
                // anchoredPosition drops its z.
                _waterTop.anchoredPosition = new Vector3(_waterTop.anchoredPosition.x, _waterBack.fillAmount * 100 - 4f, _waterTop.anchoredPosition.y); 
                _waterTop.localScale = new Vector3(modCos, CalculateTopHeightOfWater(_waterBack.fillAmount, _waterTop.anchoredPosition), _waterTop.localScale.z);
            }
        }
    }

    /// <summary>
    /// Surface thickness is 0.005 per unit of distance from the nearer flask end (0 at the bottom,
    /// 96 at the top), with 0.005 as the minimum; fill 0.5 puts y at 46 and gives 0.23.
    /// </summary>
    private float CalculateTopHeightOfWater(float fillAmount, Vector3 newAnchoredPos)
    {
        var k = fillAmount <= 0.5f ? newAnchoredPos.y * 0.005f : (96f - newAnchoredPos.y) * 0.005f;

        if (k < 0.005f)
            k = 0.005f;

        return k;
    }


    public void StartFlaskEffect(float delay)
    {
        StartCoroutine(FlaskEffect(delay));
    }

    /// <summary>
    /// After the delay, spawns a pooled flask effect under the turns panel, offset from the water
    /// image, and returns it to the pool 0.25 s later.
    /// </summary>
    IEnumerator FlaskEffect(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 vect = _waterBack.transform.position;                
        var boom = PFPoolManager.Instance.Spawn("flask_work", false);
        boom.transform.SetParent(LevelScreen.turnsPanel.transform);
        boom.transform.position = new Vector3(vect.x + 1.5f, vect.y - 5f, vect.z);
        boom.transform.localScale = new Vector3(90f, 90f, 90f);
        yield return new WaitForSeconds(0.25f);
        boom.Despawn();
    }

    public Vector3 GetPosOfFlask()
    {
        return _waterBack.transform.position;
    }

    public void Clear()
    {
        if(_level!=null) _level.restrictionCountChangeHandler -= UpdateTF;
        _level = null;
        _text.text = string.Empty;
    }
}
