/*
 * Drives the game's smaller screens and behaviours through clicks, key presses and frames, and
 * checks the scene loads each one requests, the text it shows and the values it writes back.
 * Receiver is built as the screen of an opened popup scene, so the test can capture the arguments
 * the opener passes down. SignIn seeds a bank entry plus any extra root-level JSON, then waits
 * until the user manager shows the balances. Options and Furniture build their popups with the
 * child objects and prefabs the views expect. Scene changes are observed through the request list
 * that SceneManager keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest
{
	/// <summary>A screen of a popup scene that keeps what it was handed.</summary>
	class Receiver : ViewController
	{
		public object[] received;
		/// <summary>
		/// Stores the array exactly as the opener handed it, so tests can cast its elements back to
		/// the callbacks they were given.
		/// </summary>
		public override void PassDownObject(object[] receiveObjects) { received = receiveObjects; }
	}

	static List<string> Requests() { return SceneManager.Requests(); }

	void SignIn(string uid, int coins, int gems, string extra = "")
	{
		// The extra fragment is appended inside the root object, so it must begin with a comma,
		// for example ,"users":{...}.
		Db("{\"bank\":{\"" + uid + "\":{\"coins\":" + coins + ",\"gems\":" + gems + "}}" + extra + "}");
		DBUserMgr.Instance.UserIdSet(uid);
		// Balances arrive asynchronously; both must match before the test goes on.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == coins && DBUserMgr.Instance.Gems == gems));
	}

	[Fact]
	public void TheOfflineScreensOpenTheirScenesAndSwapTheGenderIcons()
	{
		OfflineStartSceneView start = Engine.Build<OfflineStartSceneView>();
		OfflinePublishPetViewController publish = Engine.Build<OfflinePublishPetViewController>();
		// One gender icon is hidden before the first frame so that exactly one of the pair shows.
		publish.icoMale.SetActive(false);
		Engine.Frame();
		start.StartButton.Click();
		Assert.Equal("1CreatePetzScene", Requests().Last());

		bool male = publish.icoMale.activeSelf;
		Assert.NotEqual(male, publish.icoFemale.activeSelf);
		publish.ButtonGenderToggle.Click();
		// The toggle swaps which icon is visible.
		Assert.Equal((!male, male), (publish.icoMale.activeSelf, publish.icoFemale.activeSelf));

		publish.ButtonPublish.Click();
		// Publishing locks both buttons and shows LOADING. The back button is re-enabled by hand
		// to check where it leads.
		Assert.Equal((false, false, "LOADING"), (publish.ButtonPublish.interactable, publish.ButtonNavigateBack.interactable, publish.ButtonText.text));
		publish.ButtonNavigateBack.interactable = true;
		publish.ButtonNavigateBack.Click();
		Assert.Equal("2EditColorScene", Requests().Last());
	}

	[Fact]
	public void WalletScreensShowTheBalancesAndTheAvatarGoesBackToSettings()
	{
		SignIn("u1", 120, 7);
		ChooseEggzViewController eggz = Engine.Build<ChooseEggzViewController>();
		UserAvatarViewController avatar = Engine.Build<UserAvatarViewController>();
		Engine.Frame();
		Assert.Equal(("120", "7"), (eggz.UserCoins.text, eggz.UserGems.text));
		// Both wallet screens show the same balances that SignIn seeded.
		Assert.Equal(("120", "7"), (avatar.UserCoins.text, avatar.UserGems.text));

		avatar.ButtonNavigateBack.Click();
		Assert.Equal("Settings", Requests().Last());
		Assert.Equal("Settings", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheClosetAsksForItsPopupAndDressesTheClothingSpots()
	{
		// Clothing spots are found by the Clothing tag and matched by object name, so two spots
		// named Hat should both be dressed.
		GameObject Spot(string name) { GameObject go = new GameObject(name, typeof(Image)); go.tag = "Clothing"; return go; }
		Image hat1 = Spot("Hat").GetComponent<Image>(), hat2 = Spot("Hat").GetComponent<Image>(), collar = Spot("Collar").GetComponent<Image>();
		hat1.color = Color.red;
		ClothesClosetViewController closet = Engine.Build<ClothesClosetViewController>();
		Engine.Frame();

		closet.openClothesCloset();
		Assert.Equal("PetClothing_Popup (Additive)", Requests().Last());
		Receiver popup = Engine.Build<Receiver>();
		Engine.Frames(2);
		// The closet passes a single callback into its popup, and the test calls it directly as
		// the popup would.
		Action<string, string> dress = (Action<string, string>)popup.received.Single();

		// The nochange slot name leaves every spot untouched.
		dress("nochange", "Hat02");
		Assert.Null(hat1.sprite);
		dress("Hat", "Hat02");
		// Dressing the Hat slot sets the sprite on every Hat spot and resets a tinted spot to
		// white; the Collar spot stays bare.
		Assert.Equal(("Hat02", "Hat02", Color.white), (hat1.sprite.name, hat2.sprite.name, hat1.color));
		Assert.Null(collar.sprite);
	}

	[Fact]
	public void PopupsRunTheirCloseActionAndUnloadTheirScene()
	{
		// Each popup type is opened through a fresh Receiver with a counting close action, and its
		// own close button is clicked.
		foreach (Type type in new[] { typeof(LoadPetViewController), typeof(UserPetzShopPopupViewController) })
		{
			int closed = 0;
			Receiver opener = Engine.Build<Receiver>();
			Engine.Frames(2);
			opener.LoadPopUpScene(eScene.Shop_Popup, (Action)(() => closed++));
			ViewController popup = (ViewController)Engine.Build(type);
			Engine.Frames(2);

			Button close = type == typeof(LoadPetViewController) ? ((LoadPetViewController)popup).ButtonBack : ((UserPetzShopPopupViewController)popup).buttX;
			close.Click();
			Engine.Frame();
			// The close action runs once, the popup is destroyed, and the Shop_Popup scene is
			// unloaded.
			Assert.Equal(1, closed);
			Assert.True(popup == null);
			Assert.False(SceneManager.GetSceneByName("Shop_Popup").IsValid());
		}
	}

	/// <summary>
	/// Builds the furniture popup with three sofa buttons, one carpet and one wall. Each button has
	/// a lock label with Coin and Gem icons, and the wallet buttons and price holder have the Text
	/// children the view writes into.
	/// </summary>
	FurniturePopupViewController Furniture(out Button[] sofas)
	{
		// the first item of each kind is free; the others are locked until bought
		Button Item(string name)
		{
			Button b = new GameObject(name, typeof(Image), typeof(Button)).GetComponent<Button>();
			if (!name.EndsWith("0")) b.tag = "Locked";
			GameObject lockGo = new GameObject("lock", typeof(Text));
			lockGo.transform.SetParent(b.transform);
			new GameObject("Coin").transform.SetParent(lockGo.transform);
			new GameObject("Gem").transform.SetParent(lockGo.transform);
			return b;
		}
		FurniturePopupViewController popup = Engine.Build<FurniturePopupViewController>();
		sofas = new[] { Item("sofa0"), Item("sofa1"), Item("sofa2") };
		popup.SofaButtons = sofas;
		popup.CarpetButtons = new[] { Item("carpet0") };
		popup.WallButtons = new[] { Item("wall0") };
		foreach (Button wallet in new[] { popup.ButtonCoin, popup.ButtonGem }) new GameObject("Text", typeof(Text)).transform.SetParent(wallet.transform);
		new GameObject("Text", typeof(Text)).transform.SetParent(popup.PriceHolder.transform);
		new GameObject("Coin").transform.SetParent(popup.PriceHolder.transform);
		new GameObject("Gem").transform.SetParent(popup.PriceHolder.transform);
		Engine.Frame();
		return popup;
	}

	/// <summary>
	/// Returns a furniture button's lock label text.
	/// </summary>
	static string Label(Button b) { return b.transform.Find("lock").GetComponent<Text>().text; }

	[Fact]
	public void FurnitureIsPricedPreviewedBoughtAndApplied()
	{
		// Comfy costs 100; Plain is already owned. The user has 150 coins and 1 gem.
		SignIn("u1", 150, 1, ",\"game-setting\":{\"furniture\":{\"01;01;01;Comfy\":100,\"01;01;02;Royal\":1000005},\"serverStatus\":0},\"user-data\":{\"furniture\":{\"u1\":{\"01;01;00;Plain\":1}}}");
		Assert.True(Engine.RunUntil(() => SettingMgr.Instance.FurniturePrices.Count == 2 && DBUserMgr.Instance.UserOwnedFurniture.Count == 1));
		FurniturePopupViewController popup = Furniture(out Button[] sofas);

		// An owned item shows its name. A priced item shows its price, and Royal's stored price is
		// shown as 5.
		Assert.Equal(("Plain", "100", "5"), (Label(sofas[0]), Label(sofas[1]), Label(sofas[2])));
		// Royal is priced in gems, so its gem icon shows and its coin icon is hidden.
		Assert.True(sofas[2].transform.Find("lock/Gem").gameObject.activeSelf && !sofas[2].transform.Find("lock/Coin").gameObject.activeSelf);
		Assert.Equal(("150", "1"), (popup.ButtonCoin.GetComponentInChildren<Text>().text, popup.ButtonGem.GetComponentInChildren<Text>().text));

		sofas[0].Click();
		// Choosing an owned sofa saves its index in PlayerPrefs and shows its sprite straight
		// away, without preview.
		Assert.Equal(0, PlayerPrefs.GetInt("sofa", -1));
		Assert.Equal("prop_sofa0", popup.SofaImg.sprite.name);
		Assert.False(popup.PreviewMode.activeSelf);

		sofas[2].Click();
		Assert.True(popup.PreviewMode.activeSelf);
		// Royal's 5 gems exceed the single gem held, so buy is disabled.
		Assert.Equal(("5", false), (popup.PriceHolder.GetComponentInChildren<Text>().text, popup.BuyButton.interactable));
		popup.BuyButton.interactable = true;
		popup.BuyButton.Click();
		Engine.Frames(3);
		// Even when buy is forced, the sofa stays locked and the gem balance is unchanged.
		Assert.Equal("Locked", sofas[2].tag);
		Assert.Equal(1, (int)Read("bank/u1/gems"));

		sofas[1].Click();
		Assert.Equal(("100", true), (popup.PriceHolder.GetComponentInChildren<Text>().text, popup.BuyButton.interactable));
		popup.BuyButton.Click();
		Assert.True(Engine.RunUntil(() => sofas[1].tag == "Untagged"));
		// Buying Comfy for 100 of 150 coins leaves 50, unlocks the button, shows the item's name
		// and applies it as sofa index 1.
		Assert.Equal(("Comfy", 1, 50), (Label(sofas[1]), PlayerPrefs.GetInt("sofa"), (int)Read("bank/u1/coins")));
		Assert.Equal("50", popup.ButtonCoin.GetComponentInChildren<Text>().text);
		// Ownership is written as 1 under the item's full key.
		Assert.True(Engine.RunUntil(() => Read("user-data/furniture/u1/01;01;01;Comfy").Type == JTokenType.Integer));
		Assert.Equal(1, (int)Read("user-data/furniture/u1/01;01;01;Comfy"));
		Assert.False(popup.PreviewMode.activeSelf);

		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		Input.SetKey(KeyCode.Escape, false);
		// Escape disables the close button, and clicking it then still leaves the user manager in
		// the DontDestroyOnLoad scene.
		Assert.False(popup.buttonX.interactable);
		popup.buttonX.Click();
		Assert.Equal(new[] { "DontDestroyOnLoad" }, new[] { DBUserMgr.Instance.gameObject.scene.name });
	}

	/// <summary>
	/// Opens the option popup with the given scene through a Receiver. Its cell prefab is an
	/// inactive button view with an 80-high collection cell, which the popup uses to build one cell
	/// per button.
	/// </summary>
	OptionPopViewController Options(OptionScene scene, out Receiver opener)
	{
		OptionButtonView cellPrefab = Engine.Build<OptionButtonView>();
		cellPrefab.gameObject.AddComponent<CollectionViewCell>().height = 80;
		cellPrefab.gameObject.SetActive(false);
		opener = Engine.Build<Receiver>();
		Engine.Frames(2);
		opener.LoadPopUpScene(eScene.Shop_Popup, scene);
		OptionPopViewController popup = Engine.Build<OptionPopViewController>();
		popup.cellViewPrefabs.Add(cellPrefab.GetComponent<CollectionViewCell>());
		Engine.Frames(3);
		return popup;
	}

	[Fact]
	public void OptionButtonsFollowTheSceneAndDeleteAsksOnce()
	{
		int deleted = 0, edited = 0;
		OptionScene scene = new OptionScene { SceneType = OptionSceneType.PetOption, PetInfo = new PetInfo { Name = "Mochi" } };
		scene.KeyOrder.AddRange(new[] { eOptionButton.EditPet, eOptionButton.Delete });
		scene.ButtonPair[eOptionButton.EditPet] = o => edited++;
		scene.ButtonPair[eOptionButton.Delete] = o => deleted++;
		OptionPopViewController popup = Options(scene, out Receiver opener);
		// The pet option view shows the pet name as its title and asks about it by name.
		Assert.Equal(("Mochi", "What would you like to do with Mochi?"), (popup.PetView.Title.text, popup.PetView.Description.text));

		OptionButtonView[] buttons = popup.view.Cells().Select(c => c.GetComponent<OptionButtonView>()).ToArray();
		Assert.Equal(new[] { "EDIT INFO", "DELETE" }, buttons.Select(b => b.PrefixText.text));
		buttons[1].OptionButton.Click();
		// The first Delete click only arms it: the label changes, the button turns red and the
		// callback is not called.
		Assert.Equal(("REALLY DELETE", 0), (buttons[1].PrefixText.text, deleted));
		Assert.Equal(Color.red, buttons[1].OptionButton.colors.normalColor);
		buttons[1].OptionButton.Click();
		// The second click runs only the Delete callback, then fades the background out and
		// destroys the popup.
		Assert.Equal((1, 0), (deleted, edited));
		Assert.Contains("FadeOut", popup.BackGroundAnimation.Played());
		Engine.Frame();
		Assert.True(popup == null);

		scene.PetInfo.Name = string.Empty;
		// With an empty pet name the question uses the phrase no name instead.
		Assert.Equal("What would you like to do with no name?", Options(scene, out opener).PetView.Description.text);
	}

	[Fact]
	public void ATradeButtonHandsOnTheTypedMessageAndCancelCloses()
	{
		object sent = null;
		OptionScene scene = new OptionScene { SceneType = OptionSceneType.TradeConfirm, ResponseTradeType = eOptionButton.TradeSend };
		scene.KeyOrder.Add(eOptionButton.TradeSend);
		scene.ButtonPair[eOptionButton.TradeSend] = o => sent = o;
		OptionPopViewController popup = Options(scene, out Receiver opener);
		Assert.Equal("Send Trade", popup.TradeView.Title.text);
		// The trade panel is moved to the show position when it opens.
		Assert.Equal(popup.ShowPosition.position, popup.PopUpPanel.transform.position);

		popup.TradeView.TradeMessage.Type("Deal?");
		popup.view.Cells().Single().GetComponent<OptionButtonView>().OptionButton.Click();
		// The message typed into the trade field is the object passed to the button's callback.
		Assert.Equal("Deal?", sent);

		OptionPopViewController again = Options(scene, out opener);
		again.ButtonCancel.Click();
		Engine.Frame();
		Assert.True(again == null);
	}

	[Fact]
	public void MaintenanceSendsThePlayerToTheSplashScene()
	{
		Db("{\"game-setting\":{\"serverStatus\":0}}");
		SpecialTaskViewController task = Engine.Build<SpecialTaskViewController>();
		task.Set();
		Engine.Frames(3);
		// While serverStatus is 0, no splash scene is requested.
		Assert.DoesNotContain(Requests(), r => r.Contains("Splash"));

		Firebase.Database.FirebaseDatabase.DefaultInstance.GetReference("game-setting/serverStatus").SetValueAsync(1).Wait();
		// Once serverStatus is set to 1, the task sends the player to the splash scene.
		Assert.True(Engine.RunUntil(() => Requests().Contains("Assets/Resources/Scenes/0SplashScene.unity")));
	}

	[Fact]
	public void SmallScreensAndBehavioursDoTheirOneThing()
	{
		PurchasePetzViewController purchase = Engine.Build<PurchasePetzViewController>();
		HomePageViewController home = Engine.Build<HomePageViewController>();
		BottomPageBarView bar = home.gameObject.AddComponent<BottomPageBarView>();
		HomePageNewFeedTableViewController table = home.gameObject.AddComponent<HomePageNewFeedTableViewController>();
		Engine.Frame();
		Assert.Equal("Next present in: 3:23:12", purchase.TimerText.text);
		purchase.ButtonPurchase.Click();
		purchase.ButtonHome.Click();
		// The purchase button and the home button each request one scene, in that order.
		Assert.Equal(new[] { "1CreatePetzScene", "1MyHomeScene3D" }, Requests());
		Assert.Same(bar, home.BottomPageBar);
		Assert.Same(table, home.TableView);

		SelfDestroy gone = new GameObject("Gone").AddComponent<SelfDestroy>();
		gone.timeToDestroy = 0.5f;
		// Ten frames of 0.1 seconds pass the 0.5-second timer, so the object has destroyed itself.
		Engine.Frames(10, 0.1f);
		Assert.True(gone == null);

		AudioManager audio = new GameObject("Audio").AddComponent<AudioManager>();
		PlaySoundInstance sound = new GameObject("Sound").AddComponent<PlaySoundInstance>();
		sound.clip = AudioClip.Create("pop", 100, 1, 1000, false);
		sound.Play();
		// The sound instance plays its clip through the audio manager's first source.
		Assert.Equal(new[] { "pop" }, audio.AudioSource1.Played());

		SofaCusionAI cushion = new GameObject("Cushion", typeof(Animator)).AddComponent<SofaCusionAI>();
		cushion.SendMessage("OnCollisionEnter", new Collision(new GameObject("Ball")));
		// Any collision plays the cushion's sofacushion animation.
		Assert.Equal(new[] { "sofacushion" }, cushion.GetComponent<Animator>().Played());

		RectTransform source = new GameObject("A").GetComponent<RectTransform>(), target = new GameObject("B").GetComponent<RectTransform>();
		(source.sizeDelta, source.anchoredPosition, source.localScale) = (new Vector2(40, 20), new Vector2(5, 6), new Vector3(2, 2, 1));
		RectTransformSerializable saved = new RectTransformSerializable(source);
		target.SetBabyRectTransform(saved, "TailHolder");
		// For the TailHolder name, size and scale are copied unchanged, but the anchored position
		// becomes (4, 4.5) instead of (5, 6).
		Assert.Equal((new Vector2(40, 20), new Vector2(4, 4.5f), new Vector3(2, 2, 1)), (target.sizeDelta, target.anchoredPosition, target.localScale));
		target.SetRectTransform(source);
		// SetRectTransform copies the anchored position from the source as it is.
		Assert.Equal(new Vector2(5, 6), target.anchoredPosition);
	}

	[Fact]
	public void TheMailHoldsTheSignedInPlayersName()
	{
		SendMail mail = new GameObject("Mail").AddComponent<SendMail>();
		// Mailing before sign-in produces the earlier URL, which reports no player logged in.
		mail.EmailUs();
		SignIn("u1", 0, 0, ",\"users\":{\"u1\":{\"username\":\"Ann\"}}");
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.SelfUserProfile.Username == "Ann"));
		mail.EmailUs();
		List<string> urls = Application.OpenedUrls();
		// The mail link carries a URL-encoded subject and body. The body names the signed-in
		// player once the profile is loaded.
		Assert.StartsWith("mailto:beta@petgame.example?subject=TalroTix%3A%20Feedback%2C%20Suggestions%20%26%20Bugs&body=", urls[urls.Count - 1]);
		Assert.Contains("Pixer%3A%20Ann", urls[urls.Count - 1]);
		Assert.Contains("Pixer%3A%20Not%20logged%20in", urls[urls.Count - 2]);
	}

	[Fact]
	public void TheWelcomePackCyclesItsIconsThenShowsTheGift()
	{
		AudioManager audio = new GameObject("Audio").AddComponent<AudioManager>();
		WelcomePackPrefabController pack = Engine.Build<WelcomePackPrefabController>();
		pack.ico2.SetActive(false);
		pack.ico3.SetActive(false);
		pack.ButtonOK.gameObject.SetActive(false);
		Engine.Frame();

		pack.openGetGift(2);
		// After 25 frames of 0.05 seconds the icons are still cycling: the first icon is off and
		// OK has not appeared yet.
		Engine.Frames(25, 0.05f);
		Assert.False(pack.ico1.activeSelf);
		Assert.False(pack.ButtonOK.gameObject.activeSelf);
		Assert.True(Engine.RunUntil(() => pack.ButtonOK.gameObject.activeSelf));
		// The cycle stops on the second icon, matching the gift index passed in, and then shows OK
		// with the gift's name.
		Assert.Equal((false, true, false), (pack.ico1.activeSelf, pack.ico2.activeSelf, pack.ico3.activeSelf));
		Assert.Equal("You received x1 Winged Body!", pack.TextReceived.text);
		Assert.Equal(new[] { "sfxpetpublish", "sfxpopin" }, audio.GetComponent<AudioSource>().Played().Distinct().OrderBy(n => n));

		pack.ButtonOK.Click();
		// OK hides the pack.
		Assert.False(pack.gameObject.activeSelf);
	}

	[Fact]
	public void TutorialKeysShowOverlaysAndEscapeHidesThem()
	{
		TutorialScript tutorial = Engine.Build<TutorialScript>();
		// All overlays start hidden so that each key's effect can be seen on its own.
		foreach (Transform overlay in tutorial.transform) overlay.gameObject.SetActive(false);
		Engine.Frame();
		foreach (KeyCode key in new[] { KeyCode.Alpha1, KeyCode.Q, KeyCode.F })
		{
			Input.SetKey(key, true);
			Engine.Frame();
			Input.SetKey(key, false);
		}
		// Alpha1, Q and F each show their own overlay and leave the others, such as Tutorial1,
		// hidden.
		Assert.True(tutorial.Tutorial0.activeSelf && tutorial.Tutorial10.activeSelf && tutorial.Tutorial23.activeSelf);
		Assert.False(tutorial.Tutorial1.activeSelf);

		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		// Escape hides every overlay that is showing.
		Assert.False(tutorial.Tutorial0.activeSelf || tutorial.Tutorial10.activeSelf || tutorial.Tutorial23.activeSelf);
	}
}
