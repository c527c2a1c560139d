/*
 * Draws freehand strokes on the draft while the "MagicPencil" tool is selected. Each held frame
 * with at most one touch maps the pointer to a draft cell. The first in-bounds frame of a press
 * opens an undo recording, and every frame joins the previous cell to the current one with a
 * Bresenham line whose cells go through toolHelper.pencilFill. Releasing the button closes the
 * recording and, if any cell was drawn, refreshes the undo and redo buttons and broadcasts an
 * autosave event.
 */
using UnityEngine.UI;
using UnityEngine;

public class MagicPencilTool : MonoBehaviour
{

  public EditorContext editorContext;
  public Image spriteRenderer;
  public Button undoButton;
  public Button redoButton;
  public AudioClip sfxPencil;

  private FirebaseManager firebaseManager;
  private ToolHelper toolHelper;

  private bool touching;
  /// <summary>
  /// Set by every setPixel call, whether or not pencilFill changed the cell; cleared at the start
  /// of a stroke and after StopDrawing.
  /// </summary>
  private bool dirty;
  private bool cancelled = false;

  private bool autosaving;

  /// <summary>
  /// Last cell drawn in this stroke; (-1,-1) while none has been drawn.
  /// </summary>
  private Vector2 oldPoint;

  private GameDataStore gameDataStore;
  
  // Use this for initialization
  void Start ()
  {
    firebaseManager = FindObjectOfType<FirebaseManager>();
    gameDataStore = firebaseManager.GetComponent<GameDataStore>();
    toolHelper = new ToolHelper();

    toolHelper.editorContext = editorContext;
    toolHelper.spriteRenderer = spriteRenderer;




  }


  // Update is called once per frame
  void Update ()
  {

    if (editorContext.selectedToolType.Equals("MagicPencil"))
    {
      if (Input.GetMouseButton(0) && Input.touchCount <= 1)
      {
        StartMovedAndDraw(Input.mousePosition);  
      }

      // touching is set only once a press reaches the sprite, so a press that never did opens no
      // recording and stops none.
      if (Input.GetMouseButtonUp(0))
      {
        if (touching)
        {
          touching = false;
          toolHelper.stopRecord();
          StopDrawing();
        }
      }
    }
  }

  public void UpdateDrawPoint(Vector2 newPoint)
  {

    // The segment starts at the previous end cell, so that cell is drawn again; while the pointer
    // rests on one cell, it is redrawn every frame.
    plotLine(newPoint, oldPoint);

    oldPoint = newPoint;
  }

  /// <summary>
  /// Integer Bresenham line for every direction, both ends included: (0,0) to (3,1) gives dx=3,
  /// dy=-1, err=2 and plots (0,0), (1,0), (2,1), (3,1).
  /// </summary>
  public void plotLine(Vector2 newPoint, Vector2 oldPoint)
  {
    var p0x = (int)oldPoint.x;
    var p0y = (int)oldPoint.y;

    var p1x = (int)newPoint.x;
    var p1y = (int)newPoint.y;

    var dx = Mathf.Abs(p1x - p0x);
    var sx = p0x < p1x ? 1 : -1;

    // dy is kept negative so that err = dx + dy tracks the error for both axes at once; e2 then
    // decides whether to step in x, in y or in both.
    var dy = -Mathf.Abs(p1y - p0y);
    var sy = p0y < p1y ? 1 : -1;

    var err = dx + dy;

    while (true)
    {
      
      setPixel(p0x, p0y);
      
      if (p0x == p1x && p0y == p1y)
        break;
      
      var e2 = 2 * err;
      if (e2 >= dy) { err += dy; p0x += sx; } //e_xy+e_x > 0 {
      if (e2 <= dx) { err += dx; p0y += sy; } //e_xy+e_y < 0 {
    }
  }

  public void setPixel(int x, int y)
  {

    Color newColor = editorContext.currentColor;
    // Only coloured cells take paint; the change is recorded for undo.
    toolHelper.pencilFill(x, y, newColor, false);

    if (dirty)
    {
      // The first cell of a stroke always plays the sound; later cells play it only when the
      // source is silent, so a drag does not stack clips.
      if (!AudioManager.Instance.GetComponent<AudioSource>().isPlaying)
        AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxPencil, 0.7f);
    }
    else
    {
      AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxPencil, 0.7f);
    }

    dirty = true;

  }

  private void StartMovedAndDraw(Touch theFirstSingleTouch)
  {
    StartMovedAndDraw(theFirstSingleTouch.position);
  }

  private void StartMovedAndDraw(Vector3 mousePos)
  {

    Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, Camera.main.nearClipPlane));

    float spriteWidth = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
    float spriteHeight = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;

    float realPixelWidth = spriteWidth / editorContext.userDraftDict.size;
    float realPixelHeight = spriteHeight / editorContext.userDraftDict.size;

    int x = (int)((point.x - spriteRenderer.sprite.bounds.min.x) / realPixelWidth);
    int y = (int)((point.y - spriteRenderer.sprite.bounds.min.y) / realPixelHeight);

    if (point.x >= spriteRenderer.sprite.bounds.min.x)
    {
      if (point.x <= spriteRenderer.sprite.bounds.max.x)
      {
        if (point.y >= spriteRenderer.sprite.bounds.min.y)
        {
          if (point.y <= spriteRenderer.sprite.bounds.max.y)
          {

            // oldPoint is reset only at the start of a stroke, so leaving the sprite and coming
            // back during the same press draws a line across the gap from the last cell inside.
            if (!touching)
            {
              touching = true;
              dirty = false;
              toolHelper.startRecord();
              oldPoint = new Vector2(-1, -1);
            }
            // (-1,-1) means no previous cell, so the first segment starts at the current cell.
            if (oldPoint == new Vector2(-1, -1))
              oldPoint = new Vector2(x, y);

            var newPoint = new Vector2(x, y);
            UpdateDrawPoint(newPoint);

          }
        }

      }

    }

  }

  private void StopDrawing()
  {
    if (dirty)
    {
      if (editorContext.undos.Count>0)
      {
        undoButton.interactable = true;
      }
      else
      {
        undoButton.interactable = false;
      }

      if (editorContext.redos.Count>0)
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
