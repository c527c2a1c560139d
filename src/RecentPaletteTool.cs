/*
 * Slides the recent-colors panel in or out when its Toggle changes, playing a sound and showing a
 * background square while the panel is open. An input blocker stays up for the 0.5 second move so
 * clicks cannot land on the moving panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecentPaletteTool : MonoBehaviour
{
    public GameObject RecentPalette;
    public Transform PaletteShowPosition;
    public Transform PaletteHidePostion;
    public Image bgSquare;
    public GameObject UIBlocker;

    public AudioClip sfxToggleOn;
    public AudioClip sfxToggleOff;

    public void onButtonPressed()
    {
        Toggle toggle = GetComponent<Toggle>();
        // Without a Toggle component the button counts as off and the panel is hidden.
        if (toggle != null && toggle.isOn)
        {
            bgSquare.enabled = true;
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxToggleOn, 1f);
            ShowRecentPalette();
        }
        else
        {
            bgSquare.enabled = false;
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxToggleOff, 1f);
            HideRecentPalette();
        }
    }

    void ShowRecentPalette()
    {
        UIBlocker.SetActive(true);
        iTween.MoveTo(RecentPalette, PaletteShowPosition.position, 0.5f);
        // Given the same 0.5 seconds as the tween, so the blocker drops as the move ends.
        StartCoroutine(disableUIBlocker(0.5f));
    }

    void HideRecentPalette()
    {
        UIBlocker.SetActive(true);
        iTween.MoveTo(RecentPalette, PaletteHidePostion.position, 0.5f);
        StartCoroutine(disableUIBlocker(0.5f));
    }

    System.Collections.IEnumerator disableUIBlocker(float time2Wait)
    {
        yield return new WaitForSeconds(time2Wait);
        UIBlocker.SetActive(false);
    }
}
