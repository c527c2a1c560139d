// Stand-in for the ad SDK wrapper: there is no rewarded video here, so none is ever available and
// showing one answers not completed.
using System;

public class Advertisements
{
	static readonly Advertisements instance = new Advertisements();

	public static Advertisements Instance { get { return instance; } }

	public bool IsRewardVideoAvailable() { return false; }

	/// <summary>Answers (completed, advertiser) = (false, "none") at once.</summary>
	public void ShowRewardedVideo(Action<bool, string> onFinish)
	{
		if (onFinish != null) onFinish(false, "none");
	}
}
