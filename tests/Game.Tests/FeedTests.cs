/*
 * Exercises the post feed, the followed feed, a user's post index, notification upload, comment
 * counting, the trade grid, a separator cell and the sale panel's pricing against HomeTest's home
 * data. The constructor adds post records, a watch list and one stored post image before any test
 * runs. Loaders that answer through a callback go through Fetch, which runs engine frames until
 * the page arrives with every post loaded and checks that the answer came back on the test's own
 * thread. Each sale-panel test builds its panel through SalePanel, so typed prices and toggle
 * clicks reach the panel's handlers as they would in the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.Storage;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The feed, notifications, comments, the trade grid and the sale panel on the home's data, with
/// twelve posts p01..p12 (p12 the newest): p12 is a picture post of pet 1 with its image stored, the
/// others show pet 3 as new.
/// </summary>
public class FeedTests : HomeTest
{
	public FeedTests()
	{
		// Builds the twelve record entries, with doubled braces escaping the JSON braces in the
		// format string. For i = 5 this gives "p05" with type 0, target "3" and time 5000. Only
		// p12 gets type 1 and target 1, which the feed tests later see as a picture post of Mochi.
		string records = string.Join(",", Enumerable.Range(1, 12).Select(i => string.Format("\"p{0:00}\":{{\"key\":\"p{0:00}\",\"type\":{1},\"target\":\"{2}\",\"userId\":\"u1\",\"info\":\"post {0}\",\"time\":{3}}}",
			i, i == 12 ? 1 : 0, i == 12 ? 1 : 3, 1000 * i)));
		Put("post", "{\"records\":{" + records + "},\"user\":{\"u1\":{\"count\":2,\"p11\":11000,\"p12\":12000}}}");
		// u1's watch list names p05 and p12, so the followed feed returns them newest first: p12,
		// then p05.
		Put("user-data/friend/u1/watchList", "{\"p05\":5000,\"p12\":12000}");
		FirebaseStorage.DefaultInstance.PutBytes("gs://pet-app-bucket.example/PetPost/p12.png", new Texture2D(300, 300).EncodeToPNG());
	}

	/// <summary>
	/// Takes a loader that accepts a completion callback. It records the delivered page and the
	/// thread it was delivered on, then returns the page cast to Post.
	/// </summary>
	static List<Post> Fetch(Action<Action<List<IFetchDataKey>>> fetch)
	{
		List<IFetchDataKey> page = null;
		int answeredOn = 0;
		fetch(list => { page = list; answeredOn = Environment.CurrentManagedThreadId; });
		// Waits for more than the page to arrive: every post in it must also report IsLoaded,
		// meaning its pet (and any image) is loaded. If RunUntil gives up, the assert fails the
		// test.
		Assert.True(Engine.RunUntil(() => page != null && page.All(p => ((Post)p).IsLoaded)));
		// The callback must run on the test's thread, not on a database worker thread.
		Assert.Equal(Environment.CurrentManagedThreadId, answeredOn);
		return page.Cast<Post>().ToList();
	}

	[Fact]
	public void TheFeedPagesTheNewestPostsAndLoadsTheirPetsAndImages()
	{
		List<Post> first = Fetch(done => Post.GetPostIndex(done));
		// Range(3, 10) reversed yields 12 down to 3, so the first page holds the ten newest posts,
		// p12 to p03.
		Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => string.Format("p{0:00}", i)), first.Select(p => p.PostKey));
		Assert.Equal(("Mochi", "Other"), (first[0].PetData.Name, first[1].PetData.Name));
		Assert.Equal(300 * 300 * 4, DBPetMgr.Instance.PostImageData["p12"].Length);

		// Passing the last key of the previous page, "p03", returns only the older posts. The key
		// itself is not repeated.
		List<Post> next = Fetch(done => Post.GetPostIndex(done, "p03"));
		Assert.Equal(new[] { "p02", "p01" }, next.Select(p => p.PostKey));
	}

	[Fact]
	public void TheFollowedFeedLoadsTheWatchListsPostsAndAUsersPostsLeaveTheCountOut()
	{
		List<Post> followed = Fetch(done => Post.GetFollowingPostIndex(done));
		// The record's type 1 comes back as ePostType.Post and type 0 as NewPet; "info" becomes
		// the Description.
		Assert.Equal(new[] { ("p12", "post 12", ePostType.Post), ("p05", "post 5", ePostType.NewPet) }, followed.Select(p => (p.PostKey, p.Description, p.PostType)));
		Assert.Equal("Other", followed[1].PetData.Name);

		Dictionary<string, object> mine = null;
		int answeredOn = 0;
		Post.GetUserAllPostIndex("u1", index => { mine = index; answeredOn = Environment.CurrentManagedThreadId; });
		Assert.True(Engine.RunUntil(() => mine != null));
		Assert.Equal(Environment.CurrentManagedThreadId, answeredOn);
		Assert.Equal(new[] { "p11", "p12" }, mine.Keys.OrderBy(k => k));
	}

	[Fact]
	public void ANotificationIsStoredUnderANewKeyWithItsKeyAndTheServerTime()
	{
		new DBNotification(Load(1), (eUserNotificationMessageType)0, "liked").Upload2User("u2");
		Assert.True(Engine.RunUntil(() => Read("user-data/notification/u2").HasValues));
		// Single() requires exactly one notification under u2, and the record's own key must equal
		// the property name it was stored under.
		JProperty stored = ((JObject)Read("user-data/notification/u2")).Properties().Single();
		Assert.Equal((stored.Name, "u1", 1, "liked"), ((string)stored.Value["key"], (string)stored.Value["userId"], (int)stored.Value["target"], (string)stored.Value["content"]));
		// 0.01 days is 864 seconds, so the stored server time must lie within about 14.4 minutes
		// either side of now.
		Assert.InRange((long)stored.Value["recordTime"], DaysAgo(0.01), DaysAgo(-0.01));
	}

	[Fact]
	public void CommentsAreDownloadedAndEachPetsCountIncludesTheReplies()
	{
		// Pet 1 has comments c1 and c2 beside a messageCounter entry; pet 3 has only c3.
		Put("comment/pets", "{\"1\":{\"a\":\"c1\",\"b\":\"c2\",\"messageCounter\":2},\"3\":{\"a\":\"c3\"}}");
		string index = Path.Combine(Application.persistentDataPath, "commentIndex.json");
		CommentHelper.DownloadComment();
		// Waits for the index file to be written and for the database work to stay quiet for 30
		// ms.
		Assert.True(Engine.RunUntil(() => File.Exists(index) && Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(30))));
		Assert.True(JToken.DeepEquals(Read("comment/pets"), JToken.Parse(File.ReadAllText(index))));

		// c1 has two replies beside a counter, c2 has none, and c3 has one.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "commentRecords.json"),
			"{\"c1\":{\"AllReplyComment\":{\"r1\":\"hi\",\"r2\":\"yo\",\"messageCounter\":2}},\"c2\":{},\"c3\":{\"AllReplyComment\":{\"r3\":\"ok\"}}}");
		CommentHelper.LoadFromDisk();
		Assert.True(Engine.RunUntil(() => Read("pet/publishedPet/3/cm").Type == JTokenType.Integer && Read("pet/publishedPet/1/cm").Type == JTokenType.Integer));
		// Each count is comments plus replies: pet 1 gets c1 + c2 + r1 + r2 = 4, and pet 3 gets c3
		// + r3 = 2. The messageCounter entries are not counted.
		Assert.Equal((4, 2), ((int)Read("pet/publishedPet/1/cm"), (int)Read("pet/publishedPet/3/cm")));
	}

	[Fact]
	public void TheTradeGridShowsAtMostSixPetsOfThatOwner()
	{
		TradePetView cell = Engine.Build<TradePetView>();
		cell.gameObject.AddComponent<CollectionViewCell>();
		TradePetCollectionView grid = Engine.Build<TradePetCollectionView>();
		// The grid clones its cells from a prefab made out of the built TradePetView carrying a
		// CollectionViewCell.
		grid.cellViewPrefabs.Add(Engine.MakePrefab(cell.gameObject).GetComponent<CollectionViewCell>());
		PetInfo pet = Load(1);
		// Eight copies are passed, but only six cells are built.
		grid.SetPetList(Enumerable.Repeat(pet, 8).ToList(), "u1", false);
		Assert.Equal(6, grid.view.Cells().Count);
		Assert.All(grid.view.Cells(), c => Assert.Equal("Mochi", c.GetComponent<TradePetView>().PetName.text));
		// A null list clears the grid instead of throwing.
		grid.SetPetList(null, "u1", false);
		Assert.Empty(grid.view.Cells());
	}

	[Fact]
	public void ASeparatorShowsItsCaption()
	{
		SeparatorLineCellView separator = Engine.Build<SeparatorLineCellView>();
		separator.SetSeparatorText("Friends");
		Assert.Equal("Friends", separator.SeparatorText.text);
	}

	/// <summary>The sale panel with its events wired as its scene wires them.</summary>
	static SellPetItemView SalePanel()
	{
		SellPetItemView panel = Engine.Build<SellPetItemView>();
		// Wires the listeners by method name as persistent listeners, so typing and clicking reach
		// the same handlers as in the scene.
		panel.SellPrice.onValueChanged.AddPersistentListener(panel, "UpdateSellPrice");
		panel.SellPrice.onEndEdit.AddPersistentListener(panel, "FinishUpdatePrice");
		panel.IsSelling.onValueChanged.AddPersistentListener(panel, "ForceSellCheck");
		panel.IsGemToggle.onValueChanged.AddPersistentListener(panel, "CheckIsGem");
		return panel;
	}

	[Fact]
	public void TheSalePanelTaxesThePriceAndKeepsItsMinimums()
	{
		SellPetItemView panel = SalePanel();
		// The minus sign is dropped, giving 200. The coin tax is 15%, so 30 tax and 170 profit.
		panel.SellPrice.Type("-200");
		Assert.Equal(("200", "30", "170"), (panel.SellPrice.text, panel.TaxText.text, panel.ProfitText.text));
		// A coin price below 50 is raised to 50. Tax is 15% of 50 = 7.5, shown as 7, leaving 43.
		panel.SellPrice.Type("20");
		Assert.Equal(("50", "7", "43"), (panel.SellPrice.text, panel.TaxText.text, panel.ProfitText.text));

		// With gems the icons switch and the tax drops to 10%: 50 gives 5 tax and 45 profit.
		panel.IsGemToggle.Click();
		Assert.True(panel.TaxGemIco.activeSelf && panel.ProfitGemIco.activeSelf && !panel.TaxCoinIco.activeSelf && !panel.ProfitCoinIco.activeSelf);
		Assert.Equal(("50", "5", "45"), (panel.SellPrice.text, panel.TaxText.text, panel.ProfitText.text));
		// The gem minimum price is 2. Its tax of 0.2 is shown as 1, leaving 1.
		panel.SellPrice.Type("1");
		Assert.Equal(("2", "1", "1"), (panel.SellPrice.text, panel.TaxText.text, panel.ProfitText.text));
		// At 3000 gems the tax is held at 100 rather than 300, giving 2900 profit.
		panel.SellPrice.Type("3000");
		Assert.Equal(("100", "2900"), (panel.TaxText.text, panel.ProfitText.text));
	}

	[Fact]
	public void TurningSellingOnWithNoPriceSetsTheDefaultOfTheCurrency()
	{
		SellPetItemView panel = SalePanel();
		panel.IsSelling.Click();
		// The default coin price is 150. Tax is 15% of 150 = 22.5, shown as 22, leaving 128.
		Assert.Equal(("150", "22", "128"), (panel.SellPrice.text, panel.TaxText.text, panel.ProfitText.text));
		// Emptying the price turns selling back off.
		panel.SellPrice.Type("");
		Assert.False(panel.IsSelling.isOn);
		// Switching to gems first makes the default price 2 when selling is turned on.
		panel.IsGemToggle.Click();
		panel.IsSelling.Click();
		Assert.Equal(("2", true), (panel.SellPrice.text, panel.IsSelling.isOn));
	}
}
