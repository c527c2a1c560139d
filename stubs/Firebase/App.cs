// Stand-in for Firebase.FirebaseApp and Firebase.Unity.Editor: the default app, which records the
// database URL it is given; nothing goes to the network.
using System;
using System.Threading.Tasks;

namespace Firebase
{
	public class FirebaseException : Exception
	{
		public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
		public int ErrorCode { get; private set; }
	}

	public sealed class FirebaseApp
	{
		static readonly FirebaseApp instance = new FirebaseApp();

		public static FirebaseApp DefaultInstance { get { return instance; } }
		public string Name { get { return "__FIRAPP_DEFAULT"; } }

		/// <summary>The URL set through SetEditorDatabaseUrl, or null.</summary>
		public string DatabaseUrl { get; internal set; }
	}
}

namespace Firebase.Unity.Editor
{
	public static class FirebaseEditorExtensions
	{
		public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { app.DatabaseUrl = url; }
	}
}

namespace Firebase
{
	/// <summary>Stand-in bookkeeping: the tasks the Firebase stand-ins have started and not finished,
	/// and when the last one started or finished, so that a host or a test can wait until the
	/// callbacks have settled.</summary>
	public static class PendingWork
	{
		static int pending;
		static long lastActivity = DateTime.UtcNow.Ticks;

		internal static System.Threading.Tasks.Task Run(Action action) { return Track(System.Threading.Tasks.Task.Run(action)); }
		internal static System.Threading.Tasks.Task<T> Run<T>(Func<T> function) { return Track(System.Threading.Tasks.Task.Run(function)); }

		internal static T Track<T>(T task) where T : System.Threading.Tasks.Task
		{
			Begin();
			task.ContinueWith(t => End(), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
			return task;
		}

		internal static void Begin()
		{
			System.Threading.Interlocked.Increment(ref pending);
			System.Threading.Interlocked.Exchange(ref lastActivity, DateTime.UtcNow.Ticks);
		}

		internal static void End()
		{
			System.Threading.Interlocked.Decrement(ref pending);
			System.Threading.Interlocked.Exchange(ref lastActivity, DateTime.UtcNow.Ticks);
		}

		/// <summary>True when no task is running and none has started or finished for that long.</summary>
		public static bool IsQuiet(TimeSpan settle)
		{
			return System.Threading.Volatile.Read(ref pending) == 0 && DateTime.UtcNow.Ticks - System.Threading.Interlocked.Read(ref lastActivity) > settle.Ticks;
		}
	}
}
