/*
 * ContestSetting holds one contest's configuration as deserialized JSON: its name, entry costs,
 * required pet star, two phase durations in seconds, and a key into SettingMgr's reward lists.
 * GetRewardSetting resolves that key.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Firebase.Database;


// 比賽設定用
public class ContestSetting
{
    [JsonProperty(PropertyName = "key")]
    public string Key;

    /// <summary>
    /// An empty or unknown key makes GetRewardSetting return six default rewards.
    /// </summary>
    [JsonProperty(PropertyName = "reward")]
    public string RewardKey;

    [JsonProperty(PropertyName = "name")]
    public string ContestName;

    [JsonProperty(PropertyName = "coins")]
    public int RequiredCoins;

    [JsonProperty(PropertyName = "gems")]
    public int RequiredGems;

    [JsonProperty(PropertyName = "petStar")]
    public int RequiredStar;

    // 開始投票時間 = 比賽開始時間 + TimeEntering(秒)
    [JsonProperty(PropertyName = "timeEntering")]
    public int TimeEntering;

    // 結束投票時間 = 開始投票時間 + TimeVoting(秒)
    [JsonProperty(PropertyName = "timeVoting")]
    public int TimeVoting;

    // 建構子
    public ContestSetting() { }

    // 取得設定資料
    public List<ContestReward> GetRewardSetting()
    {
        // With no reward setting, each of the six places gets nothing.
        if (string.IsNullOrEmpty(RewardKey) || !SettingMgr.Instance.ContestRewards.ContainsKey(RewardKey))
            return Enumerable.Repeat(new ContestReward(), 6).ToList();

        // Enumerable.Repeat puts one shared ContestReward instance in all six default slots. This
        // line returns the list stored in SettingMgr itself, so changes callers make to it persist
        // there.
        return SettingMgr.Instance.ContestRewards[RewardKey];
    }
}
