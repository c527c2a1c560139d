// Stand-in for Firebase.FirebaseApp and Firebase.Unity.Editor: the default app, which records the
// database URL it is given; nothing goes to the network.
using System;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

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

		public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.Run(() => DependencyStatus.Available); }
		public static Task<DependencyStatus> CheckDependenciesAsync() { return CheckAndFixDependenciesAsync(); }
	}
}

namespace Firebase.Unity.Editor
{
	public static class FirebaseEditorExtensions
	{
		public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { app.DatabaseUrl = url; }
		public static void SetEditorP12FileName(this FirebaseApp app, string fileName) { }
		public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email) { }
		public static void SetEditorP12Password(this FirebaseApp app, string password) { }
	}
}
