// Stand-in for Unity UI (UnityEngine.UI): graphics, selectables, scroll, layout and canvas helpers (package not shipped).
// Headless: nothing is drawn or laid out; values are kept, events invoke their listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material defaultMaterial
        {
            get { return s_defaultMaterial ?? (s_defaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        /// <summary>The material set on the graphic, or the default UI material.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? GetComponent<RectTransform>(); }
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Shown instead of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set { m_OverrideSprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>Kept within 0..1, as in Unity.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            RectTransform rt = rectTransform;
            if (s == null || rt == null)
            {
                return;
            }
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Font m_Font;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Animator animator
        {
            get { return GetComponent<Animator>(); }
        }

        /// <summary>Interactable and active, as Unity tests before it reacts.</summary>
        public virtual bool IsInteractable()
        {
            // Unity's IsInteractable also returns false when a parent CanvasGroup has interactable
            // off. CanvasGroups are not consulted here; the component's active state is tested
            // instead.
            return m_Interactable && isActiveAndEnabled;
        }

        /// <summary>
        /// Empty here; in Unity, selecting and deselecting move a Selectable into and out of its
        /// selected visual state.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
            set { m_OnClick = value; }
        }

        /// <summary>A click reaches the listeners only while the button is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                m_Group = newGroup;
            }
            if (newGroup != null)
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        /// <summary>The group list is not serialized: a toggle joins its group when enabled (also in a clone).</summary>
        protected virtual void OnEnable()
        {
            SetToggleGroup(m_Group, false);
        }

        protected virtual void OnDisable()
        {
            SetToggleGroup(null, false);
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.IsOnlyOn(this))
            {
                return;
            }
            m_IsOn = value;
            if (m_IsOn && m_Group != null)
            {
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button toggles here; Unity's Toggle, like Button above, reacts to the
            // left button only.
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        /// <summary>Turns the other toggles of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // There is no check that toggle belongs to this group; Unity throws an
            // ArgumentException for a toggle that is not registered in it.
            foreach (Toggle t in _toggles.ToArray())
            {
                if (t != toggle && t.isOn)
                {
                    if (sendCallback)
                    {
                        t.isOn = false;
                    }
                    else
                    {
                        t.SetIsOnWithoutNotify(false);
                    }
                }
            }
        }

        internal bool IsOnlyOn(Toggle toggle)
        {
            foreach (Toggle t in _toggles)
            {
                if (t != toggle && t.isOn)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue (rounded with wholeNumbers); a change invokes onValueChanged.</summary>
        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); }
            set { m_OnValueChanged = value; }
        }

        private void Set(float input, bool sendCallback)
        {
            // handleRect is never positioned here; Unity moves the handle and fill rects to match
            // the new value.
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Cut to characterLimit; a change invokes onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set { Set(value, true); }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); }
            set { m_OnValueChanged = value; }
        }

        private void Set(string input, bool sendCallback)
        {
            // Only null and characterLimit are handled; Unity's InputField also passes each
            // character through its character validation.
            input = input ?? string.Empty;
            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit)
            {
                input = input.Substring(0, m_CharacterLimit);
            }
            if (m_Text == input)
            {
                return;
            }
            m_Text = input;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = input;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(input);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 _normalizedPosition;

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new ScrollRectEvent()); }
            set { m_OnValueChanged = value; }
        }

        /// <summary>Kept as set (no layout headless); a change invokes onValueChanged.</summary>
        public Vector2 normalizedPosition
        {
            get { return _normalizedPosition; }
            set
            {
                // The event fires straight from the setter with the value as given. Unity's
                // ScrollRect moves the content and invokes onValueChanged from LateUpdate when the
                // view has changed.
                if (_normalizedPosition == value)
                {
                    return;
                }
                _normalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return _normalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, _normalizedPosition.y); }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {

        public virtual void SetLayoutHorizontal()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;

        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
    }

    /// <summary>Layout is not computed headless; the calls are accepted.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        /// <summary>
        /// The values are only stored; Unity's fitter resizes the RectTransform from them.
        /// </summary>
        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
    }

    public class Outline : Shadow
    {
    }
}
