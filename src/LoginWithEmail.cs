/*
 * Signs a player in with an email and password as a PlayMaker state action. On entry it calls
 * Firebase Auth, and the continuation goes through MainThread.Run. On success it stores the user
 * id in DBUserMgr and in the userId variable, then sends userLoginEvent; otherwise it sends
 * failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase.Auth;


[ActionCategory("Teltetra Firebase")]
public class LoginWithEmail : FsmStateAction
{
		[Tooltip("Email address for the account.")]
		public FsmString email;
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
		private FirebaseAuth auth;

		public override void OnEnter()
		{
				loginAuthUser();
		}

		private void loginAuthUser() {
				auth = FirebaseAuth.DefaultInstance;
				// Cancellation is checked before fault, and each of those branches returns, so
				// task.Result is read only after a successful sign-in.
				auth.SignInWithEmailAndPasswordAsync(email.Value, password.Value).ContinueWith(task => MainThread.Run(() => {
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

						authUser = task.Result;
						DBUserMgr.Instance.UserIdSet(authUser.UserId);

						OnAuthUserLoggedIn();
				}));
		}

		private void OnAuthUserLoggedIn () {
				Debug.LogFormat("Firebase user signed in successfully: {0} ({1})", authUser.DisplayName, authUser.UserId);
				userId.Value = authUser.UserId;
				Fsm.Event(userLoginEvent);
		}

		private void OnFailure (string err) {
				// The err detail is dropped here, and every failure path shows this same fixed
				// message.
				errorMessage.Value = "Invalid user or password.";
				Fsm.Event(failureEvent);
		}
}
