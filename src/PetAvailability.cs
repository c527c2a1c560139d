/*
 * Records whether a pet is deleted, keyed by pet id through IFetchDataKey. Key and StringKey are
 * kept out of JSON, and both stored values are set only by the public constructor.
 */
using Newtonsoft.Json;

public class PetAvailability : IFetchDataKey
{
    private PetAvailability()
    { }

    public PetAvailability(int petID, bool isPetDeleted)
    {
        IsPetDeleted = isPetDeleted;
        PetId = petID;
    }

    [JsonIgnore]
    public int Key
    {
        get
        {
            return PetId;
        }
    }

    [JsonIgnore]
    public string StringKey
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// is pet deleted?
    /// </summary>
    public bool IsPetDeleted
    {
        get;
        private set;
    }
    /// <summary>
    /// pet id
    /// </summary>
    public int PetId
    {
        get;
        private set;
    }
}
