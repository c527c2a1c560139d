/*
 * Fetches a user's palettes from the Firebase Realtime Database under "user-palettes/<userId>" and
 * rebuilds GameDataStore.palettes from them. OnEnter finds the GameDataStore on the scene's
 * FirebaseManager, then getGameData clears the store and starts an asynchronous read. Parsing and
 * the FSM event happen in the continuation, after OnEnter has returned. Each palette child becomes
 * a UserPaletteDict holding its count, max, colors and draft pixel lists, and the state ends with
 * dataFoundEvent or failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class GetUserPalettes : FsmStateAction
{
	private GameDataStore gameDataStore;

	public FsmString userId;

	public FsmEvent dataFoundEvent;
	public FsmEvent failureEvent;

	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{
		FirebaseManager fbManager = UnityEngine.Object.FindObjectOfType (typeof(FirebaseManager)) as FirebaseManager;
		gameDataStore = fbManager.GetComponent<GameDataStore> ();

		getGameData ();
	}


	void getGameData()
	{
		// This try only covers starting the request; the continuation runs later and is outside
		// it.
		try
		{	
			// Cleared before the request starts, so the list stays empty while the read is pending
			// and after any failure.
			gameDataStore.palettes.Clear();

			// The task finishes on a worker thread; the store is filled and the FSM event is fired
			// on Unity's main thread.
			FirebaseDatabase.DefaultInstance.GetReference("user-palettes/" + userId.Value).GetValueAsync().ContinueWith(task => MainThread.Run(() => {
				if (task.IsFaulted) 
				{
					OnFailure(task.Exception.ToString());
				}
				else if (task.IsCompletedSuccessfully) 
				{
					DataSnapshot snapshot = task.Result;

					// A null value means nothing is stored at the path, which is reported as a
					// failure with an empty message rather than as an empty result.
					if (snapshot.Value != null)
					{
						foreach (DataSnapshot paletteSnapshot in snapshot.Children) 
						{	
							UserPaletteDict newDict = new UserPaletteDict();
							newDict.key = paletteSnapshot.Key.ToString();
							newDict.count = Convert.ToInt32(paletteSnapshot.Child("count").Value.ToString());
							newDict.max = Convert.ToInt32(paletteSnapshot.Child("max").Value.ToString());
							string colors = string.Empty;
							if (paletteSnapshot.Child("colors") != null && paletteSnapshot.Child("colors").Value != null)
							{
								colors = paletteSnapshot.Child("colors").Value.ToString();
								// Colors are stored as "R,G,B" entries separated by ';', each
								// channel 0-255, so "255,0,51" becomes Color(1, 0, 0.2).
								string[] colorItems = colors.Split(';');
								foreach (string colorItem in colorItems)
								{
									string[] rgb = colorItem.Split(',');
									int R = Convert.ToInt32(rgb[0]);
									int G = Convert.ToInt32(rgb[1]);
									int B = Convert.ToInt32(rgb[2]);
									newDict.colors.Add(new Color(R/255f, G/255f, B/255f) );
								}
							}

							if (paletteSnapshot.Child("drafts") != null && paletteSnapshot.Child("drafts").Value != null)
							{
								DataSnapshot draftKeys = paletteSnapshot.Child("drafts");
								foreach (DataSnapshot draftKey in draftKeys.Children) 
								{
									if (draftKey != null && draftKey.Value != null)
									{
										// A draft with no pixels value is dropped entirely.
										if (draftKey.Child("pixels") != null && draftKey.Child("pixels").Value != null)
										{
											UserPaletteDraftPixels draftDict = new UserPaletteDraftPixels();
											draftDict.draftKey = draftKey.Key;
											draftDict.paletteKey = newDict.key;

											string drafts = draftKey.Child("pixels").Value.ToString();
											// Blank or whitespace-only entries are skipped, so
											// "a;b;" yields two pixel keys.
											string[] draftKeyArray = drafts.Split(';');
											foreach (string colorkey in draftKeyArray)
											{
												if (colorkey.Trim().Equals(string.Empty))
													continue;

												draftDict.pixels.Add(colorkey);
											}
											newDict.draftPixels.Add(draftDict);
										}
									}
								}
							}

							gameDataStore.palettes.Add(newDict);
						}

						OnDataFound();
					}
					else
					{
						OnFailure(string.Empty);
					}
				}
				else 
				{
					OnFailure("Operation was canceled");
				}
			}));
		}
		catch (Exception e)
		{
			OnFailure (e.ToString());
		}
	}


	void OnDataFound()
	{
		Debug.Log ("GetUserPalettes::OnDataFound");
		Fsm.Event (dataFoundEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("GetUserPalettes::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
