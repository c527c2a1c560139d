using Newtonsoft.Json;


// 比賽獎勵設定
public class ContestReward
{
    // 獲得的金幣
    [JsonProperty(PropertyName = "coins")]
    public long Coins;

    // 獲得的鑽石
    [JsonProperty(PropertyName = "gems")]
    public long Gems;

    // 獲得的展示積點
    [JsonProperty(PropertyName = "points")]
    public long ShowPoints;

    // 代表可以獲得該獎勵的排序範圍
    [JsonProperty(PropertyName = "range")]
    public long PlacementRange;

    // 建構子
    public ContestReward() { }
}
