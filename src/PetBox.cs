using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Display data for a box. Order is read from the "order" field.
/// </summary>
public class PetBoxInfo
{
    [JsonProperty(PropertyName = "name")]
    public string Name;

    [JsonProperty(PropertyName = "order")]
    public int Order;
}


/// <summary>
/// A box of pets as stored in JSON. PetIdList starts empty, so a missing "list" leaves it empty
/// instead of null.
/// </summary>
public class PetBox
{
    [JsonProperty(PropertyName = "meta")]
    public PetBoxInfo BoxMeta;

    /// <summary>
    /// ordered set of pet ids this box contains
    /// </summary>
    [JsonProperty(PropertyName = "list")]
    public List<int> PetIdList = new List<int>();

}
