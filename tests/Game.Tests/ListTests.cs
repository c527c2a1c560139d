/*
 * Drives the cell-base and palette scroll lists through the PlayMaker actions the game uses, then
 * inspects and clicks the built cells. Prefab registers a configured cell with Resources, and List
 * makes a four-column grid whose LoopVerticalScrollRect looks that prefab up by name.
 * ShopAndDrafts loads the shop through GetCellBase and adds owned bases and drafts to the store.
 * An update action then fills the list. Selections are checked in the CellBaseStore or
 * CellPaletteStore, along with the event sequence in the FSM. Image downloading and InitOnStart
 * are tested separately.
 */
using System;
using System.IO;
using System.Linq;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ListTests : GameTest
{
	/// <summary>A cell prefab: the cell behaviour with its fields filled as the scene's prefab has them,
	/// registered with Resources under its name.</summary>
	static T Prefab<T>(string name) where T : Component
	{
		T cell = Engine.Build<T>();
		cell.gameObject.name = name;
		cell.gameObject.SetActive(false);
		// Registering under the name lets the list find the prefab through
		// prefabSource.prefabName.
		Resources.Register(name, cell.gameObject);
		return cell;
	}

	static LoopVerticalScrollRect List(string prefab)
	{
		GameObject go = new GameObject(prefab + "List", typeof(GridLayoutGroup));
		GridLayoutGroup grid = go.GetComponent<GridLayoutGroup>();
		(grid.constraint, grid.constraintCount) = (GridLayoutGroup.Constraint.FixedColumnCount, 4);
		LoopVerticalScrollRect list = go.AddComponent<LoopVerticalScrollRect>();
		list.prefabSource.prefabName = prefab;
		return list;
	}

	void BaseList(out LoopVerticalScrollRect list)
	{
		CellBaseScrollCB prefab = Prefab<CellBaseScrollCB>("CellBase");
		// Wires the toggle to the cell's handler by name, as the scene's prefab does.
		prefab.toggle.onValueChanged.AddPersistentListener(prefab, "onToggleValidChanged");
		list = List("CellBase");
	}

	static CellBaseScrollCB Cell(LoopVerticalScrollRect list, int i) { return list.Cells()[i].GetComponent<CellBaseScrollCB>(); }

	void ShopAndDrafts(int drafts)
	{
		LoadHostData();
		// u1 owns two of the dog base, which appears as "2 Left" instead of a price.
		store.bases.Add(new UserBaseDict { key = "002BaseDog", count = 2 });
		Assert.Equal("baseFoundEvent", Run(new GetCellBase { gameObjectWithStore = manager }));
		for (int i = 0; i < drafts; i++)
		{
			UserDraftDict d = new UserDraftDict { key = "d" + i, name = "Draft " + i, size = 32 };
			d.makeSprite();
			store.drafts.Add(d);
		}
	}

	/// <summary>
	/// Each case pairs a draft count with the draft rows it needs at four per row: 3 gives 1, 7
	/// gives 2, 0 gives none.
	/// </summary>
	[Theory]
	[InlineData(3, 1)]
	[InlineData(7, 2)]
	[InlineData(0, 0)]
	public void TheBaseListShowsDraftRowsThenTheShop(int drafts, int rows)
	{
		ShopAndDrafts(drafts);
		BaseList(out LoopVerticalScrollRect list);
		Assert.Equal("viewUpdatedEvent", Run(new UpdateCellBaseScrollView { gameObjectWithStore = manager, gameObjectScrollView = list.gameObject }));

		// With drafts, a four-cell header row and the padded draft rows come before the shop. For
		// 7 drafts that is 4 + 2 * 4 = 12, so the total is 12 + 4 + 3 = 19. With none, only the
		// shop header and three shop items remain, giving 7.
		int shopHeader = drafts == 0 ? 0 : 4 + rows * 4;
		Assert.Equal(shopHeader + 4 + 3, list.totalCount);
		Assert.Equal(list.totalCount, list.Cells().Count);
		if (drafts > 0)
		{
			Assert.True(Cell(list, 0).hintInProgressPanel.activeSelf);
			Assert.Equal("Draft 0", Cell(list, 4).nameBase.text);
			Assert.Same(store.drafts[0].sprite, Cell(list, 4).imgBase.sprite);
			Assert.Equal(new Vector2(64, 64), Cell(list, 4).imgBase.rectTransform.sizeDelta);
			// When the last draft row is not full, the cell right after the drafts is a blank.
			// Clicking it records its index with an empty type, sends no event and logs no
			// exception.
			if (drafts % 4 != 0)
			{
				CellBaseScrollCB blank = Cell(list, 4 + drafts);
				Assert.False(blank.infoPanel.activeSelf);
				int events = fsm.Fsm.Events().Count;
				blank.toggle.Click();
				Assert.Equal((4 + drafts, "", events), (bases.selectedCellIdx, bases.selectedType, fsm.Fsm.Events().Count));
				Assert.DoesNotContain(Debug.Logs(), l => l.Contains("Exception"));
			}
		}
		Assert.True(Cell(list, shopHeader).hintBasePanel.activeSelf);
		// The shop items follow their header row in the order Cat, Dog, Dragon.
		CellBaseScrollCB cat = Cell(list, shopHeader + 4), dog = Cell(list, shopHeader + 5), dragon = Cell(list, shopHeader + 6);
		Assert.Equal(("Cat", "100", true, false), (cat.nameBase.text, cat.priceBase.text, cat.imageCoins.enabled, cat.userBaseCount.enabled));
		Assert.Equal(("2 Left", true, false), (dog.userBaseCount.text, dog.userBaseCount.enabled, dog.priceBase.enabled));
		Assert.Equal(new Vector2(128, 128), dragon.imgBase.rectTransform.sizeDelta);
	}

	[Fact]
	public void PickingABaseThenADraftKeepsOneChoiceAndAPickedBaseBecomesADraft()
	{
		ShopAndDrafts(1);
		BaseList(out LoopVerticalScrollRect list);
		Run(new UpdateCellBaseScrollView { gameObjectWithStore = manager, gameObjectScrollView = list.gameObject });
		int before = fsm.Fsm.Events().Count;

		// With one draft, cells 0–3 are the header, 4 is the draft, 5–7 are blanks and 8–11 are
		// the shop header, so Cat is at 12.
		CellBaseScrollCB cat = Cell(list, 12), draft = Cell(list, 4);
		cat.toggle.Click();
		Assert.Equal(("CellBase", "001BaseCat"), (bases.selectedType, bases.selectedCellBaseDict.key));
		draft.toggle.Click();
		Assert.False(cat.toggle.isOn);
		Assert.Equal(("UserDraft", "d0"), (bases.selectedType, bases.selectedUserDraftDict.key));
		Assert.Null(bases.selectedCellBaseDict);
		// Picking the draft turns off the base toggle, which sends its own unselect before the
		// draft's select.
		Assert.Equal(new[] { "CELL_BASE_SELECTED", "CELL_BASE_UNSELECTED", "USER_DRAFT_SELECTED" }, fsm.Fsm.Events().Skip(before));

		Run(new ClearCellBaseToggle());
		Assert.False(draft.toggle.isOn);
		Assert.Equal((-1, "", null), (bases.selectedCellIdx, bases.selectedType, bases.selectedUserDraftDict));
		// Clearing sends three events and leaves no selection, with index -1.
		Assert.Equal(new[] { "USER_DRAFT_UNSELECTED", "CELL_BASE_UNSELECTED", "USER_DRAFT_UNSELECTED" }, fsm.Fsm.Events().Skip(before + 3));

		cat.toggle.Click();
		GameObject preview = new GameObject("Preview", typeof(Image));
		// DownloadImage copies the selected base's sprite into the preview and sizes it to 64×64.
		Assert.Equal("downloadImageSucceedEvent", Run(new DownloadImage { gameObjectWithFirebaseImage = preview }));
		Assert.Same(cat.imgBase.sprite, preview.GetComponent<Image>().sprite);
		Assert.Equal(new Vector2(64, 64), preview.GetComponent<RectTransform>().sizeDelta);

		// The base's layers are read first so they can be passed on to the new draft.
		GetBaseLayers layers = new GetBaseLayers { baseId = bases.selectedCellBaseDict.key };
		Run(layers);
		CreateUserDrafts create = new CreateUserDrafts
		{
			userId = "u1", baseId = bases.selectedCellBaseDict.key, layer0Base = layers.layerBase.Value, layer0Outline = layers.layerOutline.Value, layer1Eyes = layers.layerEyes.Value,
			layer1Main = layers.layerMain.Value, layer1Shadow = layers.layerShadow.Value, layer2Pattern1 = layers.layerPattern1.Value, layer2Pattern2 = layers.layerPattern2.Value, layerPalette = layers.layerPalette.Value
		};
		Assert.Equal("succeedEvent", Run(create));
		// The new draft is stored under its returned id with the cat base's key.
		Assert.Equal("001BaseCat", (string)Read("user-drafts/u1/" + create.draftId.Value + "/base"));
		Assert.Equal("dataFoundEvent", Run(new EditUserDraft { userId = "u1", draftId = create.draftId.Value }));
		GameObject canvas = new GameObject("Canvas", typeof(SpriteRenderer), typeof(Image), typeof(SpritePalette));
		Assert.Equal("succeedEvent", Run(new UpdateEditorCanvas { spriteGameObject = canvas, spritePaletteGameObject = canvas }));
		Texture2D shown = canvas.GetComponent<Image>().sprite.texture;
		Assert.Equal(32, shown.width);
		// The canvas shows a 32-pixel texture, and its pixel (10, 21) matches the cat sprite's.
		Assert.Equal(cat.imgBase.sprite.texture.GetPixel(10, 21), shown.GetPixel(10, 21));
	}

	CellPaletteScrollCB PaletteCell()
	{
		CellPaletteScrollCB prefab = Prefab<CellPaletteScrollCB>("CellPalette");
		// Six swatches, each pointing at its own Image and at the palette cell as its parent.
		for (int i = 0; i < 6; i++)
		{
			GameObject swatch = new GameObject("color" + i, typeof(Image), typeof(Outline), typeof(CellPaletteButtonCB));
			swatch.transform.SetParent(prefab.transform);
			(swatch.GetComponent<CellPaletteButtonCB>().img, swatch.GetComponent<CellPaletteButtonCB>().paletteParent) = (swatch.GetComponent<Image>(), prefab.gameObject);
			prefab.colors.Add(swatch);
		}
		return prefab;
	}

	[Fact]
	public void ThePaletteListShowsEachPaletteAndAClickSelectsIt()
	{
		LoadHostData();
		store.palettes.Add(new UserPaletteDict { key = "001PaletteSunset", count = 3 });
		// The free palette is held with a count of -99999.
		store.palettes.Add(new UserPaletteDict { key = GameConfig.freePaletteKey, count = -99999 });
		Assert.Equal("baseFoundEvent", Run(new GetCellPalette { gameObjectWithStore = manager }));
		PaletteCell();
		LoopVerticalScrollRect list = List("CellPalette");
		Assert.Equal("viewUpdatedEvent", Run(new UpdateCellPaletteScrollView { gameObjectWithStore = manager, gameObjectScrollView = list.gameObject }));

		CellPaletteScrollCB[] cells = list.Cells().Select(c => c.GetComponent<CellPaletteScrollCB>()).ToArray();
		// Three cells: the free palette, the owned Sunset and the unowned Ocean.
		Assert.Equal(3, cells.Length);
		Assert.Equal(("Starter", "Five colours to begin with", false, ""), (cells[0].nameBase.text, cells[0].descBase.text, cells[0].userPaletteCount.enabled, cells[0].priceBase.text));
		Assert.Equal(("3 Left", false), (cells[1].userPaletteCount.text, cells[1].priceBase.enabled));
		Assert.Equal(("3", true, false), (cells[2].priceBase.text, cells[2].imageGems.enabled, cells[2].imageCoins.enabled));
		// The free palette fills only five swatches, so the sixth stays hidden.
		Assert.Equal(new[] { true, true, true, true, true, false }, cells[0].colors.Select(c => c.GetComponent<Image>().enabled));
		Assert.Equal(new Color32(174, 174, 174, 255), (Color32)cells[0].colors[1].GetComponent<Image>().color);
		// Swatches of an unowned palette are drawn at half opacity.
		Assert.Equal(0.5f, cells[2].colors[0].GetComponent<Image>().color.a);
		Assert.Equal("002PaletteOcean", cells[2].colors[0].GetComponent<CellPaletteButtonCB>().paletteKey);

		// Clicking the unowned cell selects it at index 2.
		cells[2].onButtonClick();
		Assert.Equal(("CellPalette", "002PaletteOcean", 2), (palettes.selectedType, palettes.selectedCellPaletteDict.key, palettes.selectedCellIdx));
		Assert.Equal("CELL_PALETTE_SELECTED", fsm.Fsm.LastEvent());
	}

	[Fact]
	public void ASwatchOfAnOwnedPaletteSelectsItsColourAndOneOfAnUnownedOneOpensThePalette()
	{
		LoadHostData();
		store.palettes.Add(new UserPaletteDict { key = "001PaletteSunset", count = 2 });
		Run(new GetCellPalette { gameObjectWithStore = manager });
		PaletteCell();
		LoopVerticalScrollRect list = List("CellPalette");
		Run(new UpdateCellPaletteScrollView { gameObjectWithStore = manager, gameObjectScrollView = list.gameObject });
		CellPaletteScrollCB[] cells = list.Cells().Select(c => c.GetComponent<CellPaletteScrollCB>()).ToArray();

		CellPaletteButtonCB sunset = cells[1].colors[2].GetComponent<CellPaletteButtonCB>();
		// A swatch of an owned palette sets the editor's colour and sends PALETTE_BUTTON_CLICK.
		sunset.onButtonClick();
		Assert.Equal(new Color32(231, 111, 81, 255), editor.selectedColor);
		Assert.Equal("PALETTE_BUTTON_CLICK", fsm.Fsm.LastEvent());

		editor.selectedColor = new Color32();
		CellPaletteButtonCB ocean = cells[2].colors[0].GetComponent<CellPaletteButtonCB>();
		// A swatch of an unowned palette leaves the colour alone and selects the palette instead.
		ocean.onButtonClick();
		Assert.Equal(new Color32(), editor.selectedColor);
		Assert.Equal(("CellPalette", "002PaletteOcean"), (palettes.selectedType, palettes.selectedCellPaletteDict.key));
		Assert.Equal("CELL_PALETTE_SELECTED", fsm.Fsm.LastEvent());

		// On the recent path an unowned palette still sets no colour. A count of 0 still sets
		// Sunset's colour, but a count of -1 does not.
		ocean.onRecentButtonClick();
		Assert.Equal(new Color32(), editor.selectedColor);
		store.palettes[0].count = 0;
		sunset.onRecentButtonClick();
		Assert.Equal(new Color32(231, 111, 81, 255), editor.selectedColor);
		store.palettes[0].count = -1;
		editor.selectedColor = new Color32();
		sunset.onRecentButtonClick();
		Assert.Equal(new Color32(), editor.selectedColor);
	}

	[Fact]
	public void ImagesDownloadFromFilesAndOtherAddressesFail()
	{
		Texture2D tex = new Texture2D(3, 2);
		tex.SetPixel(0, 0, Color.red);
		string file = Path.Combine(dataPath, "cell.png");
		Directory.CreateDirectory(dataPath);
		// Writes a 3×2 PNG with a red pixel at (0, 0), to be downloaded through its file URI.
		File.WriteAllBytes(file, tex.EncodeToPNG());

		FirebaseImage image = Engine.Build<FirebaseImage>();
		image.gameObject.AddComponent<Image>();
		// The image and toggle start off, and a finished download turns both back on.
		image.img.enabled = false;
		image.toggle.interactable = false;
		image.StartDownload(new Uri(file).AbsoluteUri);
		Assert.True(Engine.RunUntil(() => image.img.sprite != null));
		Assert.Equal((3, 2, Color.red), (image.img.sprite.texture.width, image.img.sprite.texture.height, image.img.sprite.texture.GetPixel(0, 0)));
		Assert.Equal(new Vector2(64, 64), image.GetComponent<RectTransform>().sizeDelta);
		Assert.True(image.img.enabled && image.toggle.interactable);

		FirebaseImage remote = Engine.Build<FirebaseImage>();
		// An https address fails with a log message and leaves no sprite.
		remote.StartDownload("https://example.com/a.png");
		Assert.True(Engine.RunUntil(() => Debug.Logs().Contains("Cannot resolve destination host")));
		Assert.Null(remote.img.sprite);

		Debug.ClearLogs();
		// A WWWDl added alone starts a download by itself and logs the same failure.
		new GameObject("Dl", typeof(Image), typeof(WWWDl));
		Assert.True(Engine.RunUntil(() => Debug.Logs().Contains("Cannot resolve destination host")));
	}

	[Fact]
	public void InitOnStartFillsItsListOnStart()
	{
		ShopAndDrafts(0);
		Prefab<CellBaseScrollCB>("CellBase");
		LoopVerticalScrollRect list = List("CellBase");
		// totalCount is set directly; no update action runs.
		list.totalCount = 5;
		list.gameObject.AddComponent<SG.InitOnStart>();
		Assert.Empty(list.Cells());
		// The first frame runs Start, which fills five cells: the shop header row, then Cat at
		// index 4, since there are no drafts.
		Engine.Frame();
		Assert.Equal(5, list.Cells().Count);
		Assert.True(Cell(list, 0).hintBasePanel.activeSelf);
		Assert.Equal("Cat", Cell(list, 4).nameBase.text);
	}
}
