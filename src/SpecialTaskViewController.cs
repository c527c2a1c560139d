/*
 * Keeps one instance alive across scene loads and sends the game to the splash scene when the
 * server reports maintenance; Set must be called to start listening.
 */
using UnityEngine;

public class SpecialTaskViewController : ViewController
{
    public void Set()
    {
        var specialTaskMgr = Object.FindObjectOfType<SpecialTaskViewController>();
        // Only the instance that FindObjectOfType returns subscribes; any other instance returns
        // here.
        if(specialTaskMgr.gameObject != gameObject) { return; }
        Object.DontDestroyOnLoad(this);

        SettingMgr.Instance.KeepSyncServerStatus(OnServerStatusChange);

    }

    void OnServerStatusChange(SettingMgr.ServerStatus serverStatus)
    {
        if(serverStatus.ServerOnlineStatus == SettingMgr.ServerStatus.OnlineStatus.Maintenance)
        {
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Assets/Resources/Scenes/0SplashScene.unity", UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
    }
}
