using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Something fetched in pages: its number key and its text key.
/// </summary>
public interface IFetchDataKey
{
	int Key { get; }
	string StringKey { get; }
}

public enum ePostType
{
	NewPet,
	Post,
}

public static class Utility
{
	/// <summary>
	/// 1970-01-01 UTC, from which the database's times count milliseconds.
	/// </summary>
	public static readonly DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Adds a property to a JSON object that the database replaces with its own time when it
	/// stores it.
	/// </summary>
	public static string JsonInsertFirebaseTimestamp(string propertyName, string json)
	{
		JObject jObject = JObject.Parse(json);
		jObject[propertyName] = new JObject(new JProperty(".sv", "timestamp"));
		return jObject.ToString();
	}
}
