// Stand-in for UnityEngine.UI: the components hold their state (sprites, texts, colours, toggles,
// sliders, input text, scroll positions, layout sizes) and raise their events as Unity's do; nothing
// is drawn. Click() and Type() do what a user's tap and typing would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[SerializeField] Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = m_Color; c.a = alpha; m_Color = c; }
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { m_Color = targetColor; }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Sprite m_OverrideSprite;
		[SerializeField] Type m_Type;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] FillMethod m_FillMethod;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
		public Texture mainTexture { get { return m_Sprite == null ? null : m_Sprite.texture; } }

		public override void SetNativeSize()
		{
			if (m_Sprite != null) rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0, 0, 1, 1);
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}

	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] Font m_Font;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public float lineSpacing { get; set; } = 1f;

		/// <summary>An estimate: half the font size a character on one line, a font size a line.</summary>
		public float preferredWidth { get { return m_Text.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f; } }
		public float preferredHeight { get { return m_Text.Split('\n').Length * m_FontSize * lineSpacing; } }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
					selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;

		/// <summary>False when this or a parent CanvasGroup is not interactable.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && !g.interactable) return false;
				if (g != null && g.ignoreParentGroups) break;
			}
			return true;
		}

		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData) { Click(); }

		/// <summary>A user's tap: raises onClick when the button is active and interactable.</summary>
		public void Click()
		{
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public Graphic graphic;
		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
				if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
			}
		}

		/// <summary>Setting it raises onValueChanged when it changes; in a group, turning one on turns the others off.</summary>
		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (graphic != null) graphic.enabled = m_IsOn;
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
		void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

		public virtual void OnPointerClick(PointerEventData eventData) { Click(); }

		/// <summary>A user's tap: flips isOn when the toggle is active and interactable.</summary>
		public void Click()
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle t in toggles.ToList())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}

		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn).ToList(); }

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle t in toggles.ToList()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
			m_AllowSwitchOff = old;
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
		public RectTransform fillRect;
		public RectTransform handleRect;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }
		public float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		public float normalizedValue { get { return m_MaxValue == m_MinValue ? 0f : (value - m_MinValue) / (m_MaxValue - m_MinValue); } set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * value; } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		public Text textComponent;
		public Graphic placeholder;

		public ContentType contentType { get; set; }
		public LineType lineType { get; set; }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public bool isFocused { get; private set; }
		public bool readOnly { get; set; }

		/// <summary>Setting it keeps the character limit and raises onValueChanged when it changes.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}

		public void SetTextWithoutNotify(string input) { m_Text = input ?? string.Empty; }

		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }

		/// <summary>A user typing into the field and leaving it: the text changes, then onEndEdit.</summary>
		public void Type(string input)
		{
			if (!IsActive() || !IsInteractable() || readOnly) return;
			isFocused = true;
			text = input;
			isFocused = false;
			m_OnEndEdit.Invoke(m_Text);
		}
	}

	public class Scrollbar : Selectable
	{
		public float value { get; set; }
		public float size { get; set; }
	}

	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[SerializeField] Vector2 m_Normalized = new Vector2(0f, 1f);

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public Vector2 velocity { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public Scrollbar horizontalScrollbar { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>0 to 1 on each axis (1 vertical is the top); setting it raises onValueChanged.</summary>
		public Vector2 normalizedPosition
		{
			get { return m_Normalized; }
			set
			{
				if (m_Normalized == value) return;
				m_Normalized = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		public float horizontalNormalizedPosition { get { return m_Normalized.x; } set { normalizedPosition = new Vector2(value, m_Normalized.y); } }
		public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }

		public void StopMovement() { velocity = Vector2.zero; }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
		public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow { }

	public interface ILayoutElement
	{
		float preferredWidth { get; }
		float preferredHeight { get; }
	}

	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;

		public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
	}

	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment;
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

		protected List<RectTransform> LaidOut()
		{
			return transform.Children().Where(c => c.gameObject.activeSelf)
				.Where(c => { LayoutElement e = c.GetComponent<LayoutElement>(); return e == null || !e.ignoreLayout; })
				.Cast<RectTransform>().ToList();
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; }
		public bool childControlHeight { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
		public enum Axis { Horizontal, Vertical }
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] Constraint m_Constraint;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }
		public Corner startCorner { get; set; }
		public Axis startAxis { get; set; }
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
	public class RectMask2D : UIBehaviour { }

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get; set; }
	}

	/// <summary>Lays a layout group's children out at once: a grid places its cells, a vertical or
	/// horizontal group stacks its children, and the content sizes to fit them.</summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { LayoutUtility.Arrange(layoutRoot); }
		public static void MarkLayoutForRebuild(RectTransform rect) { LayoutUtility.Arrange(rect); }
	}

	public static class LayoutUtility
	{
		public static float GetPreferredWidth(RectTransform rect) { return GetPreferredSize(rect, 0); }
		public static float GetPreferredHeight(RectTransform rect) { return GetPreferredSize(rect, 1); }
		public static float GetMinWidth(RectTransform rect) { LayoutElement e = rect.GetComponent<LayoutElement>(); return e != null && e.minWidth >= 0 ? e.minWidth : 0f; }
		public static float GetMinHeight(RectTransform rect) { LayoutElement e = rect.GetComponent<LayoutElement>(); return e != null && e.minHeight >= 0 ? e.minHeight : 0f; }

		/// <summary>axis 0 is the width, 1 the height: a LayoutElement's preferred size, a layout group's
		/// content, a Text's text, else the rect's own size.</summary>
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			LayoutElement e = rect.GetComponent<LayoutElement>();
			float p = e == null ? -1 : (axis == 0 ? e.preferredWidth : e.preferredHeight);
			if (p >= 0) return p;
			LayoutGroup g = rect.GetComponent<LayoutGroup>();
			if (g != null) return Content(g, axis);
			Text t = rect.GetComponent<Text>();
			if (t != null) return axis == 0 ? t.preferredWidth : t.preferredHeight;
			return axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
		}

		static float Content(LayoutGroup g, int axis)
		{
			List<RectTransform> children = g.transform.Children().Where(c => c.gameObject.activeSelf).Cast<RectTransform>().ToList();
			float pad = axis == 0 ? g.padding.horizontal : g.padding.vertical;
			if (g is GridLayoutGroup grid)
			{
				int columns = grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? grid.constraintCount
					: grid.constraint == GridLayoutGroup.Constraint.FixedRowCount ? Math.Max(1, (children.Count + grid.constraintCount - 1) / grid.constraintCount)
					: Math.Max(1, (int)((((RectTransform)g.transform).sizeDelta.x - g.padding.horizontal + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)));
				int rows = children.Count == 0 ? 0 : (children.Count + columns - 1) / columns;
				int n = axis == 0 ? Math.Min(columns, children.Count) : rows;
				float cell = axis == 0 ? grid.cellSize.x : grid.cellSize.y;
				float gap = axis == 0 ? grid.spacing.x : grid.spacing.y;
				return pad + (n == 0 ? 0 : n * cell + (n - 1) * gap);
			}
			HorizontalOrVerticalLayoutGroup hv = (HorizontalOrVerticalLayoutGroup)g;
			bool along = (g is VerticalLayoutGroup) == (axis == 1);
			IEnumerable<float> sizes = children.Select(c => GetPreferredSize(c, axis));
			if (!along) return pad + (children.Count == 0 ? 0 : sizes.Max());
			return pad + sizes.Sum() + Math.Max(0, children.Count - 1) * hv.spacing;
		}

		internal static void Arrange(RectTransform root)
		{
			LayoutGroup g = root.GetComponent<LayoutGroup>();
			if (g == null) return;
			ContentSizeFitter fitter = root.GetComponent<ContentSizeFitter>();
			if (fitter != null)
			{
				Vector2 s = root.sizeDelta;
				if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) s.x = Content(g, 0);
				if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) s.y = Content(g, 1);
				root.sizeDelta = s;
			}
			List<RectTransform> children = root.Children().Where(c => c.gameObject.activeSelf).Cast<RectTransform>().ToList();
			float x = g.padding.left, y = -g.padding.top;
			if (g is GridLayoutGroup grid)
			{
				int columns = grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? grid.constraintCount
					: Math.Max(1, (int)((root.sizeDelta.x - g.padding.horizontal + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)));
				for (int i = 0; i < children.Count; i++)
				{
					children[i].sizeDelta = grid.cellSize;
					children[i].anchoredPosition = new Vector2(x + (i % columns) * (grid.cellSize.x + grid.spacing.x), y - (i / columns) * (grid.cellSize.y + grid.spacing.y));
				}
				return;
			}
			HorizontalOrVerticalLayoutGroup hv = (HorizontalOrVerticalLayoutGroup)g;
			foreach (RectTransform c in children)
			{
				c.anchoredPosition = new Vector2(x, y);
				if (g is VerticalLayoutGroup) y -= GetPreferredSize(c, 1) + hv.spacing;
				else x += GetPreferredSize(c, 0) + hv.spacing;
			}
		}
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

		public ScaleMode uiScaleMode { get; set; }
		public ScreenMatchMode screenMatchMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public float matchWidthOrHeight { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
	}
}
