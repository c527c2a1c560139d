using System;
using System.Collections.Generic;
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

public enum TimeSpanFormat
{
	ThreeLargestUnit,
}

public static class Utility
{
	/// <summary>
	/// 1970-01-01 UTC, from which the database's times count milliseconds.
	/// </summary>
	public static readonly DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// A number the database holds as an int, 0 when there is none.
	/// </summary>
	public static int ReadInt(object value)
	{
		return value == null ? 0 : Convert.ToInt32(value);
	}

	/// <summary>
	/// The time span in words: with ThreeLargestUnit, its three largest units that are not zero,
	/// such as "1 day 2 hours 3 minutes" ("0 seconds" for none).
	/// </summary>
	public static string FormatTimeSpan(TimeSpan span, TimeSpanFormat format)
	{
		long[] values = { span.Days, span.Hours, span.Minutes, span.Seconds };
		string[] units = { "day", "hour", "minute", "second" };
		List<string> parts = new List<string>();
		for (int i = 0; i < values.Length && parts.Count < 3; i++)
		{
			if (values[i] > 0)
			{
				parts.Add(values[i] + " " + units[i] + (values[i] == 1 ? string.Empty : "s"));
			}
		}
		return parts.Count == 0 ? "0 seconds" : string.Join(" ", parts);
	}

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
