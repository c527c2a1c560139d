/*
 * Downloads an image from a URL into a sprite on the linked Image, sized to 64 units square, then
 * enables the image and any linked toggle. StartDownload stores the URL and starts the
 * UnityWebRequest coroutine, and OnDestroy stops coroutines still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class FirebaseImage : MonoBehaviour
{
    public Image img;
    public Toggle toggle;
    private string url;

    IEnumerator DlCoroutine()
    {
        while (!Caching.ready)
        {
            yield return null;
        }

        int size = 64;

        WWW www = new WWW(url);
        yield return www;

        Texture2D tex = www.texture;
        tex.filterMode = FilterMode.Point;

        Image image = GetComponent<Image>();
        image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        RectTransform rect = GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(size, size);
    }

    IEnumerator DlAndCacheCoroutine()
    {
        DownloadHandlerTexture downloadHandler = new DownloadHandlerTexture();

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.downloadHandler = downloadHandler;

            yield return request.Send();

            // Only network errors are logged here; any other finished response goes on to read the
            // texture.
            if (request.isNetworkError)
            {
                Debug.Log(request.error);
            }
            else
            {
                int size = 64;

                Texture2D tex = downloadHandler.texture;
                tex.filterMode = FilterMode.Point;

                // The sprite spans the whole downloaded texture while the rect is fixed at 64
                // square, so any image size displays at 64. The toggle becomes interactable only
                // after a load.
                img.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

                RectTransform rect = GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(size, size);

                img.enabled = true;

                if(toggle != null)
                {
                    toggle.interactable = true;
                }
            }
        }
    }

    /// <summary>
    /// Each call replaces url and starts another coroutine without stopping one already running.
    /// </summary>
    public void StartDownload(string link)
    {
        url = link;

        StartCoroutine("DlAndCacheCoroutine");
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
