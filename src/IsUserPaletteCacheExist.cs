/*
 * Checks whether the user palette cache exists by creating a UserPaletteCache and calling isExist,
 * then sends cacheExistEvent or cacheNotExistEvent to the state machine.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class IsUserPaletteCacheExist : FsmStateAction
{
	public FsmEvent cacheExistEvent;
	public FsmEvent cacheNotExistEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{
		checkFile ();
	}



	void checkFile()
	{
		try
		{
			UserPaletteCache file = new UserPaletteCache ();
			if (file.isExist())
			{
				OnFileExist ();
			}
			else
			{
				OnFailure(string.Empty);
			}
		}
		catch (Exception e)
		{
			// Any exception thrown while checking is logged and handled like an absent cache,
			// leading to cacheNotExistEvent.
			OnFailure (e.ToString());
		}
	}


	void OnFileExist()
	{
		Debug.Log ("IsUserPaletteCacheExists::OnFileExist");

		Fsm.Event (cacheExistEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("IsUserPaletteCacheExists::OnFailure " + err);

		Fsm.Event (cacheNotExistEvent);
	}
}
