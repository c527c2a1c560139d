// Stand-in for Firebase.Auth: a plain in-memory sign-in service. Email accounts (a taken or
// malformed email, a password under 6 characters and a wrong password fail as the real service
// does), anonymous users, CurrentUser and StateChanged; reset and verification mails are recorded
// in SentMails, not sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Firebase.Auth
{
	public enum AuthError { None = 0, InvalidEmail = 11, WrongPassword = 12, UserNotFound = 14, WeakPassword = 23, EmailAlreadyInUse = 8, MissingEmail = 37, MissingPassword = 38 }

	public sealed class FirebaseUser
	{
		internal string password;

		internal FirebaseUser(string uid, string email, bool anonymous)
		{
			UserId = uid;
			Email = email;
			IsAnonymous = anonymous;
		}

		public string UserId { get; private set; }
		public string Email { get; internal set; }
		public string DisplayName { get; internal set; } = string.Empty;
		public bool IsAnonymous { get; private set; }

		/// <summary>Records a verification mail to this user's address.</summary>
		public Task SendEmailVerificationAsync()
		{
			return PendingWork.Run(() =>
			{
				if (string.IsNullOrEmpty(Email)) throw new FirebaseException((int)AuthError.MissingEmail, "An email address must be provided.");
				FirebaseAuth.DefaultInstance.Record("verify", Email);
			});
		}
	}

	/// <summary>A mail the service would have sent: its kind ("reset" or "verify") and address.</summary>
	public sealed class SentMail
	{
		public string Kind { get; internal set; }
		public string Email { get; internal set; }
	}

	public sealed class FirebaseAuth
	{
		static readonly FirebaseAuth instance = new FirebaseAuth();
		readonly object gate = new object();
		readonly List<FirebaseUser> users = new List<FirebaseUser>();
		readonly List<SentMail> mails = new List<SentMail>();
		FirebaseUser current;
		EventHandler stateChanged;

		public static FirebaseAuth DefaultInstance { get { return instance; } }

		public FirebaseUser CurrentUser { get { lock (gate) return current; } }

		/// <summary>Raised when a user signs in or out.</summary>
		public event EventHandler StateChanged
		{
			add { lock (gate) stateChanged += value; }
			remove { lock (gate) stateChanged -= value; }
		}

		public List<SentMail> SentMails() { lock (gate) return new List<SentMail>(mails); }

		internal void Record(string kind, string email) { lock (gate) mails.Add(new SentMail { Kind = kind, Email = email }); }

		/// <summary>Forgets every account and signs out (stand-in call, between tests).</summary>
		public void Reset()
		{
			lock (gate) { users.Clear(); mails.Clear(); current = null; stateChanged = null; }
		}

		static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		static Exception Error(AuthError code, string message) { return new FirebaseException((int)code, message); }

		void SignIn(FirebaseUser user)
		{
			EventHandler handler;
			lock (gate) { current = user; handler = stateChanged; }
			if (handler != null) handler(this, EventArgs.Empty);
		}

		FirebaseUser Find(string email) { return users.FirstOrDefault(u => u.Email != null && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)); }

		static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 28); }

		public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
		{
			return PendingWork.Run(() =>
			{
				FirebaseUser user;
				lock (gate)
				{
					if (string.IsNullOrEmpty(email)) throw Error(AuthError.MissingEmail, "An email address must be provided.");
					if (!emailPattern.IsMatch(email)) throw Error(AuthError.InvalidEmail, "The email address is badly formatted.");
					if (string.IsNullOrEmpty(password)) throw Error(AuthError.MissingPassword, "A password must be provided.");
					if (password.Length < 6) throw Error(AuthError.WeakPassword, "The given password is invalid. Password should be at least 6 characters.");
					if (Find(email) != null) throw Error(AuthError.EmailAlreadyInUse, "The email address is already in use by another account.");
					user = new FirebaseUser(NewId(), email, false) { password = password };
					users.Add(user);
				}
				SignIn(user);
				return user;
			});
		}

		public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
		{
			return PendingWork.Run(() =>
			{
				FirebaseUser user;
				lock (gate)
				{
					if (string.IsNullOrEmpty(email) || !emailPattern.IsMatch(email)) throw Error(AuthError.InvalidEmail, "The email address is badly formatted.");
					user = Find(email);
					if (user == null) throw Error(AuthError.UserNotFound, "There is no user record corresponding to this identifier. The user may have been deleted.");
					if (user.password != password) throw Error(AuthError.WrongPassword, "The password is invalid or the user does not have a password.");
				}
				SignIn(user);
				return user;
			});
		}

		public Task<FirebaseUser> SignInAnonymouslyAsync()
		{
			return PendingWork.Run(() =>
			{
				// Each call adds a new anonymous account, even when an anonymous user is already
				// signed in; the Firebase service returns that signed-in anonymous user instead of
				// creating another.
				FirebaseUser user = new FirebaseUser(NewId(), null, true);
				lock (gate) users.Add(user);
				SignIn(user);
				return user;
			});
		}

		/// <summary>Records a reset mail; an address with no account fails.</summary>
		public Task SendPasswordResetEmailAsync(string email)
		{
			return PendingWork.Run(() =>
			{
				lock (gate)
				{
					if (string.IsNullOrEmpty(email) || !emailPattern.IsMatch(email)) throw Error(AuthError.InvalidEmail, "The email address is badly formatted.");
					if (Find(email) == null) throw Error(AuthError.UserNotFound, "There is no user record corresponding to this identifier. The user may have been deleted.");
				}
				Record("reset", email);
			});
		}

		public void SignOut() { SignIn(null); }
	}
}
