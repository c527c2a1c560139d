using UnityEngine;
using HutongGames.PlayMaker;
using Firebase.Database;
using System.Collections.Generic;
using Firebase;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Reads every pixel of a UI Image's sprite texture into a local list and logs it; the list is not
/// kept.
/// </summary>
[ActionCategoryAttribute("Teltetra Firebase")]
public class GetImageData : FsmStateAction
{   
    public FsmGameObject gameObjectWithImage;
   
    public FsmEvent dataFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;
    

    public override void OnEnter()
    {
        this.getData();
    }

    private void getData()
    {
        Image img = gameObjectWithImage.Value.GetComponent<Image>();

        // get sprite of the image,
        // the image must be set to Texture type: Sprite (2D and UI)
        Sprite sp = img.sprite;

        // get texture of the sprite
        Texture2D tex = sp.texture;

        // iterate every pixel in the picture
        List<Color> colorList = new List<Color>();
        // GetPixel takes x then y: i walks the rows, j the columns.
        for (int i = 0; i < tex.height; i++)
        {
            for (int j = 0; j < tex.width; j++)
            {
                Color cl = tex.GetPixel(j, i);
                colorList.Add(cl);
                // Writes one log line per pixel; a 64x64 texture gives 4096 lines.
                Debug.Log("i:" + i + ", j: " + j + ", r:" + cl.r * 255 + ", g:" + cl.g * 255 + ", b:" + cl.b * 255);
            }
        }

        OnDataFound();
    }

    private void OnDataFound()
    {       
        Debug.Log("GetImageData::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetImageData::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
