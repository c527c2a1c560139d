using System.Collections.Generic;

public class LoadingScene : SceneInfo
{
    public List<ILoadingContract> Contracts;

    /// <summary>
    /// once finish loading, go ahead to load this scene directly
    /// </summary>
    public eScene NextScene;

    // these objects will be passed to the next scene via sceneinfo mgr
    public object[] Object2BeSend;


    public LoadingScene(List<ILoadingContract> contracts)
    {
        this.Contracts = contracts;
    }

    /// <summary>
    /// Wraps a single contract in a one-item list, so Contracts is never null through this
    /// constructor.
    /// </summary>
    public LoadingScene(ILoadingContract contract)
    {
        this.Contracts = new List<ILoadingContract>() { contract };

    }

    /// <summary>
    /// do change scene for user after finish loading those files
    /// </summary>
    public LoadingScene LoadSceneAfterFinish(eScene scene)
    {
        this.NextScene = scene;
        return this;
    }

    /// <summary>
    /// Called with no arguments, this stores an empty array rather than null.
    /// </summary>
    public LoadingScene DataPassDown2NextScene(params object[] obj)
    {
        this.Object2BeSend = obj;
        return this;
    }
}
