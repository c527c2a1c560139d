/*
 * Keeps one tool toggle selected at a time in the shared EditorContext found on the
 * FirebaseManager object. When a toggle changes, any toggle recorded as selected is switched off
 * first. A toggle that has turned on then becomes the selected one and is made non-interactable,
 * so it cannot be tapped off. A toggle that has turned off clears the selection and becomes
 * interactable again.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditToolCB : MonoBehaviour
{
  
  public string toolType = string.Empty;

  private Toggle toggle;

  private AudioClip sfxToggle;
  

  // Use this for initialization
  public void Start ()
  {
    toggle = GetComponent<Toggle>();

    sfxToggle = Resources.Load<AudioClip>("Sound/uisfx/sfxtoggleon");
  }

  public void onToggleValidChanged()
  {
    FirebaseManager firebaseManager = FindObjectOfType<FirebaseManager>();

    EditorContext context = firebaseManager.GetComponent<EditorContext>();

    if (context.selectedToolToggle)
    {

      // A non-interactable toggle here is the locked, selected one; the sound plays only when that
      // lock is released in this branch.
      if (!toggle.interactable)
      {
        
        Debug.Log("trying to play sound from edittoolcb!");
        AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxToggle, 1f);
        toggle.interactable = true;

      }

      Debug.Log("EditToolCB::turning on.toggle to false: " + toolType);
      context.selectedToolToggle.isOn = false;
    }
    if (toggle.isOn)
    {
      Debug.Log("EditToolCB::onToggleValidChanged1 on type: " + toolType);
      context.selectedToolToggle = toggle;
      context.selectedToolType = toolType;
      toggle.interactable = false;
    }
    else
    {
      Debug.Log("EditToolCB::onToggleValidChanged0 off type: " + toolType);

      if (!toggle.interactable)
      {
        Debug.Log("trying to play sound from edittoolcb!2");

        // just move to new selected toggle...don't play sound
        
        toggle.interactable = true;

      }

      context.selectedToolToggle = null;
      context.selectedToolType = string.Empty;

    }
  }
}
