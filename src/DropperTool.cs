/*
 * Picks a colour from the draft while the "Dropper" tool is selected. Each held frame with at most
 * one touch maps the pointer to a draft cell and stores toolHelper.dropperColor for that cell in
 * editorContext.selectedColor. On the first frame after release, a sound plays and an event asks
 * the FSM on the FirebaseManager object to copy the selected colour into the user cache.
 */
using UnityEngine.UI;
using UnityEngine;

public class DropperTool : MonoBehaviour
{


  public EditorContext editorContext;
  public Image spriteRenderer;
  public AudioClip sfxDropper;

  private FirebaseManager firebaseManager;
  private ToolHelper toolHelper;

  private Vector2 lastMousePos;
  private bool didtouch = false;

  // Use this for initialization
  void Start ()
  {

    firebaseManager = FindObjectOfType<FirebaseManager>();
    toolHelper = new ToolHelper();

    toolHelper.editorContext = editorContext;
    toolHelper.spriteRenderer = spriteRenderer;


  }
	
	// Update is called once per frame
	void Update ()
  {

    if (editorContext.selectedToolType.Equals("Dropper"))
    {
      // didtouch makes this branch fire once per press, on the first frame the button is up.
      if (Input.GetMouseButton(0) == false && didtouch == true)
      {
        AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxDropper, 0.4f);
        PlayMakerFSM fsm = firebaseManager.GetComponent<PlayMakerFSM>();
        fsm.Fsm.BroadcastEvent("EDIT_SELECTED_COLOR_TO_USER_CACHE");


        didtouch = false;
      }
      if (Input.GetMouseButton(0) && Input.touchCount <= 1)
      {
        lastMousePos = Input.mousePosition;
        Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(lastMousePos.x, lastMousePos.y, Camera.main.nearClipPlane));

        float spriteWidth = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
        float spriteHeight = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;

        float realPixelWidth = spriteWidth / editorContext.userDraftDict.size;
        float realPixelHeight = spriteHeight / editorContext.userDraftDict.size;

        // The sprite's extent divided by the draft size gives one cell's width, and the offset
        // from bounds.min, truncated, gives the cell index.
        int x = (int)((point.x - spriteRenderer.sprite.bounds.min.x) / realPixelWidth);
        int y = (int)((point.y - spriteRenderer.sprite.bounds.min.y) / realPixelHeight);

        editorContext.selectedColor = toolHelper.dropperColor(x, y);
        didtouch = true;

      }


    }
  }

}
