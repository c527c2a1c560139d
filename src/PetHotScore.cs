/*
 * Pairs a pet id with a float score. Key returns the id and StringKey returns the score through
 * float.ToString, which follows the current culture; both are kept out of JSON.
 */
using Newtonsoft.Json;

public class PetHotScore : IFetchDataKey
{
    private PetHotScore()
    { }

    public PetHotScore(int petID, float score)
    {
        Score = score;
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
            return Score.ToString();
        }
    }

    public float Score
    {
        get;
        private set;
    }

    public int PetId
    {
        get;
        private set;
    }
}
