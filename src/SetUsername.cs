/*
 * Claims a username for a user in stages chained through task continuations: it rejects names with
 * characters other than letters, digits and underscore, queries the users node for any other
 * account whose usernameToLower matches, writes the name to the user's record and the usernames
 * index, and finally sends an email verification to the signed-in Firebase user. Each stage starts
 * only after the previous one succeeds, and usernameAvailableEvent fires only after the email is
 * sent. Failures set errorMessage and fire failureEvent.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SetUsername : FsmStateAction
{


	[Tooltip("User Id for the account.")]
	public FsmString userId;

	[Tooltip("Username for the account.")]
	public FsmString username;

    // Username set - required event
    public FsmEvent usernameAvailableEvent;

    // Failure - set error infos if failure occurs
    public FsmEvent failureEvent;

    // error output
    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    /// <summary>
    /// Set in verifyUserEmail from FirebaseAuth.DefaultInstance and its CurrentUser.
    /// </summary>
    FirebaseAuth auth;
    FirebaseUser authUser;

	public override void OnEnter()
	{
		this.checkUsername();
	}

    private static bool isValid(string str) {
      // The pattern needs one or more ASCII letters, digits or underscores and nothing else:
      // "ann_1" passes, while "ann 1", "ann-1" and an empty string fail.
      return Regex.IsMatch(str, @"^[a-zA-Z0-9_]+$");
    }

	private void checkUsername()
	{
		if (!isValid(this.username.Value))
		{
			this.errorMessage.Value = "Username is not available.";
			this.OnFailure("Username is not valid: " + this.username.Value);
			return;
		}

		// Names are compared lower-cased, as the username lookups do, so "Ann" and "ann" are the
		// same name; the player's own record may already hold it.
		FirebaseDatabase.DefaultInstance.GetReference("users")
			.OrderByChild("usernameToLower")
			.EqualTo(this.username.Value.ToLower())
			.GetValueAsync().ContinueWith(task => MainThread.Run(() =>
			{
				if (task.IsFaulted || task.IsCanceled)
				{
					this.errorMessage.Value = "Username is not available.";
					this.OnFailure(task.IsFaulted ? task.Exception.ToString() : "Operation was canceled");
					return;
				}
				// Any match whose key is not this user's id means another account holds the name
				// in some casing; no matches, or only the user's own record, lets the claim
				// proceed.
				foreach (DataSnapshot user in task.Result.Children)
				{
					if (user.Key != this.userId.Value)
					{
						this.errorMessage.Value = "Username is not available.";
						this.OnFailure("Username is taken: " + this.username.Value);
						return;
					}
				}
				this.createUsername();
			}));
	}

	private void createUsername()
	{

		IDictionary<string, System.Object> userValues = new Dictionary<string, System.Object>();

		// The usernames index is keyed by the name as typed, while the users record also stores
		// the lower-cased form that the lookup queries.
		userValues["/users/" + this.userId.Value + "/usernameToLower"] = this.username.Value.ToLower();
		userValues["/users/" + this.userId.Value + "/username"] = this.username.Value;
		userValues["/usernames/" + this.username.Value] = this.userId.Value;

		FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(userValues)
			.ContinueWith(task => MainThread.Run(() =>
			{
				if (task.IsFaulted)
				{
					this.errorMessage.Value = "Username is not available.";
					this.OnFailure(task.Exception.ToString());
				}
				else if (task.IsCompletedSuccessfully)
				{
					this.verifyUserEmail();
				}
				else
				{
					this.errorMessage.Value = "Username is not available.";
					this.OnFailure("Operation was canceled");
				}
			}));
	}

	private void verifyUserEmail()
	{

		this.auth = FirebaseAuth.DefaultInstance;
		this.authUser = this.auth.CurrentUser;
		if (this.authUser != null)
		{
			// Verification is sent only after the database write has succeeded, so a failed send
			// leaves the username already written.
			this.authUser.SendEmailVerificationAsync().ContinueWith(t => MainThread.Run(() => { 
	          if (t.IsCanceled) {
	            UnityEngine.Debug.LogError("SendEmailVerificationAsync was canceled.");
				this.errorMessage.Value = "Couldn't send verification email.";
				this.OnFailure("Operation was canceled");
				return;
	          }
	          if (t.IsFaulted) {
	            UnityEngine.Debug.LogError("SendEmailVerificationAsync encountered an error: " + t.Exception);
				this.errorMessage.Value = "Couldn't send verification email.";
				this.OnFailure(t.Exception.ToString());
				return;
	          }

	          UnityEngine.Debug.Log("Email sent successfully.");
				this.OnCreateUsernameSucceed();
			}));
		}
	}

	private void OnCreateUsernameSucceed()
	{
		UnityEngine.Debug.Log("SetUsername::OnCreateUsernameSucceed");
		Fsm.Event(this.usernameAvailableEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SetUsername::OnFailure: " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
