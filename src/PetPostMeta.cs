/*
 * Maps a post's JSON fields obj, target, time and userId. Key parses Target with int.Parse, so a
 * non-numeric target throws, and StringKey writes Timestamp as text under the name key.
 */
using Newtonsoft.Json;

public class PetPostMeta : IFetchDataKey
{

    [JsonProperty(PropertyName = "obj")]
    public string JsonObject;
    [JsonProperty(PropertyName = "target")]
    public string Target;

    [JsonProperty(PropertyName = "time")]
    public long Timestamp;
    [JsonProperty(PropertyName = "userId")]
    public string UserId;

    public int Key
    {
        get
        {
            return int.Parse(Target);
        }
    }

    [JsonProperty(PropertyName = "key")]
    public string StringKey
    {
        get
        {
            return Timestamp.ToString();
        }
    }
}
