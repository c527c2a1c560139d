/*
 * Tests for the pet contest flow, run against contest data that the constructor writes into the
 * database. Helpers build the screen's views by hand: a swapper, placement slots and an info-view
 * prefab with prize texts. Each test clicks, waits with Engine.RunUntil until view text or
 * database writes settle, and then checks the result with Read. Screen must run before Shown,
 * because Shown waits on the list that Screen's controller fills. Each test gets a fresh instance,
 * so the constructor's data is reset before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Contests on the home's data: c1 is entering (started an hour ago), c2 voting (pets 1 of u1 and 3
/// of u2 entered, 3 and 5 votes), c3 ended (pet 1 with 7 votes, pet 3 with 2); all use the weekly
/// setting (50 coins, 1 star, a day to enter and a day to vote).
/// </summary>
public class ContestTests : HomeTest
{
	/// <summary>
	/// Turns hours into a fraction of a day for DaysAgo, so 30 hours becomes 1.25 days.
	/// </summary>
	static long HoursAgo(double hours) { return DaysAgo(hours / 24); }

	public ContestTests()
	{
		// The "user" branch records that u1 has pet 1 in c2 and c3, which is what lets the voting
		// annotation, the placement and the collect tests find u1's own entries.
		Put("contest", "{\"index\":{\"c1\":1,\"c2\":2,\"c3\":3}," +
			"\"record\":{\"c1\":{\"key\":\"c1\",\"setting\":\"weekly\",\"time\":" + HoursAgo(1) + ",\"stage\":1},\"c2\":{\"key\":\"c2\",\"setting\":\"weekly\",\"time\":" + HoursAgo(30) + ",\"stage\":2},\"c3\":{\"key\":\"c3\",\"setting\":\"weekly\",\"time\":" + HoursAgo(72) + ",\"stage\":3}}," +
			"\"vote\":{\"c2\":{\"pet\":{\"1\":3,\"3\":5},\"user\":{\"1\":\"u1\",\"3\":\"u2\"}},\"c3\":{\"pet\":{\"1\":7,\"3\":2}}}," +
			"\"user\":{\"u1\":{\"c2\":{\"pet\":{\"1\":1}},\"c3\":{\"pet\":{\"1\":1}}}}}");
		// Waits until both contest settings have loaded, so that the weekly setting exists before
		// any test reads its price, stars or rewards.
		Assert.True(Engine.RunUntil(() => SettingMgr.Instance.ContestSettings.Count == 2));
	}

	static Contest Loaded(string key)
	{
		// GetContest answers through a callback, so the contest is only usable after the wait
		// below.
		Contest contest = null;
		Contest.GetContest(key, c => contest = c);
		Assert.True(Engine.RunUntil(() => contest != null));
		// Load may only be called once the contest object exists, and its data is ready only when
		// IsLoaded turns true.
		contest.Load();
		Assert.True(Engine.RunUntil(() => contest.IsLoaded));
		return contest;
	}

	static PetzContestSwapper Swapper()
	{
		// The holder stays inactive while the swapper's children are built, so the swapper does
		// not start until the objects it looks up exist.
		GameObject holder = new GameObject("SwapperHolder");
		holder.SetActive(false);
		PetzContestSwapper swapper = Engine.Build<PetzContestSwapper>(holder.transform);
		TextUnder(swapper.ButtConfirmEnterPet);
		TextUnder(swapper.ButtonCoin);
		TextUnder(swapper.ButtonGem);
		TextUnder(swapper.PriceHolder.transform);
		// The price holder gets Coin and Gem children, which the price display switches between.
		new GameObject("Coin").transform.SetParent(swapper.PriceHolder.transform);
		new GameObject("Gem").transform.SetParent(swapper.PriceHolder.transform);
		swapper.StarView = new GameObject("Stars").AddComponent<RareStarSliderView>();
		PetView cage = Engine.Build<PetView>();
		// Each caged pet gets a Pick button; tests select a pet by clicking the first Button under
		// its view.
		new GameObject("Pick", typeof(Image), typeof(Button)).transform.SetParent(cage.transform);
		swapper.PetInCagePrefab = Engine.MakePrefab(cage.gameObject);
		swapper.BoxButtons = Enumerable.Range(0, 4).Select(i => new GameObject("box" + i).AddComponent<Button>()).ToArray();
		holder.SetActive(true);
		return swapper;
	}

	static ContestPetPlacementSlotView Slot(PetzContestSwapper swapper)
	{
		ContestPetPlacementSlotView slot = Engine.Build<ContestPetPlacementSlotView>();
		slot.PetButton = slot.gameObject.AddComponent<Button>();
		GameObject trophy = new GameObject("trophy");
		// The trophy holds an Image that the results test reads for the ribbon sprite, and it sits
		// next to a check object under the collect button.
		trophy.transform.SetParent(slot.CollectButton.transform);
		new GameObject("icon", typeof(Image)).transform.SetParent(trophy.transform);
		new GameObject("check").transform.SetParent(slot.CollectButton.transform);
		TextUnder(slot.collectTrophySlider);
		slot.petzContestSwapper = swapper;
		// The collect popup starts hidden, so a test can wait for it to appear after a collect.
		slot.collectPopup.SetActive(false);
		return slot;
	}

	static PetContestInfoView InfoPrefab()
	{
		PetContestInfoView view = Engine.Build<PetContestInfoView>();
		PetzContestSwapper swapper = Swapper();
		// All three slots share one swapper.
		ContestPetPlacementSlotView[] slots = Enumerable.Range(0, 3).Select(i => Slot(swapper)).ToArray();
		for (int i = 0; i < 3; i++)
		{
			slots[i].transform.SetParent(view.transform);
			// The slots are chained so that filling one can reveal the next; the last slot has no
			// follower.
			slots[i].NextPetButton = i < 2 ? slots[i + 1] : null;
		}
		view.PetSlotS.AddRange(slots);
		// The three star children are counted by how many are active; the weekly setting shows
		// one.
		for (int i = 0; i < 3; i++) new GameObject("star" + i).transform.SetParent(view.StarView.transform);
		// Each prize column gets six rank texts.
		view.PrizesViewer.PrizeCoins = Prizes(view.PrizesViewer, "coins");
		view.PrizesViewer.PrizeGemz = Prizes(view.PrizesViewer, "gems");
		view.PrizesViewer.PrizeShowpoints = Prizes(view.PrizesViewer, "points");
		GameObject entry = Engine.Build<PetView>().gameObject;
		// A vote entry carries a Vote button, which the arena test clicks for the chosen pet.
		new GameObject("Vote", typeof(Image), typeof(Button)).transform.SetParent(entry.transform);
		view.VoteArenaView.PetEntryPrefab = Engine.MakePrefab(entry);
		return view;
	}

	static Text[] Prizes(ContestPrizesView prizes, string kind)
	{
		return Enumerable.Range(0, 6).Select(i =>
		{
			// Each text sits under its own holder, so a test can check whether a rank is hidden
			// through its parent's activeSelf.
			GameObject holder = new GameObject(kind + i);
			holder.transform.SetParent(prizes.transform);
			Text t = new GameObject("Text", typeof(Text)).GetComponent<Text>();
			t.transform.SetParent(holder.transform);
			return t;
		}).ToArray();
	}

	/// <summary>The contest screen as it opens: it lists the entering contests.</summary>
	static PetContestViewController Screen()
	{
		PetContestInfoView prefab = InfoPrefab();
		GameObject holder = new GameObject("Screen");
		// The prefab is assigned while the holder is inactive, so the controller already has it
		// when it first runs.
		holder.SetActive(false);
		PetContestViewController screen = Engine.Build<PetContestViewController>(holder.transform);
		screen.ListViewController.DefaultItem = prefab;
		holder.SetActive(true);
		Engine.Frames(3);
		Shown(screen);
		return screen;
	}

	/// <summary>The one contest the screen shows for that stage, once it is set up.</summary>
	static PetContestInfoView Shown(PetContestViewController screen, Button stageButton = null)
	{
		if (stageButton != null) stageButton.Click();
		PetContestListViewController list = screen.ListViewController;
		// Also requires a non-empty title and due date, so the item has been filled with data and
		// not merely created.
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextContestTitle.text != string.Empty && list.Components[0].TextDueDate.text != string.Empty));
		return list.Components[0];
	}

	[Fact]
	public void TheContestScreenListsEachStageAndKeepsEachScrollPosition()
	{
		PetContestViewController screen = Screen();
		PetContestListViewController list = screen.ListViewController;
		PetContestInfoView c1 = list.Components[0];
		// c1 is the only entering contest, so the first screen shows it with the enter annotation.
		Assert.Equal(("Contest_Weekly", "Contest_AnnotationEnter"), (c1.TextContestTitle.text, c1.TextContestAnnotationl.text));
		// The Enter tab is the current one, so its button is not clickable.
		Assert.False(screen.ButonEnter.interactable);
		RectTransform container = (RectTransform)list.Container;
		// Each stage keeps its own scroll offset: Enter is left at 100 and Vote at 50, and the
		// later asserts check that switching tabs restores these values.
		container.anchoredPosition = new Vector2(0, 100);

		screen.ButonVote.Click();
		Assert.Equal(Contest.eContestStages.Voting, screen.CurrentStage);
		// u1 has pet 1 in c2, so the voting item reads as "your pets".
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextContestAnnotationl.text == "Contest_AnnotationYourPetz"));
		Assert.Equal(Vector2.zero, container.anchoredPosition);
		container.anchoredPosition = new Vector2(0, 50);

		screen.ButonEnter.Click();
		Assert.Equal(new Vector2(0, 100), container.anchoredPosition);
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextContestAnnotationl.text == "Contest_AnnotationEnter"));
		screen.ButonResults.Click();
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextDueDate.text == "COMPLETE"));
		screen.ButonVote.Click();
		Assert.Equal(new Vector2(0, 50), container.anchoredPosition);
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextContestAnnotationl.text == "Contest_AnnotationYourPetz"));

		ViewController opener = Engine.Build<MyHomeViewController>();
		Engine.Frames(2);
		// Opening the screen from the home with a contest notification that carries a placement
		// makes a new controller start on the End stage.
		opener.LoadPopUpScene(eScene.Shop_Popup, new PetContestScene(new UserNotification.ContestMeta { Placement = 2 }));
		PetContestViewController results = Engine.Build<PetContestViewController>();
		// The new controller shares the first screen's prefab so that it can build items.
		results.ListViewController.DefaultItem = screen.ListViewController.DefaultItem;
		Engine.Frames(3);
		Assert.Equal(Contest.eContestStages.End, results.CurrentStage);
		// Results is already the current stage, so its button is disabled.
		Assert.False(results.ButonResults.interactable);
	}

	[Fact]
	public void AStagesContestListAndAContestAreAnsweredOnTheMainThread()
	{
		int answeredOn = 0, contestOn = 0;
		Contest.GetContest(Contest.eContestStages.Voting, list => answeredOn = Environment.CurrentManagedThreadId);
		Contest.GetContest("c2", c => contestOn = Environment.CurrentManagedThreadId);
		Assert.True(Engine.RunUntil(() => answeredOn != 0 && contestOn != 0));
		// Both callbacks must have run on the test's own thread.
		Assert.Equal((Environment.CurrentManagedThreadId, Environment.CurrentManagedThreadId), (answeredOn, contestOn));
	}

	[Fact]
	public void AnEntryOrVoteThatIsNotWrittenIsNotReportedDone()
	{
		// keys the database refuses
		PetInfo mochi = Load(1);
		bool joined = false;
		bool? voted = null;
		// The "." in each key makes the write fail, so neither the join nor the vote should report
		// success.
		new Contest { Key = "c.1", Stage = Contest.eContestStages.Entering }.PetJoinContest(mochi, () => joined = true);
		new Contest { Key = "c.2", Stage = Contest.eContestStages.Voting }.VotePet(new Dictionary<int, int> { { 1, 1 } }, ok => voted = ok);
		// Waits for the vote callback and for the pending database work to go quiet, so a late
		// join callback would already have fired.
		Assert.True(Engine.RunUntil(() => voted != null && Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(50))));
		Assert.False(voted);
		Assert.False(joined);
		Assert.True(string.IsNullOrEmpty(mochi.JoinedContest));
	}

	[Fact]
	public void AnEnteringContestShowsItsCountdownStarsAndAnEmptySlotWithThePrice()
	{
		PetContestInfoView view = Shown(Screen());
		Assert.Matches("^Contest_LeftToStart", view.TextDueDate.text);
		// Weekly needs one star, so exactly one star is active.
		Assert.Equal(1, view.StarView.transform.Cast<Transform>().Count(s => s.gameObject.activeSelf));
		Assert.True(view.ButtonEnterContest.gameObject.activeSelf && !view.ButtonStartingVoting.gameObject.activeSelf);
		ContestPetPlacementSlotView empty = view.PetSlotS[0];
		Assert.True(empty.gameObject.activeSelf && empty.PlusSign.gameObject.activeSelf);
		// The first empty slot shows a plus sign and the weekly fee of 50 coins; the second slot
		// stays hidden until the first is filled.
		Assert.Equal(("50", true), (empty.PriceTag.PriceText.text, empty.PriceTag.Coin.activeSelf));
		Assert.False(view.PetSlotS[1].gameObject.activeSelf);

		view.ButtonEnterContest.Click();
		// Per the asserted table, rank 1 earns 500 coins and 5 gems, and the sixth showpoints
		// entry reads 5.
		Assert.Equal(("500", "5", "5 Tutorial_ShowpointsTitle"), (view.PrizesViewer.PrizeCoins[0].text, view.PrizesViewer.PrizeGemz[0].text, view.PrizesViewer.PrizeShowpoints[5].text));
		// Coins are hidden from the sixth rank on, and gems from the fourth rank on.
		Assert.False(view.PrizesViewer.PrizeCoins[5].transform.parent.gameObject.activeSelf);
		Assert.False(view.PrizesViewer.PrizeGemz[3].transform.parent.gameObject.activeSelf);
		Assert.True(view.PrizesViewer.PrizeGemz[2].transform.parent.gameObject.activeSelf);

		// a contest whose rewards are not set gives nothing
		SettingMgr.Instance.ContestSettings["weekly"].RewardKey = "unset";
		view.ButtonEnterContest.Click();
		// With an unknown reward key, the showpoints read 0 and the coin rows are hidden.
		Assert.Equal(("0 Tutorial_ShowpointsTitle", false), (view.PrizesViewer.PrizeShowpoints[0].text, view.PrizesViewer.PrizeCoins[0].transform.parent.gameObject.activeSelf));
	}

	[Fact]
	public void AContestWhoseTimeRanOutMovesOnAndReloads()
	{
		// 25 hours is past the one-day entry period, so the item shows "Updating..." until the
		// stage changes.
		Put("contest/record/c1/time", HoursAgo(25).ToString());
		PetContestViewController screen = Screen();
		PetContestListViewController list = screen.ListViewController;
		Assert.True(Engine.RunUntil(() => list.Components.Count == 1 && list.Components[0].TextDueDate.text == "Updating..."));
		PetContestInfoView view = list.Components[0];
		// the server moves the contest on
		Put("contest/record/c1/stage", "2");
		Put("contest/index/c1", "2");
		Assert.True(Engine.RunUntil(() => !view.gameObject.activeSelf, 15));
	}

	[Fact]
	public void EnteringAPetPaysTheFeeAndWritesTheEntry()
	{
		// These star values are set before the screen loads, so the swapper grades the pets in the
		// boxes against them.
		Put("pet/publishedPet/4/star", "0");
		Put("pet/publishedPet/2/star", "1");
		PetContestInfoView view = Screen().ListViewController.Components[0];
		Assert.True(view.PetSlotS[0].PlusSign.gameObject.activeSelf);

		view.PetSlotS[0].PetButton.Click();
		PetzContestSwapper swapper = view.PetSlotS[0].petzContestSwapper;
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Length == 1));
		PetView mochi = swapper.PetPool.GetComponentInChildren<PetView>();
		Assert.Equal(("Mochi", 1f), (mochi.PetName.text, mochi.ImagePet.color.a));
		Assert.Equal("50", swapper.PriceHolder.GetComponentInChildren<Text>().text);

		swapper.BoxButtons[2].onClick.AddListener(() => swapper.SpawnPetBox(2));
		swapper.SpawnPetBox(2);
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Count(v => v.PetName.text == "Pip") == 1));
		PetView pip = swapper.PetPool.GetComponentsInChildren<PetView>().Single(v => v.PetName.text == "Pip");
		// Pip is drawn translucent (alpha about 0.41), and selecting it leaves confirm disabled
		// with the not-enough-star text.
		Assert.Equal(0.4117647f, pip.ImagePet.color.a, 4);
		pip.GetComponentInChildren<Button>().Click();
		Assert.Equal(("Contest_NotEnoughStar", false), (swapper.ButtConfirmEnterPet.GetComponentInChildren<Text>().text, swapper.ButtConfirmEnterPet.interactable));

		swapper.SpawnPetBox(0);
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Count(v => v.PetName.text == "Mochi") == 1));
		swapper.PetPool.GetComponentsInChildren<PetView>().Single(v => v.PetName.text == "Mochi").GetComponentInChildren<Button>().Click();
		Assert.True(swapper.ButtConfirmEnterPet.interactable);
		swapper.ButtConfirmEnterPet.Click();
		// A confirmed entry closes the cage and reveals the next slot's plus sign. The bank drops
		// from 500 to 450, and the entry is written in the pet record, the user record (as a
		// timestamp above 0) and the vote record (0 votes, owned by u1).
		Assert.True(Engine.RunUntil(() => view.PetSlotS[1].PlusSign.gameObject.activeSelf && !swapper.SwapperCageObj.activeSelf));
		Assert.Equal(450, (int)Read("bank/u1/coins"));
		Assert.Equal("c1", (string)Read("pet/publishedPet/1/contest"));
		Assert.True((long)Read("contest/user/u1/c1/pet/1") > 0);
		Assert.Equal((0, "u1"), ((int)Read("contest/vote/c1/pet/1"), (string)Read("contest/vote/c1/user/1")));

		view.PetSlotS[1].PetButton.Click();
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Any(v => v.PetName.text == "Mochi")));
		swapper.PetPool.GetComponentsInChildren<PetView>().First(v => v.PetName.text == "Mochi").GetComponentInChildren<Button>().Click();
		// A pet already in the contest cannot be entered a second time.
		Assert.Equal("Contest_AlreadyEntered", swapper.ButtConfirmEnterPet.GetComponentInChildren<Text>().text);
	}

	[Fact]
	public void AFeeThatCannotBePaidLeavesThePetOut()
	{
		Put("bank/u1/coins", "60");
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 60));
		Contest contest = Loaded("c1");
		PetzContestSwapper swapper = Swapper();
		ContestPetPlacementSlotView slot = Slot(swapper);
		slot.CacheEmpty(contest);
		slot.PetButton.Click();
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Length == 1));
		swapper.PetPool.GetComponentInChildren<Button>().Click();
		// the bank is spent elsewhere, and this device has not heard of it yet
		Put("bank/u1/coins", "10");
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 10));
		// Puts the device's cached count back to 60, so the local check passes while the stored
		// bank holds 10.
		DBUserMgr.Instance.UpdateCoinGem(60, -1);
		swapper.ButtConfirmEnterPet.Click();
		// The cage still closes, but the pet is not entered and the stored bank is not charged.
		Assert.True(Engine.RunUntil(() => !swapper.SwapperCageObj.activeSelf));
		Assert.Null((string)Read("pet/publishedPet/1/contest"));
		Assert.Equal(10, (int)Read("bank/u1/coins"));
	}

	[Fact]
	public void AFreeContestTakesNoFee()
	{
		Put("game-setting/contest/weekly/coins", "0");
		Assert.True(Engine.RunUntil(() => SettingMgr.Instance.ContestSettings["weekly"].RequiredCoins == 0));
		Contest contest = Loaded("c1");
		PetzContestSwapper swapper = Swapper();
		ContestPetPlacementSlotView slot = Slot(swapper);
		// The single slot has no follower slot to reveal.
		slot.NextPetButton = null;
		slot.CacheEmpty(contest);
		slot.PetButton.Click();
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Length == 1));
		Assert.Equal("0", swapper.PriceHolder.GetComponentInChildren<Text>().text);
		swapper.PetPool.GetComponentInChildren<Button>().Click();
		swapper.ButtConfirmEnterPet.Click();
		Assert.True(Engine.RunUntil(() => !swapper.SwapperCageObj.activeSelf));
		// With a fee of 0, the pet is entered and the bank stays at 500.
		Assert.Equal(("c1", 500), ((string)Read("pet/publishedPet/1/contest"), (int)Read("bank/u1/coins")));
	}

	[Fact]
	public void AVoteCountsOncePerDeviceAndIsRecordedForThePlayer()
	{
		Contest contest = Loaded("c2");
		bool? first = null, second = null;
		contest.VotePet(new Dictionary<int, int> { { 1, 1 }, { 3, 2 } }, ok => first = ok);
		// Voting starts from pet 1 at 3 and pet 3 at 5; the ballot adds 1 and 2 to give 4 and 7,
		// and marks the device under the contest's vote node.
		Assert.True(Engine.RunUntil(() => first != null && Read("contest/vote/c2/device").Type != JTokenType.Null && (int)Read("contest/vote/c2/pet/3") == 7));
		Assert.True(first);
		Assert.Equal(4, (int)Read("contest/vote/c2/pet/1"));
		// The player's own ballot and the per-pet, per-voter record are both written.
		Assert.Equal((1, 2), ((int)Read("contest/user/u1/c2/vote/1"), (int)Read("contest/user/u1/c2/vote/3")));
		Assert.Equal(2, (int)Read("contest/voteRecord/c2/3/u1"));

		contest.VotePet(new Dictionary<int, int> { { 1, 1 } }, ok => second = ok);
		Assert.True(Engine.RunUntil(() => second != null));
		// A second ballot from the same device is refused and leaves pet 1 at 4.
		Assert.False(second);
		Assert.Equal(4, (int)Read("contest/vote/c2/pet/1"));
	}

	[Fact]
	public void TheVotingArenaSendsTheVotesAndHidesItsButton()
	{
		PetContestViewController screen = Screen();
		PetContestInfoView view = Shown(screen, screen.ButonVote);
		Assert.True(view.ButtonStartingVoting.gameObject.activeSelf);
		// u1's pet 1 has 3 votes against pet 3's 5, so it stands second.
		Assert.Equal("#2", view.PetSlotS[0].PriceTag.PlacementText.text);

		view.ButtonStartingVoting.Click();
		PetVoteArenaView arena = view.VoteArenaView;
		// The arena names each entry by its pet id.
		Assert.Equal(new[] { "1", "3" }, arena.PetArea.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
		arena.PetArea.Find("3").GetComponentInChildren<Button>().Click();
		arena.ButtonSendVote.Click();
		Assert.True(Engine.RunUntil(() => !view.ButtonStartingVoting.gameObject.activeSelf && !arena.gameObject.activeSelf));
		// One vote for pet 3 raises its count from 5 to 6.
		Assert.Equal(6, (int)Read("contest/vote/c2/pet/3"));
	}

	[Fact]
	public void ResultsRankThePetsAndCollectingPaysTheRanksReward()
	{
		PetContestViewController screen = Screen();
		PetContestInfoView view = Shown(screen, screen.ButonResults);
		// Reads the view's private ContestCache field so that SetData can be called again with the
		// same contest.
		Contest contest = (Contest)typeof(PetContestInfoView).GetField("ContestCache", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
		ContestPetPlacementSlotView slot = view.PetSlotS[0];
		Assert.True(Engine.RunUntil(() => slot.FinalPlacement.gameObject.activeSelf && slot.PetImage.enabled));
		// In c3, pet 1 has 7 votes against pet 3's 2, so it ranks first and gets the first ribbon
		// sprite.
		Assert.Equal("#1", slot.FinalPlacement.text);
		Assert.Equal("ico_contestribbonz_0", slot.CollectButton.transform.Find("trophy").GetComponentInChildren<Image>().sprite.name);

		view.ButtonViewResult.Click();
		Assert.True(Engine.RunUntil(() => view.ResultView.RankText.text == "#1 Mochi - 7\n#2 Other - 2"));

		// the list shows the contest again: the slot's collect button pays once
		Assert.True(Engine.RunUntil(() => slot.CollectButton.onClick.GetListenerCount() > 0));
		view.SetData(contest);
		Assert.True(Engine.RunUntil(() => slot.PetImage.enabled && Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(50))));
		Assert.Equal(1, slot.CollectButton.onClick.GetListenerCount());
		slot.CollectButton.Click();
		// The first-rank reward of 500 coins and 5 gems brings the bank to 1000 coins and 8 gems,
		// and adds one first-place ribbon to the pet.
		Assert.True(Engine.RunUntil(() => (int)Read("bank/u1/coins") == 1000 && Read("pet/publishedPet/1/ribbonz").Type == JTokenType.String));
		Assert.Equal(8, (int)Read("bank/u1/gems"));
		Assert.Equal(("1;0;0;0;0", 170), ((string)Read("pet/publishedPet/1/ribbonz"), (int)Read("pet/publishedPet/1/sp")));
		// Collecting removes u1's entry for c3, both in the database and in the contest's own
		// list.
		Assert.Null((string)Read("contest/user/u1/c3/pet/1"));
		Assert.Empty(contest.SelfJoinedPet);
		Assert.Equal(("You are the CHAMPION!", "500", "5"), (slot.collectPopupTitle.text, slot.collectCoin.text, slot.collectGem.text));
		Assert.True(Engine.RunUntil(() => slot.collectOKButton.gameObject.activeSelf));
	}

	[Fact]
	public void TimeSpansAreWrittenInTheirThreeLargestUnits()
	{
		// Only the three largest units are kept, so 4 seconds are dropped from 1d 2h 3m 4s.
		Assert.Equal("1 day 2 hours 3 minutes", Utility.FormatTimeSpan(new TimeSpan(1, 2, 3, 4), TimeSpanFormat.ThreeLargestUnit));
		// A zero unit is left out, so 0 minutes does not appear.
		Assert.Equal("2 hours 5 seconds", Utility.FormatTimeSpan(new TimeSpan(0, 2, 0, 5), TimeSpanFormat.ThreeLargestUnit));
		// A negative span is shown as zero seconds.
		Assert.Equal("0 seconds", Utility.FormatTimeSpan(TimeSpan.FromMilliseconds(-5), TimeSpanFormat.ThreeLargestUnit));
	}
}
