using System.Collections.Generic;

using Newtonsoft.Json;


// 追隨關係名單
public class FriendList
{
    // 追隨者
    [JsonProperty(PropertyName = "followers")]
    public Dictionary<string, long> Followers = new Dictionary<string, long>();

    // 正在追隨
    [JsonProperty(PropertyName = "following")]
    public Dictionary<string, long> Following = new Dictionary<string, long>();

    // 建構子
    public FriendList() { }
}
