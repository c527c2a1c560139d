/*
 * Loads one of a user's drafts from the realtime database and hands it to the editor. The draft's
 * base, name and size are read directly. Each layer string is split on commas into integers and
 * the palette into strings, and makeSprite is called once all layers are filled. The finished
 * UserDraftDict is stored on EditorContext before the data-found event fires; a missing draft, a
 * read fault, a cancel or a malformed draft raises the failure event instead.
 */
using UnityEngine;
using Firebase.Database;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class EditUserDraft : FsmStateAction
	{
		// gameDataStore
		GameDataStore gameDataStore;
		EditorContext editorContext;
		
		public FsmString userId;
		
		public FsmString draftId;

		public FsmEvent dataFoundEvent;
		
		public FsmEvent failureEvent;
		
		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;
		
		// OnEnter
		public override void OnEnter()
		{
			FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
			gameDataStore = firebaseManager.GetComponent<GameDataStore>();
			editorContext = firebaseManager.GetComponent<EditorContext>();
	
			getGameData();
		}
		
		void getGameData()
		{
			try
			{
				// The cached draft list is emptied first, even when the load later fails.
				gameDataStore.drafts.Clear();

				Debug.Log("EditUserDraft::user - drafts / " + userId.Value + " / " + draftId.Value);
				
				// Reads only the node user-drafts/<userId>/<draftId>, not the user's whole draft
				// list.
				FirebaseDatabase.DefaultInstance.GetReference("user-drafts/" + userId.Value + "/" + draftId.Value)
					.GetValueAsync().ContinueWith(task => MainThread.Run(() =>
					{
						if(task.IsFaulted)
						{
							OnFailure(task.Exception.ToString());
						}
						else if (task.IsCompletedSuccessfully)
						{
							DataSnapshot snapshot = task.Result;
							// A null value means nothing is stored at that path, which is reported
							// as a failure with an empty message.
							if(snapshot.Value != null)
							{
								try
								{
								UserDraftDict userDraftDict = new UserDraftDict();

								userDraftDict.key = snapshot.Key.ToString();
								userDraftDict.baseId = snapshot.Child("base").Value.ToString();
								userDraftDict.name = snapshot.Child("name").Value.ToString();
								// Size goes through its string form, so a stored whole number like
								// 32 converts, while a fractional one throws.
								userDraftDict.size = Convert.ToInt32(snapshot.Child("size").Value.ToString());
								
								// The seven integer layer lists are emptied so they hold only what
								// is parsed below.
								userDraftDict.layerBase.Clear();
								userDraftDict.layerOutline.Clear();
								userDraftDict.layerEyes.Clear();
								userDraftDict.layerMain.Clear();
								userDraftDict.layerShadow.Clear();
								userDraftDict.layerPattern1.Clear();
								userDraftDict.layerPattern2.Clear();

                                string layer0Base = string.Empty;
								// Each layer is optional, and an absent one leaves its list empty.
								// A present one like "3,0,7" becomes 3, 0 and 7. An empty string
								// splits into one empty item that Convert.ToInt32 rejects, so the
								// whole load fails.
								if(snapshot.Child("layer0-base") != null && snapshot.Child("layer0-base").Value != null)
								{
									layer0Base = snapshot.Child("layer0-base").Value.ToString();
									string[] items = layer0Base.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerBase.Add(Convert.ToInt32(item));
									}
								}


                                string layer0Outline = string.Empty;
								if(snapshot.Child("layer0-outline") != null && snapshot.Child("layer0-outline").Value != null)
								{
									layer0Outline = snapshot.Child("layer0-outline").Value.ToString();
									string[] items = layer0Outline.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerOutline.Add(Convert.ToInt32(item));
									}
								}


                                string layer1Eyes = string.Empty;
								if(snapshot.Child("layer1-eyes") != null && snapshot.Child("layer1-eyes").Value != null)
								{
									layer1Eyes = snapshot.Child("layer1-eyes").Value.ToString();
									string[] items = layer1Eyes.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerEyes.Add(Convert.ToInt32(item));
									}
								}


                                string layer1Main = string.Empty;
								if(snapshot.Child("layer1-main") != null && snapshot.Child("layer1-main").Value != null)
								{
									layer1Main = snapshot.Child("layer1-main").Value.ToString();
									string[] items = layer1Main.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerMain.Add(Convert.ToInt32(item));
									}
								}


                                string layer1Shadow = string.Empty;
								if(snapshot.Child("layer1-shadow") != null && snapshot.Child("layer1-shadow").Value != null)
								{
									layer1Shadow = snapshot.Child("layer1-shadow").Value.ToString();
									string[] items = layer1Shadow.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerShadow.Add(Convert.ToInt32(item));
									}
								}


                                string layer2Pattern1 = string.Empty;
								if(snapshot.Child("layer2-pattern1") != null && snapshot.Child("layer2-pattern1").Value != null)
								{
									layer2Pattern1 = snapshot.Child("layer2-pattern1").Value.ToString();
									string[] items = layer2Pattern1.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerPattern1.Add(Convert.ToInt32(item));
									}
								}


                                string layer2Pattern2 = string.Empty;
								if(snapshot.Child("layer2-pattern2") != null && snapshot.Child("layer2-pattern2").Value != null)
								{
									layer2Pattern2 = snapshot.Child("layer2-pattern2").Value.ToString();
									string[] items = layer2Pattern2.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerPattern2.Add(Convert.ToInt32(item));
									}
								}

								string layerPalette = string.Empty;
								if(snapshot.Child("layer-palette") != null && snapshot.Child("layer-palette").Value != null)
								{
									layerPalette = snapshot.Child("layer-palette").Value.ToString();
									// Palette items stay strings with no conversion, so any text
									// between the commas is accepted.
									string[] items = layerPalette.Split(',');
									
									foreach (string item in items)
									{
										userDraftDict.layerPalette.Add(item);
									}
								}

								// Called once all layer lists are filled; any exception from it
								// also ends in the failure event.
								userDraftDict.makeSprite();
								
								// Set before OnDataFound so states entered on the data-found event
								// see the loaded draft.
								editorContext.userDraftDict = userDraftDict;

								OnDataFound();
								}
								catch(Exception e)
								{
									// A draft lacking base, name or size, or with a layer that is not numbers
									OnFailure(e.ToString());
								}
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
			catch(Exception e)
			{
				// Catches exceptions thrown while clearing the list or starting the read; parsing
				// errors are caught by the inner try instead.
				OnFailure(e.ToString());
			}
		}
		
		void OnDataFound()
		{
			Debug.Log("EditUserDrafts::OnDataFound");
			Fsm.Event(dataFoundEvent);
		}
		
		void OnFailure(string err)
		{
			// errorMessage is left unchanged here; only the log receives err.
			Debug.Log("EditUserDrafts::OnFailure " + err.ToString());
			Fsm.Event(failureEvent);
		}
	}
}
