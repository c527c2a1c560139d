// Stand-in for Unity's immediate-mode GUI: GUI.Label records the labels drawn in the current
// frame's OnGUI pass (Engine.Frame calls OnGUI); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public static class GUI
	{
		public sealed class DrawnLabel
		{
			public Rect position;
			public string text;
			public GUIStyle style;
		}

		static readonly List<DrawnLabel> labels = new List<DrawnLabel>();

		/// <summary>The labels drawn in the last OnGUI pass.</summary>
		public static List<DrawnLabel> Labels() { lock (labels) return new List<DrawnLabel>(labels); }

		internal static void BeginPass() { lock (labels) labels.Clear(); }

		public static void Label(Rect position, string text) { Label(position, text, null); }

		public static void Label(Rect position, string text, GUIStyle style)
		{
			lock (labels) labels.Add(new DrawnLabel { position = position, text = text, style = style });
		}
	}
}
