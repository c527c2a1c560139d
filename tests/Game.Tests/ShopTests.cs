/*
 * Runs the shop's PlayMaker actions one at a time against a database seeded with `Db`,
 * `LoadHostData` or `FirebaseDatabaseLoad`, and checks the event name each action ends on. After
 * each run the tests inspect the shared fixtures inherited from `GameTest` (`store`, `editor`,
 * `bases`, `palettes`, `manager`, `DBUserMgr.Instance`) or read database nodes back with `Read`.
 * The tests cover loading the bank, shop cells, recent colours and drafts, writing drafts,
 * changing balances, uploading the on-disk edit cache, requesting a gem purchase and tinting
 * palette swatches.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
	/// <summary>
	/// A 2x2 draft whose layer strings hold one r,g,b triple per pixel. The assertions expect index
	/// 1 at texture (1,1) and index 3 at (1,0). So triples run left to right from the top row,
	/// while texture y counts up from the bottom.
	/// </summary>
	const string Draft = "{\"base\":\"001BaseCat\",\"name\":\"Tom\",\"size\":2,\"layer0-base\":\"1,2,3,1,2,3,1,2,3,-1,0,0\",\"layer0-outline\":\"-1,0,0,9,9,9\",\"layer1-eyes\":\"-1,0,0\",\"layer1-main\":\"-1,0,0,-1,0,0,-1,0,0,7,7,7\",\"layer1-shadow\":\"-1,0,0\",\"layer2-pattern1\":\"-1,0,0\",\"layer2-pattern2\":\"-1,0,0\",\"layer-palette\":\"p1,p1,p2,p1\"}";

	[Fact]
	public void GameDataLoadsTheBankOrFailsWithoutOne()
	{
		// One successful load fills three places: the store, the action's own outputs and
		// `DBUserMgr`.
		Db("{\"bank\":{\"u1\":{\"coins\":120,\"gems\":4}}}");
		GetGameData get = new GetGameData { userId = "u1" };
		Assert.Equal("dataFoundEvent", Run(get));
		Assert.Equal((120, 4), (store.coins, store.gems));
		Assert.Equal((120, 4), (get.coins.Value, get.gems.Value));
		Assert.Equal((120, 4), (DBUserMgr.Instance.Coins, DBUserMgr.Instance.Gems));

		// A user with no bank node ends on `failureEvent`.
		Assert.Equal("failureEvent", Run(new GetGameData { userId = "nobody" }));
	}

	[Fact]
	public void ShopBasesAndPalettesComeWithSpritesColoursAndOwnedCounts()
	{
		// Host data holds three shop bases; the expected sprite widths of 32, 32 and 64 follow
		// each base's size.
		LoadHostData();
		FirebaseDatabaseLoad("user-bases/u1", "{\"002BaseDog\":{\"count\":2}}");
		// The draft pixels string "0;5;" ends with a separator, yet only "0" and "5" are expected
		// back, so the empty trailing piece is dropped.
		FirebaseDatabaseLoad("user-palettes/u1", "{\"001PaletteSunset\":{\"count\":5,\"max\":20,\"colors\":\"1,2,3\",\"drafts\":{\"d1\":{\"pixels\":\"0;5;\"}}}}");

		Assert.Equal("dataFoundEvent", Run(new GetUserBases { userId = "u1" }));
		Assert.Equal("dataFoundEvent", Run(new GetUserPalettes { userId = "u1" }));
		Assert.Equal("baseFoundEvent", Run(new GetCellBase { gameObjectWithStore = manager }));
		Assert.Equal("baseFoundEvent", Run(new GetCellPalette { gameObjectWithStore = manager }));

		// Cells absent from the user's bases get an owned count of 0, while 002BaseDog shows the
		// stored count of 2.
		Assert.Equal(new[] { ("001BaseCat", 32, 0), ("002BaseDog", 32, 2), ("003BaseDragon", 64, 0) },
			bases.cells.Select(c => (c.key, c.sprite.texture.width, c.userBaseCount)));
		Assert.Equal(new[] { 0, 5, 0 }, palettes.cells.Select(c => c.userPaletteCount));
		Assert.Equal(new Color32(250, 214, 165, 255), (Color32)palettes.cells[1].colors[0]);
		Assert.Equal(8, palettes.cells[1].sprite.texture.width);

		UserPaletteDict owned = store.palettes.Single();
		Assert.Equal(("001PaletteSunset", 5, 20), (owned.key, owned.count, owned.max));
		Assert.Equal(new[] { "0", "5" }, owned.draftPixels.Single().pixels);
		Assert.Equal("001PaletteSunset", owned.draftPixels.Single().paletteKey);

		// a shop base without its size, a palette without its colours
		FirebaseDatabaseLoad("game-bases/002BaseDog/size", "null");
		// Writing null removes the node, so the following runs see a base without a size and a
		// palette without colours.
		FirebaseDatabaseLoad("game-palettes/001PaletteSunset/colors", "null");
		Assert.Equal("failureEvent", Run(new GetCellBase { gameObjectWithStore = manager }));
		Assert.Equal("failureEvent", Run(new GetCellPalette { gameObjectWithStore = manager }));
	}

	void FirebaseDatabaseLoad(string path, string json)
	{
		// Waits on the write so the data is in place before the next action runs.
		Firebase.Database.FirebaseDatabase.DefaultInstance.GetReference(path).SetRawJsonValueAsync(json).Wait();
	}

	[Fact]
	public void RecentColoursLoadNewestFirstOrFallBackToOne()
	{
		// Recent colours are "key,r,g,b" entries separated by semicolons. u2 has a node but no
		// `recent` field, and u3 has no node at all.
		Db("{\"user-colors\":{\"u1\":{\"recent\":\"a,1,2,3;b,4,5,6\"},\"u2\":{\"other\":1}}}");
		Assert.Equal("dataFoundEvent", Run(new GetUserColors { userId = "u1" }));
		Assert.Equal(new[] { "a,1,2,3", "b,4,5,6" }, store.recentColors.Select(c => c.EncodeStr()));
		// The editor takes its current colour from the first entry, (1,2,3).
		Assert.Equal(new Color32(1, 2, 3, 255), editor.currentColor);

		Assert.Equal("dataFoundEvent", Run(new GetUserColors { userId = "u2" }));
		// Without a `recent` field, the list falls back to a single entry using the free palette
		// key and 22,152,134.
		Assert.Equal(new[] { GameConfig.freePaletteKey + ",22,152,134" }, store.recentColors.Select(c => c.EncodeStr()));
		// Only a missing user node fails.
		Assert.Equal("failureEvent", Run(new GetUserColors { userId = "u3" }));
	}

	[Fact]
	public void DraftsLoadWithTheirLayersAndSprites()
	{
		Db("{\"user-drafts\":{\"u1\":{\"d1\":" + Draft + "}}}");
		Assert.Equal("dataFoundEvent", Run(new GetUserDrafts { userId = "u1" }));
		UserDraftDict listed = store.drafts.Single();
		Assert.Equal(("d1", "001BaseCat", "Tom", 2), (listed.key, listed.baseId, listed.name, listed.size));
		Assert.Equal((Color)new Color32(1, 2, 3, 255), listed.sprite.texture.GetPixel(0, 1));
		// Pixel (1,1) is 9,9,9 from the outline layer, although the base layer sets index 1 to
		// 1,2,3, so the outline is drawn over the base.
		Assert.Equal((Color)new Color32(9, 9, 9, 255), listed.sprite.texture.GetPixel(1, 1));
		Assert.Equal(new[] { "p1", "p1", "p2", "p1" }, listed.layerPalette);

		// Writes the loaded drafts to the cache that `EditUserDraftFromCache` reads; the cached
		// copy belongs to u1, so a request for u2 fails.
		Run(new SaveUserDraftToCache { userId = "u1" });
		Assert.Equal("dataFoundEvent", Run(new EditUserDraftFromCache { userId = "u1", draftId = "d1" }));
		Assert.Equal("d1", editor.userDraftDict.key);
		Assert.NotNull(editor.userDraftDict.sprite);
		Assert.Equal("failureEvent", Run(new EditUserDraftFromCache { userId = "u2", draftId = "d1" }));

		// Loads the draft straight from the database; the main layer's fourth triple shows at
		// (1,0).
		Assert.Equal("dataFoundEvent", Run(new EditUserDraft { userId = "u1", draftId = "d1" }));
		UserDraftDict edited = editor.userDraftDict;
		Assert.Equal((Color)new Color32(7, 7, 7, 255), edited.sprite.texture.GetPixel(1, 0));
		Assert.Equal("failureEvent", Run(new EditUserDraft { userId = "u1", draftId = "d9" }));
	}

	[Fact]
	public void BaseLayersComeWithADefaultPalette()
	{
		LoadHostData();
		GetBaseLayers get = new GetBaseLayers { baseId = "003BaseDragon" };
		Assert.Equal("dataFoundEvent", Run(get));
		// Layer strings come back as stored, and an empty layer reads "-1,0,0".
		Assert.StartsWith("-1,0,0", get.layerBase.Value);
		Assert.Equal("-1,0,0", get.layerPattern2.Value);
		string[] palette = get.layerPalette.Value.Split(',');
		// The default palette holds one key per pixel: size 64 gives 64 * 64 = 4096 entries.
		Assert.Equal(64 * 64, palette.Length);
		Assert.All(palette, key => Assert.Equal(GameConfig.freePaletteKey, key));
		Assert.Equal("failureEvent", Run(new GetBaseLayers { baseId = "none" }));
		// a base without its size
		Firebase.Database.FirebaseDatabase.DefaultInstance.GetReference("game-layers/003BaseDragon/size").SetValueAsync(null).Wait();
		// Without a size the palette length cannot be derived, and the action fails.
		Assert.Equal("failureEvent", Run(new GetBaseLayers { baseId = "003BaseDragon" }));
	}

	[Fact]
	public void ANewDraftIsWrittenFromTheSelectedBase()
	{
		// The draft's size is taken from the selected base cell, not from the action's fields.
		bases.selectedCellBaseDict = new CellBaseDict { key = "b1", size = 32 };
		CreateUserDrafts create = new CreateUserDrafts
		{
			userId = "u1", baseId = "b1", layer0Base = "1,2,3", layer0Outline = "4,5,6", layer1Eyes = "-1,0,0", layer1Main = "-1,0,0",
			layer1Shadow = "-1,0,0", layer2Pattern1 = "-1,0,0", layer2Pattern2 = "-1,0,0", layerPalette = "p"
		};
		Assert.Equal("succeedEvent", Run(create));
		JToken draft = Read("user-drafts/u1/" + create.draftId.Value);
		// The generated id is expected to have 20 characters, the length of a database push key.
		Assert.Equal(20, create.draftId.Value.Length);
		// A new draft is named "Unnamed", and the layer strings are stored unchanged.
		Assert.Equal(("b1", "Unnamed", 32, "1,2,3", "4,5,6", "p"), ((string)draft["base"], (string)draft["name"], (int)draft["size"], (string)draft["layer0-base"], (string)draft["layer0-outline"], (string)draft["layer-palette"]));
	}

	[Fact]
	public void CoinsAndGemsAreDeducedAndExchangedInTheBank()
	{
		Db("{\"bank\":{\"u1\":{\"coins\":100,\"gems\":5}}}");
		// Deducting works out as 100 - 30 = 70 coins and 5 - 2 = 3 gems.
		Assert.Equal("succeedEvent", Run(new DeduceCoinsGems { userId = "u1", coins = 30, gems = 2 }));
		Assert.Equal(JToken.Parse("{\"coins\":70,\"gems\":3}"), Read("bank/u1"));
		// `DBUserMgr` updates after the action returns, so frames are run until the new balance
		// shows.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 70 && DBUserMgr.Instance.Gems == 3));

		// Gems arrive as a string. Exchanging 3 gems adds 500 coins: 70 + 500 = 570 coins, and 3 -
		// 3 = 0 gems.
		Assert.Equal("succeedEvent", Run(new ExchangeCoins { userId = "u1", coins = 500, gems = "3" }));
		Assert.Equal(JToken.Parse("{\"coins\":570,\"gems\":0}"), Read("bank/u1"));
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 570 && DBUserMgr.Instance.Gems == 0));

		// more than the bank holds
		Assert.Equal("failureEvent", Run(new ExchangeCoins { userId = "u1", coins = 500, gems = "1" }));
		// Asking for 1 gem when 0 are held, or 600 coins when 570 are held, fails. In both cases
		// the bank node is left as it was.
		Assert.Equal("failureEvent", Run(new DeduceCoinsGems { userId = "u1", coins = 600, gems = 0 }));
		Assert.Equal(JToken.Parse("{\"coins\":570,\"gems\":0}"), Read("bank/u1"));
	}

	[Fact]
	public void UsingABaseTakesOneUntilNoneIsLeft()
	{
		Db("{\"user-bases\":{\"u1\":{\"b1\":{\"count\":1}}}}");
		Assert.Equal("succeedEvent", Run(new DeduceUserBases { userId = "u1", baseId = "b1" }));
		Assert.Equal(0, (int)Read("user-bases/u1/b1/count"));
		// At a count of 0, taking a base fails and the count stays at 0 instead of going negative.
		Assert.Equal("failureEvent", Run(new DeduceUserBases { userId = "u1", baseId = "b1" }));
		Assert.Equal(0, (int)Read("user-bases/u1/b1/count"));
	}

	[Fact]
	public void ASavedColourBecomesTheFirstOfAtMostThirteen()
	{
		// The list is already at thirteen entries; after the save it still holds thirteen, with
		// the new colour first.
		for (int i = 0; i < 13; i++) store.recentColors.AddLast(new RecentColorDict { key = "k", color = Color.black });
		editor.selectedColor = new Color32(200, 100, 50, 255);
		Assert.Equal("dataSaveEvent", Run(new SaveRecentColors { userId = "u1" }));
		Assert.Equal(new Color32(200, 100, 50, 255), editor.currentColor);
		string[] saved = ((string)Read("user-colors/u1/recent")).Split(';');
		Assert.Equal(13, saved.Length);
		// The selected colour becomes the current colour and is encoded first in the saved string.
		Assert.Equal(",200,100,50", saved[0]);
	}

	[Fact]
	public void TheEditCacheIsUploadedOnlyForItsUserWithOneDraft()
	{
		UserDraftDict draft = new UserDraftDict { key = "d1", baseId = "b1", name = "Tom", size = 1 };
		draft.layerBase.AddRange(new[] { 1, 2, 3 });
		draft.layerPalette.Add("p1");
		new UserDraftEditCache { userId = "u1", drafts = new List<UserDraftDict> { draft } }.saveToDisk();
		UserPaletteDict palette = new UserPaletteDict { key = "p1", count = 3, max = 4 };
		palette.draftPixels.Add(new UserPaletteDraftPixels { draftKey = "d1", pixels = new List<string> { "0" } });
		UserPaletteCache paletteCache = new UserPaletteCache { userId = "u1", palettes = new List<UserPaletteDict> { palette } };
		// The palette cache is prepared before it is saved, then uploaded with the drafts.
		paletteCache.prepareForCache();
		paletteCache.saveToDisk();

		// The cache on disk belongs to u1, so an upload for u2 fails.
		Assert.Equal("failureEvent", Run(new SaveUserDraftEditCacheToFirebase { userId = "u2" }));
		Assert.Equal("dataSaveEvent", Run(new SaveUserDraftEditCacheToFirebase { userId = "u1" }));
		Assert.Equal("1,2,3", (string)Read("user-drafts/u1/d1/layer0-base"));
		// The uploaded palette has no colours field, and its draft pixels are stored under the
		// draft key.
		Assert.Equal(JToken.Parse("{\"count\":3,\"max\":4,\"drafts\":{\"d1\":{\"pixels\":\"0\"}}}"), Read("user-palettes/u1/p1"));

		new UserDraftEditCache { userId = "u1", drafts = new List<UserDraftDict> { draft, draft } }.saveToDisk();
		// A cache holding two drafts is refused, even though both are the same draft.
		Assert.Equal("failureEvent", Run(new SaveUserDraftEditCacheToFirebase { userId = "u1" }));
	}

	[Fact]
	public void BuyingGemsAsksTheStoreWhichPaysNothing()
	{
		Purchaser purchaser = manager.AddComponent<Purchaser>();
		Db("{\"bank\":{\"u1\":{\"coins\":0,\"gems\":0}}}");
		// Enters the purchase state directly and gives it three frames to reach the store.
		fsm.Fsm.EnterState(new PurchaseGems { selectedShopItemId = "gems_10", userId = "u1" });
		Engine.Frames(3);
		Assert.Equal(new[] { "gems_10" }, purchaser.Requested());
		// Only the request for "gems_10" is recorded. Nothing completes the purchase, so both the
		// bank node and the store stay at zero.
		Assert.Equal(JToken.Parse("{\"coins\":0,\"gems\":0}"), Read("bank/u1"));
		Assert.Equal(0, store.gems);
	}

	[Fact]
	public void APaletteTintsItsSixSwatchesInOrder()
	{
		Image[] swatches = Enumerable.Range(0, 6).Select(i => new GameObject("swatch" + i).AddComponent<Image>()).ToArray();
		// Six "r,g,b" triples separated by semicolons, one for each target in order; each swatch
		// gets full alpha.
		CellPalettePurchase tint = new CellPalettePurchase { colorStr = "255,0,0;0,255,0;0,0,255;1,1,1;2,2,2;3,3,3" };
		FsmOwnerDefault[] targets = swatches.Select(s => new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = s.gameObject }).ToArray();
		(tint.gameObject0, tint.gameObject1, tint.gameObject2, tint.gameObject3, tint.gameObject4, tint.gameObject5) = (targets[0], targets[1], targets[2], targets[3], targets[4], targets[5]);
		Assert.Equal("FINISHED", Run(tint));
		Assert.Equal(new Color32[] { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(1, 1, 1, 255), new Color32(2, 2, 2, 255), new Color32(3, 3, 3, 255) },
			swatches.Select(s => (Color32)s.color));
	}
}
