// Stand-in for UnityEngine's services: Debug (kept in memory, echoed to stderr when UNITY_LOG=1),
// Application (persistentDataPath from UNITY_PERSISTENT_DATA_PATH), Screen, Input (state set by the
// host and tests), PlayerPrefs (in memory), SystemInfo and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		static readonly List<string> logs = new List<string>();
		static readonly bool echo = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";

		/// <summary>Every line logged since the last Clear, oldest first.</summary>
		public static List<string> Logs() { lock (logs) return new List<string>(logs); }
		public static void ClearLogs() { lock (logs) logs.Clear(); }

		static void Write(LogType type, object message)
		{
			string line = (type == LogType.Log ? string.Empty : type + ": ") + (message == null ? "Null" : message.ToString());
			lock (logs)
			{
				logs.Add(line);
				if (logs.Count > 5000) logs.RemoveRange(0, 1000);
			}
			if (echo) Console.Error.WriteLine(line);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context argument is dropped here and in the other context overloads; Unity uses it
		/// to select that object when the console entry is clicked.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
	}


	public static class Application
	{
		static string ownPath;
		static readonly List<string> opened = new List<string>();

		/// <summary>UNITY_PERSISTENT_DATA_PATH when set, else a folder of its own under the temp folder; main thread only, as in Unity.</summary>
		public static string persistentDataPath
		{
			get
			{
				Engine.CheckMainThread("get_persistentDataPath");
				string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (!string.IsNullOrEmpty(env))
				{
					Directory.CreateDirectory(env);
					return env;
				}
				if (ownPath == null)
				{
					ownPath = Path.Combine(Path.GetTempPath(), "unity-persistent-" + Environment.ProcessId);
					Directory.CreateDirectory(ownPath);
				}
				return ownPath;
			}
		}

		public static string dataPath => AppContext.BaseDirectory;
		/// <summary>
		/// Settable here; Unity's Application.version is read-only and comes from the player
		/// settings.
		/// </summary>
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// Always true here; Unity returns false while the editor is not in play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		/// <summary>Records the address; nothing is opened.</summary>
		public static void OpenURL(string url) { lock (opened) opened.Add(url); }
		public static List<string> OpenedUrls() { lock (opened) return new List<string>(opened); }
	}

	public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, AutoRotation = 5 }

	public static class Screen
	{
		/// <summary>
		/// Width and height are settable with fixed defaults here; Unity's are read-only and report
		/// the real screen or window size.
		/// </summary>
		public static int width { get; set; } = 750;
		public static int height { get; set; } = 1334;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	public static class SystemInfo
	{
		/// <summary>UNITY_DEVICE_ID when set, else a value fixed for this machine; main thread only, as in Unity.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				Engine.CheckMainThread("get_deviceUniqueIdentifier");
				return Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ?? ("device-" + Environment.MachineName);
			}
		}

		/// <summary>
		/// A fixed string here; Unity reports the device's model.
		/// </summary>
		public static string deviceModel { get { return "StandIn"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	/// <summary>Unity's saved preferences, kept in memory for the run.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static void SetInt(string key, int value) { lock (values) values[key] = value; }
		public static void SetFloat(string key, float value) { lock (values) values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { lock (values) return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (values) return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { lock (values) return values.ContainsKey(key); }
		public static void DeleteAll() { lock (values) values.Clear(); }
		/// <summary>
		/// Does nothing, since the values live only in memory; Unity's Save writes the preferences
		/// to disk.
		/// </summary>
		public static void Save() { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	/// <summary>AddComponent adds the required components first, as Unity does.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { m_Type0 = type; }
		public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
		public Type m_Type0;
		public Type m_Type1;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
