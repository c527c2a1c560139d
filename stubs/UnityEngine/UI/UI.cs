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
		[SerializeField] Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }

		public override void SetNativeSize()
		{
			// The sprite's pixel size is used as it is. Unity divides it by the image's pixels per
			// unit (the sprite's over the canvas reference) and also sets anchorMax to anchorMin,
			// so the result agrees only when those factors are equal.
			if (m_Sprite != null) rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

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

		/// <summary>
		/// eventData is ignored, so any pointer button clicks here; Unity's Button reacts only to
		/// the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { Click(); }

		/// <summary>A user's tap: raises onClick when the button is active and interactable.</summary>
		public void Click()
		{
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public Graphic graphic;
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
			// The check graphic is shown or hidden by enabling it here. Unity keeps it enabled and
			// fades its alpha to 1 or 0 instead.
			if (graphic != null) graphic.enabled = m_IsOn;
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
		void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

		/// <summary>
		/// As with Button, any pointer button flips the toggle here, where Unity reacts only to the
		/// left button.
		/// </summary>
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

		/// <summary>
		/// A toggle that is not registered with this group is accepted here; Unity throws an
		/// ArgumentException for one.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle t in toggles.ToList())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}

		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public float value { get { return m_Value; } set { Set(value, true); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		void Set(float input, bool sendCallback)
		{
			// Values are clamped to 0..1 here. Unity clamps to minValue..maxValue and rounds when
			// wholeNumbers is set.
			float v = Mathf.Clamp01(input);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		public Text textComponent;
		public Graphic placeholder;

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public bool isFocused { get; private set; }
		public bool readOnly { get; set; }

		/// <summary>Setting it raises onValueChanged when it changes.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}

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
		/// <summary>
		/// A plain property: it takes any value and raises nothing. Unity's Scrollbar clamps value
		/// to 0..1 and raises onValueChanged.
		/// </summary>
		public float value { get; set; }
		public float size { get; set; }
	}

	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public void StopMovement() { velocity = Vector2.zero; }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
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
		[SerializeField] float m_PreferredWidth = -1, m_PreferredHeight = -1;

		public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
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
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }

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
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] Constraint m_Constraint;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public class Mask : UIBehaviour { }
	public class RectMask2D : UIBehaviour { }

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool ignoreParentGroups { get; set; }
	}

	/// <summary>Lays a layout group's children out at once: a grid places its cells, a vertical or
	/// horizontal group stacks its children, and the content sizes to fit them.</summary>
	public static class LayoutRebuilder
	{
		/// <summary>
		/// Only layoutRoot's own group and fitter are processed here, not the layout groups nested
		/// below it. Unity rebuilds every layout element and group under the root.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { LayoutUtility.Arrange(layoutRoot); }
	}

	public static class LayoutUtility
	{
		public static float GetPreferredWidth(RectTransform rect) { return GetPreferredSize(rect, 0); }
		public static float GetPreferredHeight(RectTransform rect) { return GetPreferredSize(rect, 1); }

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
			// A rect with no layout element gives its own size here, while Unity's LayoutUtility
			// gives 0 for it.
			return axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
		}

		static float Content(LayoutGroup g, int axis)
		{
			// Children marked ignoreLayout still count here and in Arrange, while Unity's layout
			// groups leave them out.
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
				// With FixedRowCount, the columns come from the width here. Unity, like Content
				// above, derives them from the row count.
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
				// The anchoredPosition is set to the top-left corner of the child's slot as it is.
				// Unity also moves the child's anchors to the top left and adds its pivot times
				// its size, so the two agree only for a top-left pivot.
				c.anchoredPosition = new Vector2(x, y);
				if (g is VerticalLayoutGroup) y -= GetPreferredSize(c, 1) + hv.spacing;
				else x += GetPreferredSize(c, 0) + hv.spacing;
			}
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}

	public class CanvasScaler : UIBehaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}
}
