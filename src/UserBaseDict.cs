using System;

/// <summary>
/// How many of one shop base (by key) the player owns, as stored under user-bases/&lt;uid&gt;.
/// </summary>
[Serializable]
public class UserBaseDict
{
	public string key;
	public int count;
}
