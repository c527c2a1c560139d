/*
 * A popup view keeps a close callback handed down by its caller; when its X button is clicked, it
 * invokes that callback and then unloads its own scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserPetzShopPopupViewController : ViewController
{
    public Button buttX;

    System.Action closeScene;

    private void Start()
    {
        buttX.onClick.AddListener(closePetzShop);
    }

    private void Update()
    {
        
    }

    public override void PassDownObject(object[] receiveObjects)
    {
        if (receiveObjects.Length == 0)
        {
            return;
        }

        for (int i = 0; i < receiveObjects.Length; ++i)
        {
            if (receiveObjects[i] == null)
            {
                continue;
            }

            // If several actions are passed, the last non-null one wins.
            if(receiveObjects[i] is System.Action)
            {
                closeScene = (System.Action)receiveObjects[i];
            }
            
        }
    }

    void closePetzShop()
    {
        // With no callback passed, the popup still unloads itself.
        if(closeScene!=null)
        {           
            closeScene.Invoke();
        }
        UnloadSelfScene();
    }
}
