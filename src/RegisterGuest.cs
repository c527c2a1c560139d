/*
 * Creates a guest account in stages: an anonymous Firebase sign-in, then one multi-path database
 * write that sets up the guest's name, bank and starter palette. Each stage runs in a continuation
 * passed to MainThread.Run and calls the next only on success, so the order is sign-in,
 * OnAuthUserCreated, createDbUser, OnDbUserCreated. authUser is set by the first stage and read by
 * every later one. Any cancel or fault ends in failureEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase.Auth;
using Firebase.Database;


[ActionCategory("Teltetra Firebase")]
public class RegisterGuest : FsmStateAction
{
		[UIHint(UIHint.Variable), Tooltip("User Id")]
		public FsmString userId;
		[UIHint (UIHint.Variable)]
		public FsmString username;
		private string usernameKey;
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
				auth.SignInAnonymouslyAsync().ContinueWith(task => MainThread.Run(() => {
						if (task.IsCanceled) {
								Debug.LogError("SignInAnonymouslyAsync was canceled.");
								OnFailure("Operation was canceled");
								return;
						}
						if (task.IsFaulted) {
								Debug.LogError("SignInAnonymouslyAsync encountered an error: " + task.Exception);
								OnFailure(task.Exception.ToString());
								return;
						}

						// authUser must be set here before OnAuthUserCreated, because createDbUser
						// builds every database path from its UserId.
						authUser = task.Result;
						DBUserMgr.Instance.UserIdSet(authUser.UserId);
						OnAuthUserCreated();
				}));
		}

		private void OnAuthUserCreated () {
				Debug.Log("RegisterGuest::OnAuthUserCreated");
				Debug.LogFormat("Firebase user created successfully: {0} ({1})", authUser.DisplayName, authUser.UserId);
				
				createDbUser();
		}


		private void createDbUser() {
				// Push() only generates a new unique key and writes nothing here. Its first six
				// characters become the guest name; for example, a key starting with 'AbC12x'
				// gives 'guestAbC12x'.
				string userKey = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Push().Key;
				string usernameDigit = userKey.Substring(0, 6);
				usernameKey = "guest"+ usernameDigit;

				Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
				//Have to update multi pathes at the same time
				childUpdates["/users/" + authUser.UserId +"/username"] = usernameKey;
				// The usernames entry maps the name back to the user id, the reverse of the users
				// entry above.
				childUpdates["/usernames/" + usernameKey ] = authUser.UserId;
				// A new guest starts with 0 gems and 50 coins.
				childUpdates["/bank/" + authUser.UserId + "/gems"] = 0;
				childUpdates["/bank/" + authUser.UserId + "/coins"] = 50;
				// The colors are RGB triples separated by semicolons, five colors in all. The
				// palette key comes from GameConfig.freePaletteKey.
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/colors"] = "255,255,255;174,174,174;136,136,136;12,160,128;125,200,185";
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/count"] = -99999;
				childUpdates["/user-palettes/" + authUser.UserId + "/" + GameConfig.freePaletteKey+ "/max"] = -99999;
				childUpdates["/user-colors/" + authUser.UserId + "/recent"] = GameConfig.freePaletteKey+ ",12,160,128";
				
				// UpdateChildrenAsync applies all these paths together in one write, so a failure
				// leaves none of them set.
				FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(childUpdates).ContinueWith(task => MainThread.Run(() => {
						if (task.IsFaulted) {
								OnFailure(task.Exception.ToString());
						} else if (task.IsCompletedSuccessfully) {
								DBUserMgr dbUser = DBUserMgr.Instance;
								dbUser.UserIdSet(authUser.UserId);
								// The local balances are set to the same 50 coins and 0 gems just
								// written, which keeps them in step with the database.
								dbUser.UpdateCoinGem(50, 0);
								OnDbUserCreated();
						} else {
								OnFailure("Operation was canceled");
						}
				}));
		}
		
		private void OnDbUserCreated () {
				Debug.Log("RegisterGuest::OnDbUserCreated");
				userId.Value = authUser.UserId;
				username.Value = usernameKey;
				Fsm.Event(userCreatedEvent);
		}

		private void OnCancel () {
				Debug.Log("RegisterGuest::OnCancel");
				errorMessage.Value = "User cancelled";
				Fsm.Event(failureEvent);
		}
		
		private void OnFailure (string err) {
				Debug.Log("RegisterGuest::OnFailure "+ err.ToString());
				// Every failure, from the sign-in or from the database write, shows this same
				// message.
				errorMessage.Value = "Username is not available";
				Fsm.Event(failureEvent);
		}
}
