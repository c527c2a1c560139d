/*
 * A PlayMaker action that checks Firebase sign-in on entering its state and keeps listening until
 * the state exits. It sends the auth event while a user is signed in and the failure event
 * otherwise.
 */
using System;
using UnityEngine;
using Firebase.Auth;
using HutongGames.PlayMaker;

[ActionCategory("Teltetra Firebase")]
public class UserIsAuth : FsmStateAction {
  
  public FsmEvent userAuthEvent;
  public FsmEvent failureEvent;

  public FsmString userId;

  [UIHint(UIHint.Variable)]
  public FsmString errorMessage;
  [UIHint(UIHint.Variable)]
  public FsmInt errorCode;

  Firebase.Auth.FirebaseAuth auth;
  Firebase.Auth.FirebaseUser user;

  public override void OnEnter() {
    this.checkAuth();
  }

  private void checkAuth() {
    auth = FirebaseAuth.DefaultInstance;
    // The handler listens while the state is active; OnExit removes it.
    auth.StateChanged += AuthStateChanged;
    // Checks the current state at once instead of waiting for a change.
    AuthStateChanged(this, null);
  }

  private void AuthStateChanged(object sender, System.EventArgs eventArgs) {
    // On first entry user is null, so a signed-in user sets userId and fires the auth event, while
    // no user fails; a later sign-out fails and leaves the old user stored because of the early
    // return.
    if (auth.CurrentUser != this.user) {
      bool signedIn = this.user != auth.CurrentUser && auth.CurrentUser != null;
      if (!signedIn && this.user != null) {
        OnFailure(string.Empty);
        return;
      }
      this.user = auth.CurrentUser;
      if (signedIn) {
        userId.Value = user.UserId;

        DBUserMgr.Instance.UserIdSet(auth.CurrentUser.UserId);
        this.OnAuthUserLoggedIn();
      }
    } else if (auth.CurrentUser != null) {
      // Entered again while the same user is still signed in.
      this.OnAuthUserLoggedIn();
    } else {
      OnFailure(string.Empty);
    }
  }

  public override void OnExit() {
    auth.StateChanged -= AuthStateChanged;
  }

  private void OnAuthUserLoggedIn() {
    Debug.Log("UserIsAuth::OnAuthUserLoggedIn");
    Fsm.Event(this.userAuthEvent);
  }

  private void OnFailure(string err) {
    Debug.Log("UserIsAuth::OnFailure " + err.ToString());
    errorMessage.Value = err.ToString();
    Fsm.Event(this.failureEvent);
  }
}
