/*
 * Registers a new email account in two stages. Firebase Auth creates the user, then one multi-path
 * database write stores the email, a starting bank and a starter palette under that user's id.
 * Each stage's continuation goes through MainThread.Run and moves on only on success, so authUser,
 * set after creation, is ready when the paths are built. Success writes userId and sends
 * userCreatedEvent; a cancel or fault sends failureEvent with the error text appended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase.Auth;
using Firebase.Database;


[ActionCategory("Teltetra Firebase")]
public class RegisterUser : FsmStateAction
{
		[Tooltip("Email address for the account.")]
		public FsmString email;
		[Tooltip("Password for the account.")]
		public FsmString password;
		[UIHint(UIHint.Variable), Tooltip("User Id")]
		public FsmString userId;
		public FsmEvent userCreatedEvent;
		public FsmEvent failureEvent;
		[UIHint (UIHint.Variable)]
		public FsmString errorMessage;
		[UIHint (UIHint.Variable)]
		public FsmInt errorCode;
		
		private FirebaseUser authUser;

		public override void OnEnter()
		{
				createAuthUser();
		}

		private void createAuthUser() {
				FirebaseAuth auth = FirebaseAuth.DefaultInstance;
				auth.CreateUserWithEmailAndPasswordAsync(email.Value, password.Value).ContinueWith(task => MainThread.Run(() => {
						if (task.IsCanceled) {
								Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
								OnFailure("Operation was canceled");
								return;
						}
						if (task.IsFaulted) {
								Debug.LogError("CreateUserWithEmailAndPasswordAsync encountered an error: " + task.Exception);
								OnFailure(task.Exception.ToString());
								return;
						}

						// This is set before OnAuthUserCreated because createDbUser keys every
						// path on authUser.UserId.
						authUser = task.Result;
						DBUserMgr.Instance.UserIdSet(authUser.UserId);
						OnAuthUserCreated();
				}));
		}

		private void OnAuthUserCreated () {
				Debug.Log("RegisterUser::OnAuthUserCreated");
				Debug.LogFormat("Firebase user created successfully: {0} ({1})", authUser.DisplayName, authUser.UserId);
				
				createDbUser();
		}


		private void createDbUser() {
				Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
				//Have to update multi pathes at the same time
				childUpdates["/users/" + authUser.UserId +"/email"] = email.Value;

				// An email account starts with 3 gems and 500 coins, more than the 0 gems and 50
				// coins a guest gets.
				childUpdates["/bank/" + authUser.UserId + "/gems"] = 3;
				childUpdates["/bank/" + authUser.UserId + "/coins"] = 500;
				// The starter palette and recent-color entries match the ones written for guests.
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/colors"] = "255,255,255;174,174,174;136,136,136;12,160,128;125,200,185";
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/count"] = -99999;
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/max"] = -99999;
				childUpdates["/user-colors/" + authUser.UserId + "/recent"] = GameConfig.freePaletteKey+ ",12,160,128";
				
				// All paths go in one UpdateChildrenAsync call, so they are written together or
				// not at all, and a fault or cancel reaches OnFailure.
				FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(childUpdates).ContinueWith(task => MainThread.Run(() => {
						if (task.IsFaulted) {
								OnFailure(task.Exception.ToString());
						} else if (task.IsCompletedSuccessfully) {
								DBUserMgr.Instance.UserIdSet(authUser.UserId);
								OnDbUserCreated();
						} else {
								OnFailure("Operation was canceled");
						}
				}));
		}
		
		private void OnDbUserCreated () {
				Debug.Log("RegisterUser::OnDbUserCreated");
				userId.Value = authUser.UserId;
				Fsm.Event(userCreatedEvent);
		}

		private void OnCancel () {
				Debug.Log("RegisterUser::OnCancel");
				errorMessage.Value = "User cancelled";
				Fsm.Event(failureEvent);
		}
		
		private void OnFailure (string err) {
				Debug.Log("RegisterUser::OnFailure "+ err.ToString());
				// Unlike the sign-in actions, this shows the raw error text, for example
				// 'Something went wrong ' followed by the exception string.
				errorMessage.Value = "Something went wrong " + err.ToString ();
				Fsm.Event(failureEvent);
		}
}
