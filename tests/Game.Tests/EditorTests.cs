/*
 * Tests for the pixel-draft editor. The constructor builds the camera, the sound player, the
 * canvas object, the undo and redo buttons and a holder for tools. LoadDraft writes a draft into
 * the database and runs PlayMaker actions to open it and put it on the canvas; Run returns the
 * name of the event each action ended with. Screen maps a cell to a screen point, so Press, Move
 * and Release play a mouse stroke one frame per step. A tool is added to the holder and made
 * current through editor.selectedToolType, and Cell reads the result counting rows from the top.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The edit scene: the canvas object (SpriteRenderer, Image, SpritePalette) at the origin under an
/// orthographic camera, the undo and redo buttons, the tools and the sound player.
/// </summary>
public class EditorTests : GameTest
{
	protected readonly GameObject canvas;
	protected readonly Button undoButton, redoButton;
	protected readonly GameObject tools;
	protected readonly AudioManager audio;
	protected readonly Camera camera;

	public EditorTests()
	{
		camera = Camera.main;
		// A half-height of 0.3 gives a view 0.6 world units tall; at 0.01 units per cell, a
		// 32-cell draft spans 0.32 units and stays on screen.
		camera.orthographicSize = 0.3f;
		audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		canvas = new GameObject("Canvas", typeof(SpriteRenderer), typeof(Image), typeof(SpritePalette));
		undoButton = new GameObject("Undo").AddComponent<Button>();
		redoButton = new GameObject("Redo").AddComponent<Button>();
		tools = new GameObject("Tools");
		// One frame lets the new components start before a test uses them.
		Engine.Frame();
	}

	/// <summary>
	/// 4410 samples at 44100 Hz in mono make a 0.1-second clip; its name lets tests check which
	/// sound was played.
	/// </summary>
	static AudioClip Clip(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

	/// <summary>An 8x8 draft: a white square of 6x6 cells with a blue 2x2 block inside, transparent around.</summary>
	protected void LoadDraft(int size = 8)
	{
		// Pixels are written row by row from the top as "r,g,b" entries, with "-1,0,0" marking a
		// transparent cell. For size 8, rows and columns 0 and 7 are transparent, 1 to 6 are
		// white, and 2 to 3 are blue.
		List<string> pixels = new List<string>();
		for (int row = 0; row < size; row++)
			for (int col = 0; col < size; col++)
			{
				bool inside = row > 0 && row < size - 1 && col > 0 && col < size - 1;
				bool block = row >= 2 && row <= 3 && col >= 2 && col <= 3;
				pixels.Add(!inside ? "-1,0,0" : block ? "0,0,255" : "255,255,255");
			}
		Db("{\"user-drafts\":{\"u1\":{\"d1\":{\"base\":\"b\",\"name\":\"n\",\"size\":" + size + ",\"layer0-base\":\"" + string.Join(",", pixels) +
			"\",\"layer-palette\":\"" + string.Join(",", Enumerable.Repeat("p1", size * size)) + "\"}}}}");
		// The draft must be opened before the canvas is updated, since UpdateEditorCanvas draws
		// the draft that is open.
		Assert.Equal("dataFoundEvent", Run(new EditUserDraft { userId = "u1", draftId = "d1" }));
		Assert.Equal("succeedEvent", Run(new UpdateEditorCanvas { spriteGameObject = canvas, spritePaletteGameObject = canvas }));
	}

	protected Texture2D Tex { get { return canvas.GetComponent<Image>().sprite.texture; } }

	/// <summary>The colour of the cell counted from the left and from the top row.</summary>
	protected Color Cell(int col, int row) { return Tex.GetPixel(col, Tex.height - 1 - row); }

	protected Vector3 Screen(int col, int row)
	{
		int size = editor.userDraftDict.size;
		float cell = 0.01f;
		// The draft is centred on the origin with 0.01 units per cell; for size 8, cell (0,0) is
		// at x = -0.04 + 0.005 = -0.035 and y = 0.04 - 0.005 = 0.035.
		Vector3 world = new Vector3(-size * cell / 2 + (col + 0.5f) * cell, size * cell / 2 - (row + 0.5f) * cell, 0);
		return camera.WorldToScreenPoint(world);
	}

	/// <summary>
	/// Each step takes one frame, so the tool's per-frame code sees every position and button
	/// state.
	/// </summary>
	protected void Press(int col, int row) { Input.mousePosition = Screen(col, row); Input.SetMouseButton(0, true); Engine.Frame(); }
	protected void Move(int col, int row) { Input.mousePosition = Screen(col, row); Engine.Frame(); }
	protected void Release() { Input.SetMouseButton(0, false); Engine.Frame(); }

	protected MagicPencilTool Pencil()
	{
		// The pencil draws on the canvas Image and plays the "pencil" clip.
		MagicPencilTool pencil = tools.AddComponent<MagicPencilTool>();
		(pencil.editorContext, pencil.spriteRenderer, pencil.undoButton, pencil.redoButton, pencil.sfxPencil) = (editor, canvas.GetComponent<Image>(), undoButton, redoButton, Clip("pencil"));
		// The tool type string decides which tool reacts to input.
		editor.selectedToolType = "MagicPencil";
		Engine.Frame();
		return pencil;
	}

	protected BucketTool Bucket()
	{
		BucketTool bucket = tools.AddComponent<BucketTool>();
		(bucket.editorContext, bucket.spriteRenderer, bucket.spritePalette, bucket.undoButton, bucket.redoButton, bucket.sfxBucket) =
			(editor, canvas.GetComponent<SpriteRenderer>(), canvas.GetComponent<SpritePalette>(), undoButton, redoButton, Clip("bucket"));
		editor.selectedToolType = "Bucket";
		Engine.Frame();
		return bucket;
	}

	/// <summary>
	/// Both actions take the editor context from manager and refresh the canvas and both buttons,
	/// so the button states can be checked after each step.
	/// </summary>
	protected void Undo() { Assert.Equal("succeedEvent", Run(new UndoTool { gameObjectWithEditorContext = manager, gameObjectWithSpriteRenderer = canvas, gameObjectWithUndoButton = undoButton.gameObject, gameObjectWithRedoButton = redoButton.gameObject })); }
	protected void Redo() { Assert.Equal("succeedEvent", Run(new RedoTool { gameObjectWithEditorContext = manager, gameObjectWithSpriteRenderer = canvas, gameObjectWithUndoButton = undoButton.gameObject, gameObjectWithRedoButton = redoButton.gameObject })); }

	[Fact]
	public void OneToolIsOnAtATimeAndTheChosenOneIsLocked()
	{
		EditToolCB Tool(string type)
		{
			GameObject go = new GameObject(type, typeof(Toggle), typeof(EditToolCB));
			EditToolCB cb = go.GetComponent<EditToolCB>();
			cb.toolType = type;
			// Each toggle change calls onToggleValidChanged, which is what switches the selected
			// tool.
			go.GetComponent<Toggle>().onValueChanged.AddListener(on => cb.onToggleValidChanged());
			return cb;
		}
		EditToolCB pencil = Tool("MagicPencil"), bucket = Tool("Bucket");
		Engine.Frame();

		pencil.GetComponent<Toggle>().Click();
		Assert.Equal("MagicPencil", editor.selectedToolType);
		// The chosen toggle is locked, so it cannot be switched off.
		Assert.False(pencil.GetComponent<Toggle>().interactable);

		bucket.GetComponent<Toggle>().Click();
		Assert.Equal("Bucket", editor.selectedToolType);
		Assert.Same(bucket.GetComponent<Toggle>(), editor.selectedToolToggle);
		Assert.False(pencil.GetComponent<Toggle>().isOn);
		// Choosing another tool turns the old one off, unlocks it and locks the new one.
		Assert.True(pencil.GetComponent<Toggle>().interactable);
		Assert.False(bucket.GetComponent<Toggle>().interactable);

		bucket.GetComponent<Toggle>().Click();
		// Clicking the locked, current toggle leaves it on.
		Assert.True(bucket.GetComponent<Toggle>().isOn);
	}

	[Fact]
	public void AStrokePaintsTheColouredCellsAlongItsLine()
	{
		LoadDraft();
		Pencil();
		editor.currentColor = new Color32(255, 0, 0, 255);
		// Counts the events raised so far, so the check below only looks at events raised by this
		// stroke.
		int before = fsm.Fsm.Events().Count;

		// The stroke starts on the transparent border at (0,1), goes to (3,1) and then runs
		// diagonally to (6,4).
		Press(0, 1);
		Move(3, 1);
		Move(6, 4);
		Release();

		// The transparent start cell stays clear, while the white cells along the line turn red.
		Assert.Equal(new[] { Color.clear, Color.red, Color.red, Color.red }, Enumerable.Range(0, 4).Select(c => Cell(c, 1)));
		Assert.Equal(Color.red, Cell(4, 2));
		Assert.Equal(Color.red, Cell(6, 4));
		// (4,2) and (6,4) are on the diagonal, but (4,4) is off it and stays white.
		Assert.Equal(Color.white, Cell(4, 4));
		// A whole stroke is one undo entry; it enables undo and leaves redo disabled.
		Assert.Single(editor.undos);
		Assert.True(undoButton.interactable);
		Assert.False(redoButton.interactable);
		Assert.Contains("EDIT_NEED_AUTOSAVE", fsm.Fsm.Events().Skip(before));
		Assert.Contains("pencil", audio.GetComponent<AudioSource>().Played());
	}

	[Fact]
	public void AFillColoursTheTouchedRegionOnly()
	{
		LoadDraft();
		Bucket();
		editor.currentColor = new Color32(0, 255, 0, 255);

		Press(1, 1);
		Release();
		Assert.Equal(Color.green, Cell(1, 1));
		// The fill spreads through all connected white cells, reaching (6,6), but leaves the blue
		// block and the transparent border alone.
		Assert.Equal(Color.green, Cell(6, 6));
		Assert.Equal(Color.blue, Cell(2, 2));
		Assert.Equal(0f, Cell(0, 0).a);
		Assert.Single(editor.undos);
		Assert.True(undoButton.interactable);
		Assert.Contains("EDIT_NEED_AUTOSAVE", fsm.Fsm.Events());
		Assert.Equal(new[] { "bucket" }, audio.GetComponent<AudioSource>().Played());

		Press(0, 0);
		Release();
		// Filling a transparent cell adds no undo entry.
		Assert.Single(editor.undos);
	}

	[Fact]
	public void TheDropperPicksTheTouchedCellsColour()
	{
		LoadDraft();
		DropperTool dropper = tools.AddComponent<DropperTool>();
		(dropper.editorContext, dropper.spriteRenderer) = (editor, canvas.GetComponent<Image>());
		editor.selectedToolType = "Dropper";
		Engine.Frame();

		// (3,2) lies in the blue block.
		Press(3, 2);
		Assert.Equal(new Color32(0, 0, 255, 255), editor.selectedColor);
		Release();
		Assert.Contains("EDIT_SELECTED_COLOR_TO_USER_CACHE", fsm.Fsm.Events());
	}

	[Fact]
	public void UndoAndRedoMoveTheLastEditBetweenTheStacks()
	{
		LoadDraft();
		Pencil();
		editor.currentColor = new Color32(255, 0, 0, 255);
		Press(4, 4);
		Release();
		Assert.Equal(Color.red, Cell(4, 4));

		Undo();
		Assert.Equal(Color.white, Cell(4, 4));
		// Undo moves the entry to the redo stack and restores white; the button states follow the
		// stack sizes.
		Assert.Equal((0, 1), (editor.undos.Count, editor.redos.Count));
		Assert.Equal((false, true), (undoButton.interactable, redoButton.interactable));

		Redo();
		Assert.Equal(Color.red, Cell(4, 4));
		Assert.Equal((1, 0), (editor.undos.Count, editor.redos.Count));
		Assert.Equal((true, false), (undoButton.interactable, redoButton.interactable));
	}

	[Fact]
	public void TheGridFollowsTheDraftSize()
	{
		LoadDraft(32);
		GameObject grid32 = new GameObject("grid32"), grid64 = new GameObject("grid64");
		GridTool grid = new GameObject("Grid", typeof(Toggle)).AddComponent<GridTool>();
		(grid.editorContext, grid.grid32, grid.grid64) = (editor, grid32, grid64);

		// The 32-cell draft shows only the 32 grid; turning the toggle off hides both grids.
		grid.GetComponent<Toggle>().isOn = true;
		grid.onButtonPressed();
		Assert.Equal((true, false), (grid32.activeSelf, grid64.activeSelf));

		grid.GetComponent<Toggle>().isOn = false;
		grid.onButtonPressed();
		Assert.Equal((false, false), (grid32.activeSelf, grid64.activeSelf));
	}

	[Fact]
	public void HoldingPreviewShowsThePreviewInsteadOfTheCanvas()
	{
		LoadDraft(64);
		GameObject preview = new GameObject("Preview", typeof(Image));
		PreviewTool tool = tools.AddComponent<PreviewTool>();
		(tool.editorContext, tool.canvasObj, tool.previewObj, tool.previewImage) = (editor, canvas, preview, preview.GetComponent<Image>());
		preview.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
		Engine.Frames(2);
		// The preview is hidden until it is held.
		Assert.False(preview.activeSelf);

		tool.OnPointerDown(new PointerEventData(null));
		Engine.Frame();
		Assert.Equal((true, false), (preview.activeSelf, canvas.activeSelf));
		Assert.Same(editor.userDraftDict.sprite, preview.GetComponent<Image>().sprite);
		// For a 64-cell draft, the preview is resized to 384 by 384 and shows the draft's own
		// sprite in place of the canvas.
		Assert.Equal(new Vector2(384, 384), preview.GetComponent<RectTransform>().sizeDelta);

		tool.OnPointerUp(new PointerEventData(null));
		Engine.Frame();
		Assert.Equal((false, true), (preview.activeSelf, canvas.activeSelf));

		// a draft of another size keeps the scene's size
		LoadDraft(8);
		tool.OnPointerDown(new PointerEventData(null));
		// For an 8-cell draft, the preview keeps the 200 by 200 size it was given.
		Assert.Equal(new Vector2(200, 200), preview.GetComponent<RectTransform>().sizeDelta);
	}

	[Fact]
	public void TheRecentPaletteSlidesInAndOut()
	{
		GameObject palette = new GameObject("RecentPalette"), blocker = new GameObject("Blocker");
		Transform show = new GameObject("Show").transform, hide = new GameObject("Hide").transform;
		show.position = new Vector3(0, 1, 0);
		hide.position = new Vector3(0, -5, 0);
		RecentPaletteTool tool = new GameObject("Recent", typeof(Toggle), typeof(Image)).AddComponent<RecentPaletteTool>();
		(tool.RecentPalette, tool.PaletteShowPosition, tool.PaletteHidePostion, tool.bgSquare, tool.UIBlocker) = (palette, show, hide, tool.GetComponent<Image>(), blocker);

		tool.GetComponent<Toggle>().isOn = true;
		tool.onButtonPressed();
		// Opening moves the palette to the show point and turns on the blocker and the background
		// square.
		Assert.Equal(show.position, palette.transform.position);
		Assert.True(blocker.activeSelf && tool.bgSquare.enabled);
		Engine.Frames(40);
		// The blocker is off again after 40 frames.
		Assert.False(blocker.activeSelf);

		tool.GetComponent<Toggle>().isOn = false;
		tool.onButtonPressed();
		Assert.Equal(hide.position, palette.transform.position);
		Assert.False(tool.bgSquare.enabled);
	}

	[Fact]
	public void TwoFingersZoomWithinBoundsOrPan()
	{
		PinchZoom zoom = tools.AddComponent<PinchZoom>();
		zoom.camera = camera;
		SwipePan pan = tools.AddComponent<SwipePan>();
		pan.camera = camera.transform;
		Engine.Frame();

		// The fingers are 200 px apart and moving away from each other.
		Input.SetTouches(new Touch { position = new Vector2(100, 500), deltaPosition = new Vector2(-5, 0) }, new Touch { position = new Vector2(300, 500), deltaPosition = new Vector2(5, 0) });
		Engine.Frame();
		// Per the test's name, 0.07 and 0.8 are the sizes where zoom stops in each direction;
		// fingers moving apart drive the size from 0.3 down to 0.07, and fingers moving together
		// drive it up to 0.8.
		Assert.Equal(0.07f, camera.orthographicSize, 3);
		Assert.Equal(Vector3.zero, camera.transform.position);

		Input.SetTouches(new Touch { position = new Vector2(100, 500), deltaPosition = new Vector2(5, 0) }, new Touch { position = new Vector2(300, 500), deltaPosition = new Vector2(-5, 0) });
		Engine.Frames(4);
		Assert.Equal(0.8f, camera.orthographicSize, 3);

		// Both fingers move the same way, so their distance barely changes and the camera pans
		// instead of zooming.
		Input.SetTouches(new Touch { position = new Vector2(100, 500), deltaPosition = new Vector2(10, 0) }, new Touch { position = new Vector2(300, 500), deltaPosition = new Vector2(10, 2) });
		Engine.Frame();
		Assert.Equal(new Vector3(-0.5f, 0, 0), camera.transform.position);
		Assert.Equal(0.8f, camera.orthographicSize, 3);
	}

	[Fact]
	public void TheCanvasShowsTheDraftAndItsPaletteKeys()
	{
		LoadDraft();
		Assert.Same(editor.userDraftDict.sprite, canvas.GetComponent<SpriteRenderer>().sprite);
		Assert.Same(editor.userDraftDict.sprite, canvas.GetComponent<Image>().sprite);
		// One palette key is kept per cell.
		Assert.Equal(64, canvas.GetComponent<SpritePalette>().pixelPalettes.Count(k => k == "p1"));

		editor.currentColor = new Color32(9, 8, 7, 255);
		Image current = new GameObject("Current", typeof(Image)).GetComponent<Image>();
		Assert.Equal("succeedEvent", Run(new UpdateCurrentColorButton { buttonGameObject = current.gameObject }));
		Assert.Equal(new Color32(9, 8, 7, 255), (Color32)current.color);

		Assert.Equal("succeedEvent", Run(new UpdatePaletteCount { textCount = new GameObject("Count", typeof(Text)) }));
		Assert.Equal("dataFoundEvent", Run(new GetImageData { gameObjectWithImage = canvas }));
		// The log names the row from the texture bottom as i and the column as j. The 3x1
		// texture's blue pixel at x 2 logs as "i:0, j: 2", and the draft's blue cell at column 2,
		// row 2 from the top, logs as "i:5" (8 - 1 - 2).
		Assert.Contains("i:5, j: 2, r:0, g:0, b:255", Debug.Logs());
		Texture2D wide = new Texture2D(3, 1);
		wide.SetPixels(new[] { Color.red, Color.green, Color.blue });
		current.sprite = Sprite.Create(wide, new Rect(0, 0, 3, 1), Vector2.zero);
		Assert.Equal("dataFoundEvent", Run(new GetImageData { gameObjectWithImage = current.gameObject }));
		Assert.Contains("i:0, j: 2, r:0, g:0, b:255", Debug.Logs());
	}

	[Fact]
	public void RecentColourButtonsShowTheListOrDefaults()
	{
		GameObject[] buttons = Enumerable.Range(1, 13).Select(i => new GameObject("recent" + i, typeof(Image), typeof(CellPaletteButtonCB))).ToArray();
		UpdateRecentColors Update()
		{
			UpdateRecentColors u = new UpdateRecentColors();
			// Fills the action's recent01 to recent13 fields by reflection with the 13 buttons.
			for (int i = 0; i < 13; i++) typeof(UpdateRecentColors).GetField("recent" + (i + 1).ToString("00")).SetValue(u, new HutongGames.PlayMaker.FsmGameObject { Value = buttons[i] });
			return u;
		}
		store.palettes.Add(new UserPaletteDict { key = "p1", count = 2 });
		store.recentColors.AddLast(new RecentColorDict { key = "p1", color = Color.red });
		store.recentColors.AddLast(new RecentColorDict { key = "p9", color = Color.blue });
		Assert.Equal("succeedEvent", Run(Update()));
		// A recent colour whose key is not in the palettes still shows its colour but gets an
		// empty key; a button with no recent colour is white with an empty key.
		Assert.Equal(new[] { Color.red, Color.blue, Color.white }, buttons.Take(3).Select(b => b.GetComponent<Image>().color));
		Assert.Equal(new[] { "p1", "", "" }, buttons.Take(3).Select(b => b.GetComponent<CellPaletteButtonCB>().paletteKey));
		// The first recent colour becomes the current colour.
		Assert.Equal(new Color32(255, 0, 0, 255), editor.currentColor);

		store.recentColors.Clear();
		store.palettes.Add(new UserPaletteDict { key = GameConfig.freePaletteKey, count = -99999 });
		// With no recent colours and the free palette present, the action fills all 13 buttons
		// with defaults under the free palette key; the first two defaults have the asserted
		// colours and the last is white.
		Assert.Equal("succeedEvent", Run(Update()));
		Assert.Equal(13, store.recentColors.Count);
		Assert.Equal(new Color32(22, 152, 134, 255), (Color32)buttons[0].GetComponent<Image>().color);
		Assert.Equal(new Color32(125, 201, 185, 255), (Color32)buttons[1].GetComponent<Image>().color);
		Assert.Equal(Color.white, buttons[12].GetComponent<Image>().color);
		Assert.All(buttons, b => Assert.Equal(GameConfig.freePaletteKey, b.GetComponent<CellPaletteButtonCB>().paletteKey));
	}

	[Fact]
	public void SavingADraftWritesItsLayersAndPalettePixelsTogether()
	{
		LoadDraft();
		Pencil();
		editor.currentColor = new Color32(255, 0, 0, 255);
		Press(4, 4);
		Release();
		UserPaletteDict palette = new UserPaletteDict { key = "p1", count = 5, max = 9 };
		palette.draftPixels.Add(new UserPaletteDraftPixels { draftKey = "d1", pixels = new List<string> { "36" } });
		store.palettes.Add(palette);

		Assert.Equal("dataSaveEvent", Run(new SaveUserDraft { userId = "u1", draftId = "d1", spriteGameObject = canvas, spritePaletteGameObject = canvas }));
		string[] layer = ((string)Read("user-drafts/u1/d1/layer0-base")).Split(',');
		// Offset (4*8+4)*3 = 108 is the red channel of cell (4,4).
		Assert.Equal(new[] { "255", "0", "0" }, layer.Skip((4 * 8 + 4) * 3).Take(3));
		// A transparent cell is saved as -1,-1,-1, although it was loaded as "-1,0,0".
		Assert.Equal(new[] { "-1", "-1", "-1" }, layer.Take(3));
		Assert.Equal(64, ((string)Read("user-drafts/u1/d1/layer-palette")).Split(',').Length);
		// The palette's count stays 5, and its pixel list for d1 is written as given.
		Assert.Equal(5, (int)Read("user-palettes/u1/p1/count"));
		Assert.Equal("36", (string)Read("user-palettes/u1/p1/drafts/d1/pixels"));

		Assert.Equal("dataSaveEvent", Run(new UpdateUserDraftInCache { userId = "u1", spriteGameObject = canvas }));
		UserDraftEditCache edit = new UserDraftEditCache();
		edit.loadFromDisk();
		UserDraftCache drafts = new UserDraftCache();
		drafts.loadFromDisk();
		// The edit cache and the draft list cache are both written to disk and read back.
		Assert.Equal(new[] { 255, 0, 0 }, edit.drafts.Single().layerBase.Skip((4 * 8 + 4) * 3).Take(3));
		Assert.Equal("d1", drafts.drafts.Single().key);
	}

	[Fact]
	public void EditorSettingsRoundTripAndReset()
	{
		GameObject Toggled(string name, bool on) { GameObject go = new GameObject(name, typeof(Toggle)); go.GetComponent<Toggle>().isOn = on; return go; }
		GameObject grid = Toggled("grid", true), palette = Toggled("palette", false), pencil = Toggled("pencil", false), bucket = Toggled("bucket", true), dropper = Toggled("dropper", false), magic = Toggled("magic", false);
		grid.AddComponent<GridTool>(); palette.AddComponent<RecentPaletteTool>();
		foreach (GameObject t in new[] { pencil, bucket, dropper, magic }) t.AddComponent<EditToolCB>();
		camera.orthographicSize = 0.5f;
		camera.transform.position = new Vector3(0.1f, -0.2f, 0);

		Assert.Equal("succeedEvent", Run(new SaveEditSceneSetting { cameraGameObject = camera.gameObject, gridToolGameObject = grid, paletteToolGameObject = palette, pencilToolCBGameObject = pencil, bucketToolCBGameObject = bucket, dropperToolCBGameObject = dropper, magicPencilToolCBGameObject = magic }));
		EditSceneSettingCache saved = new EditSceneSettingCache();
		saved.loadFromDisk();
		// The bucket toggle is the one on, so the tool saved is Bucket, together with the grid and
		// palette states and the camera's zoom and pan.
		Assert.Equal(("Bucket", "On", "Off", 0.5f, 0.1f, -0.2f), (saved.toolType, saved.grid, saved.palette, saved.zoom, saved.panX, saved.panY));

		grid.GetComponent<Toggle>().isOn = false; palette.GetComponent<Toggle>().isOn = true; bucket.GetComponent<Toggle>().isOn = false;
		camera.orthographicSize = 0.8f;
		camera.transform.position = Vector3.zero;
		Assert.Equal("succeedEvent", Run(new LoadEditSceneSetting { cameraGameObject = camera.gameObject, gridToolGameObject = grid, paletteToolGameObject = palette, pencilToolCBGameObject = pencil, bucketToolCBGameObject = bucket, dropperToolCBGameObject = dropper, magicPencilToolCBGameObject = magic }));
		// Loading restores the camera and the toggles from the saved values.
		Assert.Equal((0.5f, 0.1f, -0.2f), (camera.orthographicSize, camera.transform.position.x, camera.transform.position.y));
		Assert.Equal((true, false, true), (grid.GetComponent<Toggle>().isOn, palette.GetComponent<Toggle>().isOn, bucket.GetComponent<Toggle>().isOn));

		Assert.Equal("succeedEvent", Run(new ResetEditSceneSetting()));
		saved.loadFromDisk();
		// Resetting writes the defaults: Pencil, grid off, palette on, zoom 0.8 and no pan.
		Assert.Equal(("Pencil", "Off", "On", 0.8f, 0f, 0f), (saved.toolType, saved.grid, saved.palette, saved.zoom, saved.panX, saved.panY));
	}

	[Fact]
	public void TheCanvasScalesByTheShorterSideAndFpsIsShown()
	{
		CanvasScaler scaler = new GameObject("UI", typeof(CanvasScaler)).GetComponent<CanvasScaler>();
		ActionCanvasScaler action = scaler.gameObject.AddComponent<ActionCanvasScaler>();
		action.canvasScaler = scaler;
		tools.AddComponent<FPSDisplay>();
		(int w, int h) = (UnityEngine.Screen.width, UnityEngine.Screen.height);
		try
		{
			(UnityEngine.Screen.width, UnityEngine.Screen.height) = (1080, 1920);
			Engine.Frames(2);
			// The scale is the shorter side over 750: 1080/750 = 1.44.
			Assert.Equal(1.44f, scaler.scaleFactor, 3);
			(UnityEngine.Screen.width, UnityEngine.Screen.height) = (2048, 1536);
			// 30 frames of 0.02 s each give the FPS display time to measure.
			Engine.Frames(30, 0.02f);
			Assert.Equal(1536 / 750f, scaler.scaleFactor, 3);
			GUI.DrawnLabel label = GUI.Labels().First();
			Assert.Matches(@"^\d+\.\d ms \(\d+ fps\)$", label.text);
			Assert.Equal((30, TextAnchor.UpperLeft), (label.style.fontSize, label.style.alignment));
		}
		finally
		{
			(UnityEngine.Screen.width, UnityEngine.Screen.height) = (w, h);
		}
	}

	[Fact]
	public void ASize32DraftOfTheShopIsDrawnFilledUndoneAndRedone()
	{
		LoadHostData();
		GetBaseLayers layers = new GetBaseLayers { baseId = "001BaseCat" };
		// Reads the cat base's layers from the host data loaded above; CreateUserDrafts uses them
		// to make a size-32 draft.
		Assert.Equal("dataFoundEvent", Run(layers));
		bases.selectedCellBaseDict = new CellBaseDict { key = "001BaseCat", size = 32 };
		CreateUserDrafts create = new CreateUserDrafts
		{
			userId = "u1", baseId = "001BaseCat", layer0Base = layers.layerBase.Value, layer0Outline = layers.layerOutline.Value, layer1Eyes = layers.layerEyes.Value,
			layer1Main = layers.layerMain.Value, layer1Shadow = layers.layerShadow.Value, layer2Pattern1 = layers.layerPattern1.Value, layer2Pattern2 = layers.layerPattern2.Value, layerPalette = layers.layerPalette.Value
		};
		Assert.Equal("succeedEvent", Run(create));
		Assert.Equal("dataFoundEvent", Run(new EditUserDraft { userId = "u1", draftId = create.draftId.Value }));
		Assert.Equal("succeedEvent", Run(new UpdateEditorCanvas { spriteGameObject = canvas, spritePaletteGameObject = canvas }));
		Color body = new Color32(250, 250, 250, 255), outline = new Color32(40, 30, 30, 255);
		Assert.Equal((body, body, outline), (Cell(8, 10), Cell(20, 10), Cell(4, 10)));

		Pencil();
		editor.currentColor = new Color32(255, 0, 0, 255);
		Press(6, 10);
		Move(10, 10);
		Release();
		// A stroke from (6,10) to (10,10) paints 5 cells and does not reach the body at (20,10).
		Assert.All(Enumerable.Range(6, 5), c => Assert.Equal(Color.red, Cell(c, 10)));
		Assert.Equal(body, Cell(20, 10));

		// Only one drawing tool should react to a press, so the pencil is removed before the
		// bucket is added.
		Object.Destroy(tools.GetComponent<MagicPencilTool>());
		Bucket();
		editor.currentColor = new Color32(0, 0, 255, 255);
		Press(20, 10);
		Release();
		// The fill turns the connected body blue, including (16,13), but keeps the red stroke and
		// the outline.
		Assert.Equal((Color.blue, Color.red, outline, Color.blue), (Cell(20, 10), Cell(8, 10), Cell(4, 10), Cell(16, 13)));

		Undo();
		Assert.Equal((body, Color.red), (Cell(20, 10), Cell(8, 10)));
		Undo();
		// Each undo takes back the last edit first: first the fill, then the stroke; the redos
		// replay them in their first order.
		Assert.Equal((body, body), (Cell(20, 10), Cell(8, 10)));
		Redo();
		Assert.Equal((body, Color.red), (Cell(20, 10), Cell(8, 10)));
		Redo();
		Assert.Equal((Color.blue, Color.red), (Cell(20, 10), Cell(8, 10)));

		// a pixel painted under the eyes layer stays painted once saved and opened again
		Object.Destroy(tools.GetComponent<BucketTool>());
		Pencil();
		editor.currentColor = new Color32(255, 0, 0, 255);
		Press(13, 8);
		Release();
		Assert.Equal("dataSaveEvent", Run(new SaveUserDraft { userId = "u1", draftId = create.draftId.Value, spriteGameObject = canvas, spritePaletteGameObject = canvas }));
		Assert.Equal("dataFoundEvent", Run(new EditUserDraft { userId = "u1", draftId = create.draftId.Value }));
		Assert.Equal("succeedEvent", Run(new UpdateEditorCanvas { spriteGameObject = canvas, spritePaletteGameObject = canvas }));
		// After saving and reopening, the painted cell (13,8) stays red while the next cell (12,8)
		// keeps its dark colour.
		Assert.Equal((Color.red, Color.blue, (Color)new Color32(20, 20, 60, 255)), (Cell(13, 8), Cell(20, 10), Cell(12, 8)));
	}
}
