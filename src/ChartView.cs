/*
 * Builds a chart at runtime inside _chartArea from parallel lists of inputs and outputs. Each
 * piece is a UILineRenderer in relative 0..1 coordinates. Load works out the vertical value range,
 * and Draw renders bars or a polyline, with unknown types falling back to bars. Draw then adds an
 * L-shaped axis from 0.1 to 0.9 across and 0.2 to 0.9 up. Text labels map relative coordinates to
 * local pixels as x*800-400 and y*500-250. The close button destroys the whole view.
 */
using System.Collections.Generic;
using ZalmeNex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ChartView : MonoBehaviour
{
    public const string TYPE_BAR = "TYPE_BAR";
    public const string TYPE_LINE = "TYPE_LINE";
    
    [SerializeField] private Button _closeButton = null;
    [SerializeField] private Text _descriptionText = null;
    [SerializeField] private Transform _chartArea = null;
    
    private List<float> _inputs = null;
    private List<float> _outputs = null;
    private string _type;
    private float _minValue;
    private float _maxValue;

    public void Load(List<float> inputs, List<float> outputs, bool startFromZero, float defaultMaxValue, string description, string type)
    {
        _inputs = inputs;
        _outputs = outputs;
        _type = type;
        _descriptionText.text = description;

        // Starts from opposite extremes so the loop narrows them down. With no outputs they stay
        // at those extremes unless they are overridden below.
        _maxValue = int.MinValue;
        _minValue = int.MaxValue;

        for (int i = 0; i < outputs.Count; i++)
        {
            _maxValue = System.Math.Max(_maxValue, outputs[i]);
            _minValue = System.Math.Min(_minValue, outputs[i]);
        }

        // startFromZero pins the floor at 0, and a defaultMaxValue of 0 means the data maximum is
        // used. For outputs [3, 7] with startFromZero, the range is 0 to 7.
        _minValue = startFromZero ? 0 : _minValue;
        _maxValue = defaultMaxValue == 0 ? _maxValue : defaultMaxValue;
        
        Draw();
    }

    private void Draw()
    {
        switch (_type)
        {
            case TYPE_BAR:
                DrawBarChart();
                break;
            case TYPE_LINE:
                DrawLineChart();
                break;
            default:
                DrawBarChart();
                break;
        }
        
        CreateLine(new []
        {
            new Vector2(0.1f, 0.9f),
            new Vector2(0.1f, 0.2f),
            new Vector2(0.9f, 0.2f),
        });
    }

    private void DrawBarChart()
    {
        for (int i = 0; i < _inputs.Count; i++)
        {
            // The value is mapped from the min..max range onto heights between the 0.2 baseline
            // and 0.9.
            float outputPos = PFExtension.LinearInterp(_minValue, 0.2f, _maxValue, 0.9f, _outputs[i]);
            // Bars spread by index against Count, whereas the line chart uses Count - 1.
            float inpit = PFExtension.LinearInterp(0, 0.11f, _inputs.Count, 0.9f, i);
            
            CreateLine(new []
            {
                new Vector2(inpit, 0.2f),
                new Vector2(inpit, outputPos),
            }, _outputs[i].ToString(), 10, Color.blue);

            // Only every second input gets an axis label. The labels are staggered by i % 4 so
            // neighbours don't overlap: i = 0 sits at 500*0.18-250 = -160, and i = 2 at -170.
            if (i % 2 == 0)
            {
                var go = new GameObject();
                go.transform.SetParent(_chartArea);
                var txt = go.AddComponent<Text>();
                txt.raycastTarget = false;
                txt.font = Font.CreateDynamicFontFromOSFont("Arial", 14);
                
                txt.alignment = TextAnchor.MiddleCenter;
                txt.text = ((int)_inputs[i]).ToString();
                
                // A relative x of 0.5 lands at local x = 0, the centre.
                float posInputX = 800f * inpit - 400f;
                float posInputY = 500 * (0.18f - 0.01f * (i % 4)) - 250f;
                
                txt.transform.localPosition = new Vector3(posInputX, posInputY);
            }
        }
    }
    
    private void DrawLineChart()
    {
        for (int i = 0; i < _inputs.Count; i++)
        {
            float outputPos = PFExtension.LinearInterp(_minValue, 0.2f, _maxValue, 0.9f, _outputs[i]);
            float inpit = PFExtension.LinearInterp(0, 0.11f, _inputs.Count - 1, 0.9f, i);

            // Each point after the first is joined to the previous one, so n points give n-1
            // segments.
            if (i != 0)
            {
                float prevInput = PFExtension.LinearInterp(0, 0.11f, _inputs.Count - 1, 0.9f, i - 1);
                float prevOutputPos = PFExtension.LinearInterp(_minValue, 0.2f, _maxValue, 0.9f, _outputs[i - 1]);
                    
                CreateLine(new []
                {
                    new Vector2(prevInput, prevOutputPos),
                    new Vector2(inpit, outputPos),
                }, null, 2, Color.blue);
            }

            // Each point also gets a thin drop line to the baseline, labelled with its value, in
            // the default green.
            CreateLine(new []
            {
                new Vector2(inpit, 0.2f),
                new Vector2(inpit, outputPos),
            },_outputs[i].ToString(), 0.5f);

            if (i % 2 == 0)
            {
                var go = new GameObject();
                go.transform.SetParent(_chartArea);
                var txt = go.AddComponent<Text>();
                txt.raycastTarget = false;
                txt.font = Font.CreateDynamicFontFromOSFont("Arial", 14);
                
                txt.alignment = TextAnchor.MiddleCenter;
                txt.text = ((int)_inputs[i]).ToString();
                
                float posInputX = 800f * inpit - 400f;
                float posInputY = 500 * (0.18f - 0.01f * (i % 4)) - 250f;
                
                txt.transform.localPosition = new Vector3(posInputX, posInputY);
            }
        }
    }

    private void Start()
    {
        _closeButton.onClick.AddListener(() =>
        {
            Close();
        });
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }

    private void CreateLine(Vector2[] points, string label = null, float lineThickness = 2, Color color = default)
    {
        Vector2[] val = points;
        GameObject gameObject = new GameObject();
        gameObject.transform.SetParent(_chartArea);
        gameObject.transform.localScale = Vector3.one;
        RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        UILineRenderer uiLineRenderer = gameObject.AddComponent<UILineRenderer>();
        uiLineRenderer.raycastTarget = false;
        uiLineRenderer.relativeSize = true;
        // A default (all-zero) colour argument means green.
        uiLineRenderer.color = (color == default ? Color.green : color);
        uiLineRenderer.LineThickness = lineThickness;
        uiLineRenderer.Points = val;

        if (!string.IsNullOrEmpty(label))
        {
            var go = new GameObject();
            go.transform.SetParent(gameObject.transform);
            var txt = go.AddComponent<Text>();
            txt.raycastTarget = false;
            txt.font = Font.CreateDynamicFontFromOSFont("Arial", 14);
                    
            txt.alignment = TextAnchor.MiddleCenter;
                    
            float posX = 800f * val[0].x - 400f;
            // The label sits just above the line's second point: a top at 0.9 gives 500*0.92-250 =
            // 210.
            float posY = 500 * (val[1].y + 0.02f) - 250f;
                    
            txt.transform.localPosition = new Vector3(posX, posY);
            txt.text = label;
        }
    }
}
