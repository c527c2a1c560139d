// Stand-in for UnityEngine.Input: the mouse, touches and keys as the host and the tests set them.
// A button or key pressed or released shows as Down or Up until the end of that frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly object gate = new object();
		static readonly HashSet<int> buttons = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static List<Touch> touchList = new List<Touch>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
		public static void SetMouseButton(int button, bool pressed)
		{
			lock (gate)
			{
				if (pressed && buttons.Add(button)) buttonsDown.Add(button);
				if (!pressed && buttons.Remove(button)) buttonsUp.Add(button);
			}
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			lock (gate)
			{
				if (pressed && keys.Add(key)) keysDown.Add(key);
				if (!pressed) keys.Remove(key);
			}
		}

		/// <summary>The touches of this frame; an empty array lifts every finger.</summary>
		public static void SetTouches(params Touch[] touches) { lock (gate) touchList = touches.ToList(); }

		public static bool GetMouseButton(int button) { lock (gate) return buttons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { lock (gate) return buttonsDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { lock (gate) return buttonsUp.Contains(button); }
		public static bool GetKey(KeyCode key) { lock (gate) return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { lock (gate) return keysDown.Contains(key); }

		public static int touchCount { get { lock (gate) return touchList.Count; } }
		public static Touch[] touches { get { lock (gate) return touchList.ToArray(); } }
		public static Touch GetTouch(int index) { lock (gate) return touchList[index]; }


		/// <summary>Clears every input, as between tests.</summary>
		public static void ResetAll()
		{
			lock (gate)
			{
				buttons.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
				keys.Clear(); keysDown.Clear();
				touchList = new List<Touch>();
				mousePosition = Vector3.zero;
			}
		}

		internal static void EndFrame()
		{
			lock (gate)
			{
				buttonsDown.Clear(); buttonsUp.Clear();
				keysDown.Clear();
			}
		}
	}
}
