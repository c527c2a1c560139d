
/// <summary>
/// Scene info that carries the current contest stage and, optionally, contest metadata into the
/// contest scene.
/// </summary>
public class PetContestScene : SceneInfo
{
    public Contest.eContestStages CurrentStage;

    public UserNotification.ContestMeta ContestMeta;

    public PetContestScene()
    {
    }

    public PetContestScene(UserNotification.ContestMeta contestMeta)
    {
        this.ContestMeta = contestMeta;
    }
}
