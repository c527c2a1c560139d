/*
 * Shows the grid overlay that matches the current draft's size when its toggle is on, and plays an
 * on or off sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridTool : MonoBehaviour
{

  public EditorContext editorContext;
  public GameObject grid32;
  public GameObject grid64;

  public AudioClip sfxToggleOn;
  public AudioClip sfxToggleOff;

  public void onButtonPressed()
  {

    // Both overlays are hidden first, so a draft size other than 32 or 64, or a missing draft,
    // leaves no grid shown.
    grid32.SetActive(false);
    grid64.SetActive(false);

    Toggle toggle = GetComponent<Toggle>();

    if (toggle != null && toggle.isOn)
    {

      AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxToggleOn, 1f);

      if (editorContext != null && editorContext.userDraftDict != null)
      {
        if (editorContext.userDraftDict.size == 32)
          grid32.SetActive(true);

        if (editorContext.userDraftDict.size == 64)
          grid64.SetActive(true);
      }
    }
    else
    {
      AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxToggleOff, 1f);
    }


  }
}
