/*
 * Round-trips game and user data through the on-disk caches with PlayMaker actions run by
 * GameTest's Run. Save actions write the in-memory lists of bases, palettes, store and editor to
 * disk, and Load actions read them back into those lists. Exist actions report whether a cache is
 * present. Base and Draft build two-by-two fixtures whose pixels are flat lists of red, green and
 * blue ints, three per pixel, top row first, with -1 marking transparent. Several tests read the
 * files again through fresh cache objects and loadFromDisk to see what was written. The last test
 * checks how draft layers stack into a sprite and how a canvas is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

public class CacheTests : GameTest
{
	static CellBaseDict Base(string key)
	{
		// A size-2 game base named after its key. Its twelve ints are four pixels in two rows of
		// two.
		CellBaseDict b = new CellBaseDict { key = key, size = 2, name = key };
		// top row: red, transparent; bottom row: green, blue
		b.layerImage.AddRange(new[] { 255, 0, 0, -1, 0, 0, 0, 255, 0, 0, 0, 255 });
		return b;
	}

	/// <summary>
	/// A size-2 draft on base b1. Its base layer has three pixels of 10,20,30 and a transparent
	/// bottom-right. The eyes layer covers only the first two pixels: transparent, then 1,2,3. Each
	/// of the four pixels also has a palette key.
	/// </summary>
	static UserDraftDict Draft(string key)
	{
		UserDraftDict d = new UserDraftDict { key = key, baseId = "b1", name = "Mine", size = 2 };
		d.layerBase.AddRange(new[] { 10, 20, 30, 10, 20, 30, 10, 20, 30, -1, 0, 0 });
		d.layerEyes.AddRange(new[] { -1, 0, 0, 1, 2, 3 });
		d.layerPalette.AddRange(new[] { "p1", "p1", "p2", "p1" });
		return d;
	}

	/// <summary>
	/// Runs once for each of six caches, pairing its exist check with its save action.
	/// </summary>
	[Theory]
	[InlineData(typeof(IsGameBaseCacheExist), typeof(SaveGameBaseToCache))]
	[InlineData(typeof(IsGamePaletteCacheExist), typeof(SaveGamePaletteToCache))]
	[InlineData(typeof(IsUserBaseCacheExist), typeof(SaveUserBaseToCache))]
	[InlineData(typeof(IsUserColorCacheExist), typeof(SaveUserColorToCache))]
	[InlineData(typeof(IsUserDraftCacheExist), typeof(SaveUserDraftToCache))]
	[InlineData(typeof(IsUserPaletteCacheExist), typeof(SaveUserPaletteToCache))]
	public void ExistCheckAnswersBeforeAndAfterTheSave(Type isAction, Type saveAction)
	{
		// Each case starts with no cache, so the first check reports cacheNotExistEvent.
		Assert.Equal("cacheNotExistEvent", Run((FsmStateAction)Activator.CreateInstance(isAction)));
		FsmStateAction save = (FsmStateAction)Activator.CreateInstance(saveAction);
		// User caches need an id. GetField returns null for game cache actions that have no userId
		// field, and the ?. then skips the assignment.
		save.GetType().GetField("userId")?.SetValue(save, new FsmString { Value = "u1" });
		Assert.Equal("dataSaveEvent", Run(save));
		Assert.Equal("cacheExistEvent", Run((FsmStateAction)Activator.CreateInstance(isAction)));
	}

	[Fact]
	public void GameBasesComeBackWithSpritesAndOwnedCounts()
	{
		bases.cells.Add(Base("b1"));
		bases.cells.Add(Base("b2"));
		Assert.Equal("dataSaveEvent", Run(new SaveGameBaseToCache()));

		// Clearing the list and then owning b2 with count 3 shows that loading refills the list
		// and takes owned counts from the store, with 0 for an unowned base.
		bases.cells.Clear();
		store.bases.Add(new UserBaseDict { key = "b2", count = 3 });
		Assert.Equal("dataLoadEvent", Run(new LoadGameBaseFromCache()));

		Assert.Equal(new[] { "b1", "b2" }, bases.cells.Select(c => c.key));
		Assert.Equal(new[] { 0, 3 }, bases.cells.Select(c => c.userBaseCount));
		Texture2D tex = bases.cells[0].sprite.texture;
		// GetPixel counts y from the bottom, so y=1 is the top row. That gives red at top-left,
		// zero alpha for the -1 pixel and blue at bottom-right.
		Assert.Equal(Color.red, tex.GetPixel(0, 1));
		Assert.Equal(0f, tex.GetPixel(1, 1).a);
		Assert.Equal(Color.blue, tex.GetPixel(1, 0));
	}

	[Fact]
	public void GamePalettesComeBackWithOwnedCounts()
	{
		CellPaletteDict p = new CellPaletteDict { key = "p1", size = 1, name = "One", colorStr = "1,2,3" };
		p.layerImage.AddRange(new[] { 1, 2, 3 });
		palettes.cells.Add(p);
		Assert.Equal("dataSaveEvent", Run(new SaveGamePaletteToCache()));

		palettes.cells.Clear();
		// The count comes from the store at load time, not from the saved palette.
		store.palettes.Add(new UserPaletteDict { key = "p1", count = 7 });
		Assert.Equal("dataLoadEvent", Run(new LoadGamePaletteFromCache()));
		Assert.Equal(7, palettes.cells.Single().userPaletteCount);
		Assert.Equal("1,2,3", palettes.cells.Single().colorStr);
		Assert.NotNull(palettes.cells.Single().sprite);
	}

	[Fact]
	public void UserPalettesKeepColoursAndDraftPixelsAndRefuseAnotherUser()
	{
		UserPaletteDict owned = new UserPaletteDict { key = "p1", count = 4, max = 9 };
		owned.colors.Add(new Color(1f, 0.5f, 0f));
		owned.draftPixels.Add(new UserPaletteDraftPixels { draftKey = "d1", paletteKey = "p1", pixels = new List<string> { "3", "4" } });
		store.palettes.Add(owned);
		Assert.Equal("dataSaveEvent", Run(new SaveUserPaletteToCache { userId = "u1" }));

		store.palettes = new List<UserPaletteDict>();
		// A cache saved for u1 is refused to u2, and the failed load adds nothing to the store.
		Assert.Equal("failureEvent", Run(new LoadUserPaletteFromCache { userId = "u2" }));
		Assert.Empty(store.palettes);

		Assert.Equal("dataLoadEvent", Run(new LoadUserPaletteFromCache { userId = "u1" }));
		UserPaletteDict loaded = store.palettes.Single();
		Assert.Equal(("p1", 4, 9), (loaded.key, loaded.count, loaded.max));
		// Colours are compared as Color32, so the round trip is checked only to byte precision.
		Assert.Equal((Color32)new Color(1f, 0.5f, 0f), (Color32)loaded.colors.Single());
		UserPaletteDraftPixels pixels = loaded.draftPixels.Single();
		// The draft pixel entries 3 and 4 encode as 3;4.
		Assert.Equal(("d1", "p1", "3;4"), (pixels.draftKey, pixels.paletteKey, pixels.EncodeStr()));
	}

	[Fact]
	public void UserBasesRoundTrip()
	{
		store.bases.Add(new UserBaseDict { key = "b1", count = 2 });
		Assert.Equal("dataSaveEvent", Run(new SaveUserBaseToCache { userId = "u1" }));
		store.bases = new List<UserBaseDict>();
		Assert.Equal("dataLoadEvent", Run(new LoadUserBaseFromCache { userId = "u1" }));
		Assert.Equal(2, store.isBaseUserOwned("b1").count);
		// isBaseUserOwned returns null for a key the player does not own.
		Assert.Null(store.isBaseUserOwned(GameConfig.freePaletteKey));
	}

	[Fact]
	public void UserDraftsComeBackWithSprites()
	{
		store.drafts.Add(Draft("d1"));
		Assert.Equal("dataSaveEvent", Run(new SaveUserDraftToCache { userId = "u1" }));
		store.drafts = new List<UserDraftDict>();
		Assert.Equal("dataLoadEvent", Run(new LoadUserDraftFromCache { userId = "u1" }));
		UserDraftDict d = store.drafts.Single();
		Assert.Equal(new[] { "p1", "p1", "p2", "p1" }, d.layerPalette);
		// Pixel (0,1) is top-left, where the eyes layer is transparent, so the base colour
		// 10,20,30 shows.
		Assert.Equal((Color)new Color32(10, 20, 30, 255), d.sprite.texture.GetPixel(0, 1));
	}

	[Fact]
	public void RecentColoursKeepTheirOrder()
	{
		store.recentColors.AddLast(new RecentColorDict { key = "a", color = Color.red });
		store.recentColors.AddLast(new RecentColorDict { key = "b", color = Color.blue });
		Assert.Equal("dataSaveEvent", Run(new SaveUserColorToCache { userId = "u1" }));
		store.recentColors.Clear();
		Assert.Equal("dataLoadEvent", Run(new LoadUserColorFromCache { userId = "u1" }));
		// Keys and byte channels come back in list order: red, then blue.
		Assert.Equal(new[] { "a,255,0,0", "b,0,0,255" }, store.recentColors.Select(c => c.EncodeStr()));
	}

	[Fact]
	public void BasesUserDraftsAndUserBasesAreSavedTogether()
	{
		bases.cells.Add(Base("b1"));
		store.bases.Add(new UserBaseDict { key = "b1", count = 1 });
		store.drafts.Add(Draft("d1"));
		Assert.Equal("dataSaveEvent", Run(new SaveGameBaseUserDraftToCache { userId = "u1" }));

		// Fresh cache objects read each file straight from disk. The user base and draft caches
		// are tagged u1.
		GameBaseCache game = new GameBaseCache();
		game.loadFromDisk();
		UserBaseCache user = new UserBaseCache();
		user.loadFromDisk();
		UserDraftCache drafts = new UserDraftCache();
		drafts.loadFromDisk();
		Assert.Equal("b1", game.bases.Single().key);
		Assert.Equal(("u1", 1), (user.userId, user.bases.Single().count));
		Assert.Equal(("u1", "d1"), (drafts.userId, drafts.drafts.Single().key));
	}

	[Fact]
	public void UpdatingAUserBaseAddsToItOrAppendsItToTheCache()
	{
		store.bases.Add(new UserBaseDict { key = "b1", count = 1 });
		// b1 is owned with count 1, so adding 2 gives 3 in the store.
		Assert.Equal("succeedEvent", Run(new UpdateUserBaseInCache { userId = "u1", baseId = "b1", quantity = 2 }));
		Assert.Equal(3, store.isBaseUserOwned("b1").count);

		// b2 is not in the store. It is appended to the file with count 5, but the store still
		// lacks it.
		Assert.Equal("succeedEvent", Run(new UpdateUserBaseInCache { userId = "u1", baseId = "b2", quantity = 5 }));
		UserBaseCache cache = new UserBaseCache();
		cache.loadFromDisk();
		Assert.Equal(new[] { ("b1", 3), ("b2", 5) }, cache.bases.Select(b => (b.key, b.count)));
		Assert.Null(store.isBaseUserOwned("b2"));
	}

	[Fact]
	public void UpdatingABaseCountIgnoresAnUnknownBase()
	{
		store.bases.Add(new UserBaseDict { key = "b1", count = 1 });
		// An unknown base still reports success and writes nothing for b9. For b1 the quantity is
		// added: 1 + -1 = 0.
		Assert.Equal("succeedEvent", Run(new UpdateUserBaseCountInCache { userId = "u1", baseId = "b9", quantity = 2 }));
		Assert.Equal("succeedEvent", Run(new UpdateUserBaseCountInCache { userId = "u1", baseId = "b1", quantity = -1 }));
		UserBaseCache cache = new UserBaseCache();
		cache.loadFromDisk();
		Assert.Equal(new[] { ("b1", 0) }, cache.bases.Select(b => (b.key, b.count)));
	}

	[Fact]
	public void BuyingAPaletteAddsToCountAndMaxOrReplacesUnlimited()
	{
		store.palettes.Add(new UserPaletteDict { key = "owned", count = 3, max = 5 });
		store.palettes.Add(new UserPaletteDict { key = "free", count = -99999, max = -99999 });
		// owned goes from 3 to 13 and from 5 to 15, because 10 is added to count and max.
		Assert.Equal("succeedEvent", Run(new UpdateUserPaletteInCache { userId = "u1", paletteId = "owned", quantity = 10 }));
		// The -99999 values of free are replaced by the quantity, giving 10 and 10.
		Assert.Equal("succeedEvent", Run(new UpdateUserPaletteInCache { userId = "u1", paletteId = "free", quantity = 10 }));
		// A new palette gets count and max equal to the quantity. Its colours come from r,g,b
		// triples separated by semicolons.
		Assert.Equal("succeedEvent", Run(new UpdateUserPaletteInCache { userId = "u1", paletteId = "new", quantity = 4, colors = "255,0,0;0,0,255" }));
		// A two-channel triple is refused, and bad is not written.
		Assert.Equal("failureEvent", Run(new UpdateUserPaletteInCache { userId = "u1", paletteId = "bad", quantity = 4, colors = "255,0" }));

		UserPaletteCache cache = new UserPaletteCache();
		cache.loadFromDisk();
		cache.restoreForCache();
		Assert.Equal(new[] { ("owned", 13, 15), ("free", 10, 10), ("new", 4, 4) }, cache.palettes.Select(p => (p.key, p.count, p.max)));
		Assert.Equal(new[] { Color.red, Color.blue }, cache.palettes[2].colors);
	}

	[Fact]
	public void UpdatingRecentColoursPutsTheSelectedColourFirst()
	{
		// Thirteen colours whose red channel runs from 0 to 12.
		for (int i = 0; i < 13; i++) store.recentColors.AddLast(new RecentColorDict { key = "k", color = new Color(i / 255f, 0, 0) });
		editor.selectedColor = new Color32(1, 2, 3, 255);
		// The selected colour 1,2,3 goes to the front and the count stays at 13. The last entry,
		// red 12, drops off, so the file ends with red 11. The new entry's key is written as
		// empty.
		Assert.Equal("dataSaveEvent", Run(new UpdateUserColorInCache { userId = "u1" }));

		Assert.Equal(13, store.recentColors.Count);
		Assert.Equal(new Color32(1, 2, 3, 255), (Color32)store.recentColors.First.Value.color);
		Assert.Equal(new Color32(1, 2, 3, 255), editor.currentColor);
		UserColorCache cache = new UserColorCache();
		cache.loadFromDisk();
		Assert.Equal(",1,2,3", cache.recentColors[0].EncodeStr());
		Assert.Equal("k,11,0,0", cache.recentColors[12].EncodeStr());
	}

	[Fact]
	public void DraftLayersStackAndTheCanvasWritesBackIntoTheBase()
	{
		UserDraftDict d = Draft("d1");
		// The main layer is transparent except at bottom-right, where it holds 9,9,9.
		d.layerMain.AddRange(new[] { -1, 0, 0, -1, 0, 0, -1, 0, 0, 9, 9, 9 });
		d.makeSprite();
		Texture2D tex = d.sprite.texture;
		// Point filtering and a 2 by 2 texture follow the draft's size.
		Assert.Equal((FilterMode.Point, 2, 2), (tex.filterMode, tex.width, tex.height));
		// Pixel (1,1) is top-right, where the eyes colour 1,2,3 covers the base's 10,20,30.
		Assert.Equal((Color)new Color32(1, 2, 3, 255), tex.GetPixel(1, 1));
		// Pixel (1,0) is bottom-right, where the base is transparent and the main layer's 9,9,9
		// shows.
		Assert.Equal((Color)new Color32(9, 9, 9, 255), tex.GetPixel(1, 0));
		// Pixel (0,0) is bottom-left. The eyes layer has only two pixels and the main layer is
		// transparent here, so the base shows.
		Assert.Equal((Color)new Color32(10, 20, 30, 255), tex.GetPixel(0, 0));

		// After bottom-left is cleared and the canvas is written back, every visible pixel lands
		// in the base layer, eyes included. The cleared pixel becomes -1 in all three channels,
		// not the -1,0,0 used on input.
		tex.SetPixel(0, 0, Color.clear);
		d.updateLayers(tex);
		Assert.Equal("10,20,30,1,2,3,-1,-1,-1,9,9,9", UserDraftDict.IntListToDelimitedString(d.layerBase, ','));
	}
}
