/*
 * Flood-fills the draft when a single-finger press or mouse click is released over the sprite,
 * while the editor's selected tool type is "Bucket". Update samples the pointer each frame while
 * it is held and remembers its last screen position. On release it maps that position to a draft
 * cell and runs toolHelper.smartFill between startRecord and stopRecord. A change is detected by
 * comparing the undo list's last node before and after the fill; when it differs, a sound plays,
 * the undo and redo buttons are refreshed and an autosave event is broadcast.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class BucketTool : MonoBehaviour
{
  public EditorContext editorContext;
  public SpriteRenderer spriteRenderer;
  public SpritePalette spritePalette;
  public Button undoButton;
  public Button redoButton;

  public AudioClip sfxBucket;

  private FirebaseManager firebaseManager;
  private ToolHelper toolHelper;

  private bool touching;
  private bool dirty;
  /// <summary>
  /// Set by every frame that reaches the final else in Update, which includes held frames with two
  /// or more touches; only the next button-down clears it.
  /// </summary>
  private bool cancelled = false;
  /// <summary>
  /// True from a button-down until a release inside the sprite is handled; the release branch runs
  /// only while it is set.
  /// </summary>
  private bool didtouch;

  private Vector2 lastMousePos;

  // Use this for initialization
  void Start ()
  {
    firebaseManager = FindObjectOfType<FirebaseManager>();
    toolHelper = new ToolHelper();

    toolHelper.editorContext = editorContext;
    // The canvas object carries the Image the other tools paint on.
    toolHelper.spriteRenderer = spriteRenderer.GetComponent<Image>();


  }
	
	// Update is called once per frame
	void Update ()
  {
    if (editorContext.selectedToolType.Equals("Bucket"))
    {

      if (Input.GetMouseButton(0) == false && didtouch == true)
      {
        //do something on release button. ie release bucket
        if (!cancelled)
        {
          Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(lastMousePos.x, lastMousePos.y, Camera.main.nearClipPlane));

          float spriteWidth = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
          float spriteHeight = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;

          // One draft cell in world units: a sprite 3.2 units wide with draft size 32 gives 0.1,
          // so a point 1.25 units right of bounds.min.x truncates to column 12.
          float realPixelWidth = spriteWidth / editorContext.userDraftDict.size;
          float realPixelHeight = spriteHeight / editorContext.userDraftDict.size;

          int x = (int)((point.x - spriteRenderer.sprite.bounds.min.x) / realPixelWidth);
          int y = (int)((point.y - spriteRenderer.sprite.bounds.min.y) / realPixelHeight);


          // The tests are inclusive, so a point exactly on the max edge yields x or y equal to
          // size.
          if (point.x >= spriteRenderer.sprite.bounds.min.x)
          {
            if (point.x <= spriteRenderer.sprite.bounds.max.x)
            {
              if (point.y >= spriteRenderer.sprite.bounds.min.y)
              {
                if (point.y <= spriteRenderer.sprite.bounds.max.y)
                {

                  didtouch = false;

                  if (!touching)
                  {
                    dirty = false;
                  }


                  Color newColor = editorContext.currentColor;

                  // One fill is one undo entry; the flood stays inside the draft.
                  LinkedListNode<TexturePixelActionList> lastEdit = editorContext.undos.Last;
                  toolHelper.startRecord();
                  int size = editorContext.userDraftDict.size;
                  toolHelper.smartFill(x, y, newColor, true, false, -1, -1, size + 1, size + 1);
                  toolHelper.stopRecord();
                  // The fill counts as a change only if the undo list's tail is a different node
                  // after stopRecord than it was before startRecord.
                  dirty = editorContext.undos.Last != lastEdit;
                }
              }

            }

          }

          if (dirty)
          {
            // play sfx
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxBucket, 1f);
            // Button states follow the list counts after the fill, not a guess that one entry was
            // added.
            if (editorContext.undos.Count > 0)
            {
              undoButton.interactable = true;
            }
            else
            {
              undoButton.interactable = false;
            }

            if (editorContext.redos.Count > 0)
            {
              redoButton.interactable = true;
            }
            else
            {
              redoButton.interactable = false;
            }

            if (editorContext.undos.Count > 0 || editorContext.redos.Count > 0)
            {
              PlayMakerFSM fsm = firebaseManager.GetComponent<PlayMakerFSM>();
              fsm.Fsm.BroadcastEvent("EDIT_NEED_AUTOSAVE");
            }

            dirty = false;
          }
        }
      }
      else if (Input.GetMouseButton(0) && Input.touchCount <= 1)
      {
        // attempt to capture location at which bucket button is released.
        lastMousePos = Input.mousePosition;

        // first press, this class will recognize press and ignored touch below screen
        if (Input.GetMouseButtonDown(0))
        {
          didtouch = true;
          cancelled = false;
          Debug.Log("mouse button down with coordinate" + lastMousePos);
        }
      }
      else
      {
        didtouch = false;
        cancelled = true;
      }
    }
  }
}
