/*
 * Sends a password reset email, but only after confirming the address belongs to a record under
 * users. The database lookup's continuation calls resetPassword, and that method's own
 * continuation reports the outcome. On success errorMessage holds a masked copy of the address and
 * succeedEvent fires; a missing record, cancel or fault sends failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Text.RegularExpressions;
using Firebase.Auth;
using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class ResetPasswordWithEmail : FsmStateAction
{
		[Tooltip("Email address for the account.")]
		public FsmString email;
		public FsmEvent succeedEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;
		
		private FirebaseUser authUser;
		private FirebaseAuth auth;

		public override void OnEnter()
		{
				checkEmail();
		}

		private void checkEmail() {
				// The lookup matches the stored email exactly, with no case folding, unlike the
				// username lookup in LoginWithUsername.
				FirebaseDatabase.DefaultInstance
						.GetReference("users")
						.OrderByChild("email")
						.EqualTo(email.Value)
						.GetValueAsync().ContinueWith(task => MainThread.Run(() => {
						if (task.IsFaulted) {
								OnFailure(task.Exception.ToString());
						} else if (task.IsCompletedSuccessfully) {
								DataSnapshot snapshot = task.Result;
								// A null value means no user has this email, so no reset email is
								// sent.
								if (snapshot.Value != null){
										foreach(DataSnapshot user in snapshot.Children) {
												// Only interested in the first child
												resetPassword();
												break;
										}
								} else {
										OnFailure(string.Empty);
								}
						} else {
								OnFailure("Operation was canceled");
						}
				}));
		}

		private void resetPassword() {
				auth = FirebaseAuth.DefaultInstance;
				Debug.Log("send password recovery email to "+ email.Value);
				auth.SendPasswordResetEmailAsync(email.Value).ContinueWith(task => MainThread.Run(() => {
						if (task.IsCanceled) {
								Debug.LogError("SendPasswordResetEmailAsync was canceled.");
								OnFailure("Operation was canceled");
								return;
						}
						if (task.IsFaulted) {
								Debug.LogError("SendPasswordResetEmailAsync encountered an error: " + task.Exception);
								OnFailure(task.Exception.ToString());
								return;
						}
						
						string src = email.Value;
						string pattern = @"(?<=[\w]{1})[\w-\._\+%]*(?=[\w]{1}@)";
						string replacedStr = Regex.Replace(src, pattern,
						                                   m => new string('*', m.Length));


						Debug.Log("Password reset email sent successfully to "+ email.Value +" hidden as "+ replacedStr);
						errorMessage.Value = "Email sent to "+ replacedStr;
						Fsm.Event(succeedEvent);
				}));
		}

		private void OnFailure (string err) {
				Debug.Log("LoginWithEmail::OnFailure "+ err.ToString());
				// Every failure path shows this fixed message, including a cancel or a send error.
				errorMessage.Value = "Email account not found.";
				Fsm.Event(failureEvent);
		}
}
