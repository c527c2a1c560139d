using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The signed-in player's data as the scene holds it, on the FirebaseManager object: balances, owned
/// palettes and bases, drafts, and the recent colours with the newest first.
/// </summary>
public class GameDataStore : MonoBehaviour
{
	public int gems;
	public int coins;

	public List<UserPaletteDict> palettes = new List<UserPaletteDict>();
	public List<UserBaseDict> bases = new List<UserBaseDict>();
	public List<UserDraftDict> drafts = new List<UserDraftDict>();
	public LinkedList<RecentColorDict> recentColors = new LinkedList<RecentColorDict>();

	/// <summary>
	/// The player's entry for that palette key, or null when the player's data does not hold it.
	/// </summary>
	public UserPaletteDict isPaletteUserOwned(string key)
	{
		foreach (UserPaletteDict palette in palettes)
		{
			if (palette.key == key)
			{
				return palette;
			}
		}
		return null;
	}

	/// <summary>
	/// The player's entry for that base key, or null when the player's data does not hold it.
	/// </summary>
	public UserBaseDict isBaseUserOwned(string key)
	{
		foreach (UserBaseDict userBase in bases)
		{
			if (userBase.key == key)
			{
				return userBase;
			}
		}
		return null;
	}
}
