/*
 * Downloads an image at Start with UnityWebRequest, builds a sprite from it on this object's Image
 * and sizes the RectTransform to 64 by 64; OnDestroy stops the download.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WWWDl : MonoBehaviour
{
    private string url = "https://firebasestorage.googleapis.com/v0/b/example-project.appspot.com/o/images%2Fexample-image.png?alt=media&token=YOUR_STORAGE_TOKEN";

    private IEnumerator DlCoroutine()
    {
        while (!Caching.ready)
            yield return null;
        int size = 64;
        WWW www = new WWW(url);
        yield return www;
        Texture2D tex = www.texture;
        tex.filterMode = FilterMode.Point;
        Image img = GetComponent<Image>();
        img.sprite = Sprite.Create(tex,new Rect(0,0,tex.width,tex.height),new Vector2(0.5f,0.5f));
        RectTransform rect = GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(size,size);
    }

    /// <summary>
    /// This is the loader that Start runs. Network and HTTP errors are logged; a finished download
    /// builds the sprite.
    /// </summary>
    private IEnumerator DlAndCacheCoroutine()
    {
        var downloadHandler = new UnityEngine.Networking.DownloadHandlerTexture();

        using (var request = UnityEngine.Networking.UnityWebRequest.Get(url))
         {
            request.downloadHandler = downloadHandler;
            // Send yields until the request ends, and the texture is read from the handler before
            // the using block disposes the request.
            yield return request.Send();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
            }
            else
            {
                int size = 64;
                Texture2D tex = downloadHandler.texture;
                // Point filtering keeps pixel edges sharp when the texture is scaled.
                tex.filterMode = FilterMode.Point;
                Image img = GetComponent<Image>();
                // The sprite spans the whole texture with its pivot at the centre, and the fixed
                // 64 by 64 size scales it whatever its pixel dimensions.
                img.sprite = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f,0.5f));
                RectTransform rect = GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(size,size);
            }
        }

    }

    void Start()
    {
        StartCoroutine("DlAndCacheCoroutine");
    }

    private void OnDestroy()
    {
        // Stops the download coroutine that Start started by name.
        StopAllCoroutines();
    }
}
