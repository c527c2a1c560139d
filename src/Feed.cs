// Classes of the feed, notifications, comments and trade view.
using System.Collections.Generic;

/// <summary>
/// The kind of a player's notification, stored with it as a number.
/// </summary>
public enum eUserNotificationMessageType
{
}

/// <summary>
/// A comment as commentRecords.json keeps it: its replies by key, with a messageCounter entry beside
/// them.
/// </summary>
public class Comment
{
	public Dictionary<string, object> AllReplyComment;
}

/// <summary>
/// A cell of the trade grid: the pet of that owner, or an empty cell when there is none.
/// </summary>
public class TradePetView : PetView
{
	public void SetPet(PetInfo pet, string ownerId, bool editMode)
	{
		if (pet == null)
		{
			Pet = null;
			PetName.text = string.Empty;
			ImagePet.sprite = null;
			return;
		}
		SetPet(pet);
	}
}
