/*
 * Shows a full view of the draft while the button is held. Pointer-down loads the draft's sprite
 * into the preview image, sizes it and sets the pressed flags, and Update then shows the preview
 * and hides the canvas on every frame. Pointer-up flips the flags, and the next Update hides the
 * preview and shows the canvas once, then clears _unpressed so this does not repeat.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class PreviewTool : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
  public EditorContext editorContext;
  public GameObject canvasObj;
  public GameObject previewObj;
  public Image previewImage;
  public AudioClip sfxHold;
  public AudioClip sfxUnhold;

  private bool _pressed = false;
  /// <summary>
  /// Starts true, so the first Update hides the preview and shows the canvas.
  /// </summary>
  private bool _unpressed = true;
  // The preview's size as the scene lays it out, for drafts other than size 64.
  private Vector2 sceneSizeDelta;

  private void Start()
  {
    // Read before any pointer-down resizes the image, so it keeps the scene's own size.
    sceneSizeDelta = previewImage.rectTransform.sizeDelta;
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    previewImage.sprite = editorContext.userDraftDict.sprite;

    // Size 64 resizes to 384×384; other sizes take the scene's size back.
    if (editorContext.userDraftDict.size == 64)
    {
      previewImage.rectTransform.sizeDelta = new Vector2(384, 384);
    }
    else
    {
      previewImage.rectTransform.sizeDelta = sceneSizeDelta;
    }

    AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxHold, 1f);
    _pressed = true;
    _unpressed = false;
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    _pressed = false;
    _unpressed = true;

    AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxUnhold, 1f);
  }

  private void Update()
  {
    if (!_pressed && _unpressed)
    {
      _unpressed = false;
      if (previewObj != null)
      {
        previewObj.SetActive(false);
      }
      if (canvasObj != null)
      {
        canvasObj.SetActive(true);
      }
    }
    else if (_pressed && !_unpressed)
    {
      if (previewObj != null)
      {
        previewObj.SetActive(true);
      }
      if (canvasObj != null)
      {
        canvasObj.SetActive(false);
      }
    }
  }
}
