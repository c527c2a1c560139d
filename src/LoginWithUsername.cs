/*
 * Signs a player in by username in two asynchronous steps. It first finds the record under users
 * whose usernameToLower matches, reads that record's email, and only then signs in with that email
 * and the given password. Each step's continuation goes through MainThread.Run, and loginAuthUser
 * is called from inside the lookup's continuation, so the email field is filled before the sign-in
 * uses it. Success stores the user id and sends userLoginEvent; any failure sends failureEvent
 * with one fixed message.
 */
using System;
using UnityEngine;
using Firebase.Auth;
using Firebase.Database;
using HutongGames.PlayMaker;


[ActionCategory("Teltetra Firebase")]
public class LoginWithUsername : FsmStateAction
{
		[Tooltip("username for the account.")]
		public FsmString username;
		private string email;
		[Tooltip("Password for the account.")]
		public FsmString password;
		[UIHint(UIHint.Variable), Tooltip("User Id")]
		public FsmString userId;
		public FsmEvent userLoginEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;
		
		private FirebaseUser authUser;

		public override void OnEnter()
		{
				checkEmail();
		}

		private void checkEmail() {
				// The lookup compares usernameToLower against the lowercased input, so 'Alice' and
				// 'alice' find the same record.
				FirebaseDatabase.DefaultInstance
						.GetReference("users")
						.OrderByChild("usernameToLower")
						.EqualTo(username.Value.ToLower())
						.GetValueAsync().ContinueWith(task => MainThread.Run(() => {
						if (task.IsFaulted) {
								OnFailure(task.Exception.ToString());
						} else if (task.IsCompletedSuccessfully) {
								DataSnapshot snapshot = task.Result;
								// A null snapshot value means no record matched, which is reported
								// as a failure with an empty detail.
								if (snapshot.Value != null){
										foreach (DataSnapshot user in snapshot.Children) {
												// Only the first matching child's email is taken,
												// because the break leaves the loop after one pass.
												email = user.Child("email").Value.ToString();
												break;
										}
										Debug.Log("checkEmail: " + snapshot.GetRawJsonValue());
										loginAuthUser();
								} else {
										OnFailure(string.Empty);
								}
						} else {
								OnFailure("Operation was canceled");
						}
				}));
		}

		private void loginAuthUser() {
				FirebaseAuth auth = FirebaseAuth.DefaultInstance;
				// Sign with credentials
				auth.SignInWithEmailAndPasswordAsync(email, password.Value).ContinueWith(task => MainThread.Run(() => {
						// Cancellation and fault each return early, so task.Result below is read
						// only after a successful sign-in.
						if (task.IsCanceled) {
								Debug.LogError("SignInWithEmailAndPasswordAsync was canceled.");
								OnFailure("Operation was canceled");
								return;
						}
						if (task.IsFaulted) {
								Debug.LogError("SignInWithEmailAndPasswordAsync encountered an error: " + task.Exception);
								OnFailure(task.Exception.ToString());
								return;
						}

						Debug.Log("LoginWithUsername::authuser is "+ authUser);
						authUser = task.Result;
						Debug.Log("LoginWithUsername::authuser after task.result is "+ authUser);
						DBUserMgr.Instance.UserIdSet(authUser.UserId);

						OnAuthUserLoggedIn();
				}));
		}

		private void OnAuthUserLoggedIn () {
				Debug.Log("LoginWithUsername::OnAuthUserLoggedIn");
				Debug.LogFormat("Firebase user signed in successfully: {0} ({1})", authUser.DisplayName, authUser.UserId);
				Debug.LogError(authUser.UserId);
				userId.Value = authUser.UserId;
				DBUserMgr.Instance.UserIdSet(authUser.UserId);
				Fsm.Event(userLoginEvent);
		}

		private void OnFailure (string err) {
				Debug.Log("LoginWithUsername::OnFailure "+ err.ToString());
				// The err detail goes only to the log, and the player sees this fixed text.
				errorMessage.Value = "Username or password not matched.";
				Fsm.Event(failureEvent);
		}

}
