/*
 * Looks up the email stored for a username. The users node is queried on the lower-cased
 * usernameToLower field, which makes the match case-insensitive. The first match's email is
 * written to the email variable before the found event fires.
 */
using UnityEngine;
using Firebase.Auth;
using Firebase.Database;
using System;
using Firebase.Storage;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class FindUsernameByUsername : FsmStateAction
	{
        [Tooltip("username for the account.")]
        public FsmString username;

		[Tooltip("Email")]
		[UIHint(UIHint.Variable)]
		public FsmString email;

		public FsmEvent emailFoundEvent;

		public FsmEvent failureEvent;

		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;

		public override void OnEnter()
		{
			checkEmail();
		}

        void checkEmail()
        {
			FirebaseDatabase.DefaultInstance.GetReference("users")
                .OrderByChild("usernameToLower")
                .EqualTo(username.Value.ToLower())
                .GetValueAsync().ContinueWith(task => MainThread.Run(() => {
                if (task.IsFaulted) {
                        OnFailure(task.Exception.ToString());
                }
                else if (task.IsCompletedSuccessfully) {
                    DataSnapshot snapshot = task.Result;
                    if(snapshot.Value != null)
                    {
                        // Only the first matching user is used; break stops after it even if
                        // several users share the name.
                        foreach (DataSnapshot childSnapshot in snapshot.Children)
                        {
							string em = childSnapshot.Child("email").Value.ToString();
							OnEmailFound(em);
                            break;
                        }
                    }
                    else
                    {
						OnFailure(string.Empty);
					}
				}
                else {
						OnFailure("Operation was canceled");
				}
			}));
		}

		void OnEmailFound(string em)
		{
			email.Value = em;

			Fsm.Event(emailFoundEvent);
		}

		void OnFailure(string err)
		{
			Debug.Log("FindUsernameByUsername::OnFailure " + err.ToString());

			// Every failure, including no match or a read fault, shows the same generic message,
			// while the detail goes only to the log.
			errorMessage.Value = "Invalid user or password.";

			Fsm.Event(failureEvent);
		}
	}
}
