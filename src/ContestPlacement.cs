// 比賽結果,用於做成比賽獎勵時使用
public class ContestPlacement
{
    // 寵物Id
    public int PetId = -1;

    // 排位
    public int Placement = -1;

    // 得票數
    public int VoteCount = -1;


    // 建構子
    public ContestPlacement(int petId, int placement, int voteCount)
    {
        // Values are stored as given; placement isn't checked against vote count or other entries.
        PetId = petId;
        Placement = placement;
        VoteCount = voteCount;
    }
}
