/*
 * Exercises the home's job, stats, pet-choosing, pet-box, tutorial, pet-handling and treat-box
 * screens against the seeded database that the HomeTest base provides. Jobs builds the job
 * controller the way the scene lays it out: inactive row templates with their child parts in
 * place. Rows and Progress then read back the copies the controller spawns from those templates.
 * Running writes a job started a given number of minutes ago, waits for the user manager to see
 * it, and binds a fresh progress row to it. Each test then drives the UI with clicks, frames or
 * sent messages and checks both the on-screen text and the values written back to the database
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Firebase.Storage;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PetTests : HomeTest
{
	/// <summary>The home's job screen as the scene has it: the row templates inactive, their parts filled.</summary>
	protected JobMainController Jobs()
	{
		// The template row is given its controller and the child objects it writes into. It is
		// then switched off, so only the copies the controller spawns from it count as job rows.
		JobMainController jc = Engine.Build<JobMainController>();
		JobItemView row = jc.jobItemView;
		row.vc = jc;
		With<Outline>(row.LvReq); With<Outline>(row.JobTitle);
		Under(row.ExpRwd);
		With<Image>(row.StarArea);
		// Five star children are added because a job's star rating is shown by switching some of
		// them on; the tests count the active ones.
		for (int i = 0; i < 5; i++) new GameObject("star" + i).transform.SetParent(row.StarArea);
		// Rows relies on this: GetComponentsInChildren skips inactive objects by default, so the
		// inactive template never appears among the spawned rows.
		row.gameObject.SetActive(false);

		// The progress template stays active, so Progress has to filter it out by reference
		// instead.
		Fix(jc.jobProgressView, jc);

		// The 3D pet prefab gets a PetAI and a collider because spawned home pets are picked and
		// pushed through those components. It is deactivated like the other templates.
		jc.mc.Pet3DPrefab.AddComponent<PetAI>();
		jc.mc.Pet3DPrefab.AddComponent<BoxCollider>();
		jc.mc.Pet3DPrefab.SetActive(false);
		// The too-many popup, stats holder and options menu start hidden so that tests can assert
		// on the moment one of them opens.
		foreach (GameObject popup in new[] { jc.TooManyPopup, jc.StatzHolder, jc.PetzOptionsMenu.gameObject }) popup.SetActive(false);
		Engine.Frame();
		return jc;
	}

	/// <summary>
	/// Prepares a progress row, template or copy, the way the scene has it. The collect, success,
	/// cancel and hurry parts start hidden, so each test can watch them appear. The coin and gem
	/// labels are seeded from the user manager's current balances.
	/// </summary>
	protected static void Fix(JobProgressItemView row, JobMainController jc)
	{
		row.vc = jc;
		TextUnder(row.TimeSlider);
		Under(row.ExpRwd);
		// The level slider needs a target graphic to exist before the row recolours it, so a child
		// Image named Fill is created and parented under the slider.
		row.CollectLevelSlider.targetGraphic = new GameObject("Fill", typeof(Image)).GetComponent<Image>();
		row.CollectLevelSlider.targetGraphic.transform.SetParent(row.CollectLevelSlider.transform);
		With<Outline>(TextUnder(row.CollectLevelSlider));
		foreach (GameObject hidden in new[] { row.ButtonCollect.gameObject, row.CollectSuccessPopup, row.CancelPopup, row.HurryPopup }) hidden.SetActive(false);
		row.CoinText.text = DBUserMgr.Instance.Coins.ToString();
		row.GemText.text = DBUserMgr.Instance.Gems.ToString();
	}

	/// <summary>
	/// Walks the template's parent, so every row spawned beside the template is found; the inactive
	/// template itself is skipped by the default search.
	/// </summary>
	static List<JobItemView> Rows(JobMainController jc) { return jc.jobItemView.transform.parent.GetComponentsInChildren<JobItemView>().ToList(); }

	/// <summary>
	/// Unlike the job template, the progress template is active, so it is removed by reference to
	/// leave only rows for real jobs.
	/// </summary>
	static List<JobProgressItemView> Progress(JobMainController jc) { return jc.jobProgressView.transform.parent.GetComponentsInChildren<JobProgressItemView>().Where(r => r != jc.jobProgressView).ToList(); }

	[Fact]
	public void APetSeesTheJobsItsLevelAllowsAndCanBeAssignedOne()
	{
		JobMainController jc = Jobs();
		PetInfo mochi = Load(1);
		// Spawns one row per job this pet may see, reading job definitions from the settings
		// manager.
		jc.SpawnAvailableJobzForPet(mochi);

		List<JobItemView> rows = Rows(jc);
		// Four jobs are listed for this pet, in the order the controller spawns them.
		Assert.Equal(new[] { "Delivery", "Walkies", "Bakery", "Florist" }, rows.Select(r => r.JobTitle.text));
		JobItemView florist = rows[3];
		// The Florist row shows its level, duration, coin and exp rewards formatted from its job
		// definition: level 2, two hours, 60 coins, 25 exp.
		Assert.Equal(("Lv.2", "2h", "60", "25"), (florist.LvReq.text, florist.TimeReq.text, florist.CoinRwd.text, florist.ExpRwd.text));
		Assert.Equal(1, florist.StarArea.Cast<Transform>().Count(s => s.gameObject.activeSelf));
		Assert.Equal("florist", florist.JobImage.sprite.name);
		// Every listed job is assignable here because the pet meets each level requirement and is
		// not working.
		Assert.True(rows.All(r => r.ButtonAssign.interactable));

		rows[1].ButtonAssign.Click();
		// Assigning is asynchronous. The job counts as started once the user manager's map of
		// current jobs has an entry keyed by pet id 1.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.UserCurrentJobz.ContainsKey(1)));
		JToken job = Read("user-data/jobz/u1/1");
		// The stored value is the job's definition string as-is. The Bakery and Delivery tests
		// below bear out its fields as level; minutes; unused; coins; exp, so Walkies is level 1,
		// 30 minutes, 20 coins, 10 exp.
		Assert.Equal(("Walkies", "1;30;0;20;10"), ((string)job["job"], (string)job["value"]));
		// The start time is milliseconds, and must fall within one minute of now.
		Assert.True(Math.Abs((long)job["time"] - DaysAgo(0)) < 60000);
		Assert.True((bool)Read("pet/publishedPet/1/working"));
		// The new progress row is named after the pet id and shows the job title and pet name.
		JobProgressItemView started = Progress(jc).Single();
		Assert.Equal(("1", "Walkies", "Mochi"), (started.name, started.JobTitle.text, started.PetName.text));
		// The in-progress counter reads against a limit of five running jobs; the sixth-job test
		// checks that limit.
		Assert.True(Engine.RunUntil(() => jc.InProgressText.text == "IN PROGRESS 1/5"));
		// Assigning a job marks the pet working, so the Walkies row's assign button is disabled
		// afterwards.
		Assert.False(rows[1].ButtonAssign.interactable);
	}

	[Fact]
	public void JobsThatScoreTheSameAreBothListed()
	{
		// Delivery now scores as Walkies does
		Put("game-setting/jobz/Delivery", "\"1;29;0;15;10\"");
		// Setting changes reach the settings manager asynchronously, so the test waits for the new
		// Delivery value before building the screen.
		Assert.True(Engine.RunUntil(() => SettingMgr.Instance.JobList["Delivery"] == "1;29;0;15;10"));
		JobMainController jc = Jobs();
		jc.SpawnAvailableJobzForPet(Load(1));
		// Names are sorted before comparing because jobs with equal scores have no guaranteed
		// order; the check is only that neither is lost.
		Assert.Equal(new[] { "Bakery", "Delivery", "Florist", "Walkies" }, Rows(jc).Select(r => r.JobTitle.text).OrderBy(n => n));
	}

	[Fact]
	public void AnOldOrUnqualifiedPetGetsNoExpOrNoAssignButton()
	{
		JobMainController jc = Jobs();
		PetInfo bean = Load(2);
		// Raising the pet's level to 3 makes it too old for exp rewards, while the Lifeguard job
		// still requires more than it has.
		bean.Level = 3;
		jc.SpawnAvailableJobzForPet(bean);
		List<JobItemView> rows = Rows(jc);
		// All five jobs are still listed. Being too old or under-qualified changes how a row
		// looks, not whether it is shown.
		Assert.Equal(5, rows.Count);
		// The exp reward is hidden by switching off the parent of the exp label, on every row.
		Assert.All(rows, r => Assert.False(r.ExpRwd.transform.parent.gameObject.activeSelf));
		JobItemView lifeguard = rows.Single(r => r.JobTitle.text == "Lifeguard");
		Assert.False(lifeguard.ButtonAssign.interactable);
		// A job the pet does not qualify for gets this tinted star area in addition to a disabled
		// assign button.
		Assert.Equal(new Color(0.5803922f, 0f, 0f, 0.5019608f), lifeguard.StarArea.GetComponent<Image>().color);

		bean.IsWorking = true;
		// For a pet that is already working, respawning clears the list and only retitles the
		// screen. The frame lets destroyed rows disappear before Rows counts them.
		jc.SpawnAvailableJobzForPet(bean);
		Engine.Frame();
		Assert.Empty(Rows(jc));
		Assert.Equal("Assign Jobz for Bean", jc.AssignTitleText.text);
	}

	[Fact]
	public void ASixthJobIsRefusedWithThePopup()
	{
		// Writes five running Walkies jobs under pet ids 10 to 14, all started now, so the
		// five-job limit is already reached.
		Put("user-data/jobz/u1", "{" + string.Join(",", Enumerable.Range(10, 5).Select(i => "\"" + i + "\":{\"job\":\"Walkies\",\"value\":\"1;30;0;20;10\",\"time\":" + DaysAgo(0) + "}")) + "}");
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.UserCurrentJobz.Count == 5));
		JobMainController jc = Jobs();
		// The counter is refreshed by hand so the controller sees the five jobs before GenerateJob
		// checks the limit.
		jc.updateInProgressText();
		jc.GenerateJob(Load(1), new KeyValuePair<string, string>("Walkies", SettingMgr.Instance.JobList["Walkies"]));
		Assert.True(jc.TooManyPopup.activeSelf);
		// A refused job creates no progress row. The pet's 3D model is still spawned, though, as
		// the cache check shows.
		Assert.Empty(Progress(jc));
		Assert.Equal("1", jc.mc.CachePet3D.Single().name);
		// The ternary turns the read into null only when nothing was stored at the job path, so
		// the assertion proves no job was written for pet 1.
		Assert.Null(Read("user-data/jobz/u1/1").Type == JTokenType.Null ? null : "written");
	}

	[Fact]
	public void RunningJobsComeBackAndAnotherOwnersJobIsDropped()
	{
		// Pet 1's Bakery job started 0.01 days (14.4 minutes) ago. The second job belongs to pet
		// 3, which the test name says is another owner's pet, and it should be discarded on load.
		Put("user-data/jobz/u1", "{\"1\":{\"job\":\"Bakery\",\"value\":\"1;60;0;35;15\",\"time\":" + DaysAgo(0.01) + "},\"3\":{\"job\":\"Walkies\",\"value\":\"1;30;0;20;10\",\"time\":" + DaysAgo(0) + "}}");
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.UserCurrentJobz.Count == 2));
		JobMainController jc = Jobs();
		// The wait ends only when a single row is shown and the user manager has dropped the
		// foreign job too.
		Assert.True(Engine.RunUntil(() => Progress(jc).Count == 1 && DBUserMgr.Instance.UserCurrentJobz.Count == 1));
		// Extra frames make sure the dropped job does not come back as a second row later.
		Engine.Frames(150);
		Assert.Single(Progress(jc));
		JobProgressItemView row = Progress(jc).Single();
		Assert.Equal(("1", "Bakery"), (row.name, row.JobTitle.text));
		// 60 minutes minus 14.4 elapsed leaves about 45.6 minutes. The pattern accepts 45 or 46 so
		// that rounding and test timing both pass.
		Assert.Matches("^00:4[56]:", row.TimeSlider.GetComponentInChildren<Text>().text);
		// Dropping the foreign job also deletes it from the database.
		Assert.Null((string)Read("user-data/jobz/u1/3/job"));
	}

	/// <summary>
	/// Starts pet 1 on the named job minutesAgo minutes in the past, using the job's current
	/// definition from settings. It returns a progress row bound to that job, the way the
	/// controller would build one.
	/// </summary>
	JobProgressItemView Running(JobMainController jc, string job, double minutesAgo, out PetInfo pet)
	{
		pet = Load(1);
		// The start time is milliseconds since Utility.EpochStart, the same unit the job records
		// use.
		long start = (long)DateTime.UtcNow.AddMinutes(-minutesAgo).Subtract(Utility.EpochStart).TotalMilliseconds;
		Put("user-data/jobz/u1/1", "{\"job\":\"" + job + "\",\"value\":\"" + SettingMgr.Instance.JobList[job] + "\",\"time\":" + start + "}");
		// The user manager stores the start time at the end of the job's value string. Waiting for
		// that suffix proves this particular write has arrived, not an earlier job for the same
		// pet.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.UserCurrentJobz.TryGetValue(1, out KeyValuePair<string, string> j) && j.Value.EndsWith(";" + start)));
		// The copy is placed beside the template, so Progress finds it.
		JobProgressItemView row = UnityEngine.Object.Instantiate(jc.jobProgressView, jc.jobProgressView.transform.parent);
		row.SetUI(pet, DBUserMgr.Instance.UserCurrentJobz[1]);
		row.gameObject.SetActive(true);
		Engine.Frame();
		return row;
	}

	[Fact]
	public void TheCountdownTicksAndCompletes()
	{
		JobMainController jc = Jobs();
		// Delivery lasts 15 minutes, so a start 14 minutes 57 seconds ago leaves about three
		// seconds on the clock.
		JobProgressItemView row = Running(jc, "Delivery", 15 - 3.0 / 60, out PetInfo pet);
		Text clock = row.TimeSlider.GetComponentInChildren<Text>();
		Assert.Matches("^00:00:0[23]$", clock.text);
		// The seconds are read back because the clock may show 2 or 3 depending on timing; the
		// later checks count down from whichever was shown.
		int left = int.Parse(clock.text.Substring(6));
		// 70 frames of 1/60 second each is about 1.17 seconds, enough to pass one whole second but
		// not two.
		Engine.Frames(70, 1f / 60);
		Assert.Equal("00:00:0" + (left - 1), clock.text);
		// Running 70 frames per remaining second is enough to pass zero. On completion the clock
		// reads COMPLETE, collect appears and the slider is full.
		Engine.Frames(70 * left, 1f / 60);
		Assert.Equal("COMPLETE", clock.text);
		Assert.True(row.ButtonCollect.gameObject.activeSelf);
		Assert.Equal(1f, row.TimeSlider.value);
	}

	[Fact]
	public void HurryingCostsAGemAnHourRoundedUpAndCompletesAtOnce()
	{
		JobMainController jc = Jobs();
		JobProgressItemView row = Running(jc, "Florist", 1, out PetInfo pet);
		row.ButtonHurry.Click();
		// Florist runs two hours and was started one minute ago. The remaining 119 minutes cost 2
		// gems, because part of an hour rounds up to a whole gem.
		Assert.Equal("2", row.HurryCost.text);
		Assert.True(row.HurryPopup.activeSelf && row.ButtConfirmHurry.interactable);

		row.ButtConfirmHurry.Click();
		Assert.True(Engine.RunUntil(() => row.ButtonCollect.gameObject.activeSelf));
		Assert.Equal(("COMPLETE", false), (row.TimeSlider.GetComponentInChildren<Text>().text, row.HurryPopup.activeSelf));
		// Two gems are taken from the bank, leaving 1.
		Assert.Equal(1, (int)Read("bank/u1/gems"));
		// Hurrying moves the stored start time back by at least the job's full two hours, so the
		// job reads as finished everywhere.
		Assert.True(Engine.RunUntil(() => (long)Read("user-data/jobz/u1/1/time") < DaysAgo(120.0 / 60 / 24)));

		JobProgressItemView costly = Running(jc, "Astronaut", 1, out pet);
		// The Astronaut job's hurry button is disabled, and clicking it does not open the confirm
		// popup.
		Assert.False(costly.ButtonHurry.interactable);
		costly.ButtonHurry.Click();
		Assert.False(costly.HurryPopup.activeSelf);

		// the bank refuses what this device thought it held: the popup can still be closed
		DBUserMgr.Instance.UpdateCoinGem(-1, 5);
		JobProgressItemView refused = Running(jc, "Florist", 1, out pet);
		refused.ButtonHurry.Click();
		refused.ButtConfirmHurry.Click();
		Assert.True(Engine.RunUntil(() => !refused.ButtonHurry.interactable));
		// After the refusal the hurry button is disabled, but the popup's close button still works
		// so the player is not stuck.
		Assert.True(refused.HurryPopup.activeSelf && refused.ButtCancelHurryX.interactable);
		refused.ButtCancelHurryX.Click();
		Assert.False(refused.HurryPopup.activeSelf);
	}

	[Fact]
	public void CancellingDeletesTheJobAndFreesThePet()
	{
		JobMainController jc = Jobs();
		JobProgressItemView row = Running(jc, "Bakery", 5, out PetInfo pet);
		row.ButtonX.Click();
		Assert.True(row.CancelPopup.activeSelf);
		row.ButtConfirmCancel.Click();
		// The row destroys itself once the job is removed. A destroyed Unity object compares equal
		// to null, which is what the `row == null` check tests.
		Assert.True(Engine.RunUntil(() => !DBUserMgr.Instance.UserCurrentJobz.ContainsKey(1) && row == null));
		Assert.Null((string)Read("user-data/jobz/u1/1/job"));
		// Cancelling also clears the pet's published working flag.
		Assert.False((bool)Read("pet/publishedPet/1/working"));
	}

	[Fact]
	public void CollectingPaysCoinsAndExpAndTheDoubleRewardPaysOnceMoreForAGem()
	{
		JobMainController jc = Jobs();
		// A Bakery job started 61 minutes ago has passed its 60 minutes, so collect is already
		// showing.
		JobProgressItemView row = Running(jc, "Bakery", 61, out PetInfo pet);
		Assert.True(row.ButtonCollect.gameObject.activeSelf);
		row.ButtonCollect.Click();
		// Bakery's definition pays 35 coins and 15 exp: coins reach 535 and exp reaches 165. The
		// job entry is then removed.
		Assert.True(Engine.RunUntil(() => (int)Read("bank/u1/coins") == 535 && (int)Read("pet/publishedPet/1/exp") == 165 && !DBUserMgr.Instance.UserCurrentJobz.ContainsKey(1)));
		Assert.True(row.CollectSuccessPopup.activeSelf);
		Assert.True(Engine.RunUntil(() => row.ButtDoubleGem.gameObject.activeSelf && row.ButtDoubleGem.interactable));

		row.ButtDoubleGem.Click();
		// The gem-bought double pays the same reward again: 535 + 35 = 570 coins and 165 + 15 =
		// 180 exp.
		Assert.True(Engine.RunUntil(() => (int)Read("bank/u1/coins") == 570 && (int)Read("pet/publishedPet/1/exp") == 180));
		// It costs one gem, leaving 2, and the double button hides so it can only be used once.
		Assert.Equal(2, (int)Read("bank/u1/gems"));
		Assert.False(row.ButtDoubleGem.gameObject.activeSelf);

		row.ButtCollectOk.Click();
		Engine.Frame();
		Assert.True(row == null);
		// Closing the success popup destroys the row, but the pet's 3D model stays in the home.
		Assert.Equal("1", jc.mc.CachePet3D.Single().name);
	}

	[Fact]
	public void StatzShowAgeStarsLikesAndTitleAndPublishAPost()
	{
		JobMainController jc = Jobs();
		StatzItemView statz = jc.statzItemView;
		// The stats view needs a gif-shot component wired to its popup image before it can take a
		// snapshot.
		statz.takeGifShot = statz.gameObject.AddComponent<TakeGifShot>();
		statz.takeGifShot.image = statz.popupImage;
		// Each slider gets a child Text because the view writes its label into the slider's
		// children.
		foreach (Slider s in new[] { statz.AgeSlider, statz.TitleSlider, statz.LikeSlider }) TextUnder(s);
		statz.AgeSlider.targetGraphic = statz.AgeSlider.gameObject.AddComponent<Image>();
		With<Outline>(statz.PetName);
		for (int i = 0; i < 5; i++) new GameObject("star" + i).transform.SetParent(statz.StarArea);
		statz.jc = jc;

		statz.setStatz(Load(1));
		Assert.Equal(("Mochi", "Age_2", "Title_3", "40/60"), (statz.PetName.text, statz.AgeSlider.GetComponentInChildren<Text>().text, statz.TitleSlider.GetComponentInChildren<Text>().text, statz.LikeSlider.GetComponentInChildren<Text>().text));
		// The sliders show age, title and likes as fractions. The likes slider's 40/60 matches its
		// label.
		Assert.Equal((0.4f, 70f / 120, 40f / 60), (statz.AgeSlider.value, statz.TitleSlider.value, statz.LikeSlider.value));
		Assert.Equal(2, statz.StarArea.Cast<Transform>().Count(s => s.gameObject.activeSelf));
		Assert.Equal("ico_contestribbonz_9", statz.TitleIco.sprite.name);
		// The snapshot is produced asynchronously, so the test waits for the sprite.
		Assert.True(Engine.RunUntil(() => statz.popupImage.sprite != null));
		Assert.Equal(Color.red, statz.popupImage.sprite.texture.GetPixel(0, 0));

		statz.commentInput.text = "Look!";
		statz.PublishPostButton.Click();
		// Publishing moves on to the pet browser scene once the post has been saved.
		Assert.True(Engine.RunUntil(() => SceneManagement().Contains("PetBrowser")));
		// Publishing is paid for in coins, leaving 425 in the bank.
		Assert.Equal(425, (int)Read("bank/u1/coins"));
		JObject post = (JObject)((JObject)Read("post/records")).Properties().Single().Value;
		// The post record points at pet 1, names the poster, carries the typed comment and has
		// type 1.
		Assert.Equal(("1", "u1", "Look!", 1), ((string)post["target"], (string)post["userId"], (string)post["info"], (int)post["type"]));
		string key = (string)post["key"];
		Assert.True((long)post["time"] > DaysAgo(1));
		// Both the pet's and the user's post counters go up, and each gets an entry under the post
		// key.
		Assert.Equal(1, (int)Read("post/pets/1/count"));
		Assert.Equal(1, (int)Read("post/user/u1/count"));
		Assert.True((long)Read("post/user/u1/" + key) > 0 && (long)Read("post/pets/1/" + key) > 0);
		Texture2D stored = new Texture2D(2, 2);
		// The snapshot is uploaded as a PNG named by the post key. Decoding it back checks the
		// stored size and content.
		Assert.True(stored.LoadImage(FirebaseStorage.DefaultInstance.GetBytes("gs://pet-app-bucket.example/PetPost/" + key + ".png")));
		Assert.Equal((300, 300), (stored.width, stored.height));
		Assert.Equal(Color.red, stored.GetPixel(0, 0));
	}

	static List<string> SceneManagement() { return UnityEngine.SceneManagement.SceneManager.Requests(); }

	/// <summary>
	/// Opens the pet-choosing popup through a home screen with a requirement string and a callback.
	/// Pet 4 is marked working first so it is left out, which leaves exactly two candidates.
	/// </summary>
	SelectPetPopupViewController Chooser(string requirement, Action<PetInfo> onChosen)
	{
		Put("pet/publishedPet/4/working", "true");
		SelectPetView prefab = Engine.Build<SelectPetView>();
		// The pet view is made a prefab so the popup can spawn one copy per candidate.
		Engine.MakePrefab(prefab.gameObject);
		ViewController opener = Engine.Build<MyHomeViewController>();
		Engine.Frames(2);
		opener.LoadPopUpScene(eScene.Shop_Popup, requirement, onChosen);
		SelectPetPopupViewController popup = Engine.Build<SelectPetPopupViewController>();
		popup.PetViewPrefab = prefab.gameObject;
		popup.notEnoughPopup.SetActive(false);
		Engine.Frames(3);
		// Candidates are spawned asynchronously, so the test waits until both have arrived.
		Assert.True(Engine.RunUntil(() => popup.Transform2SpawnPet.childCount == 2));
		Engine.Frame();
		return popup;
	}

	[Fact]
	public void ChoosingAPetForAJobChecksItsLevelAndLikes()
	{
		PetInfo chosen = null;
		SelectPetPopupViewController popup = Chooser("2;30", p => chosen = p);
		SelectPetView[] views = popup.Transform2SpawnPet.GetComponentsInChildren<SelectPetView>();
		Assert.Equal(new[] { "Bean", "Mochi" }, views.Select(v => v.PetName.text).OrderBy(n => n));
		// Choosing for a job lets only one pet be selected at a time.
		Assert.All(views, v => Assert.Equal(SelectPetView.SelectMode.Single, v.Mode));

		views.Single(v => v.PetName.text == "Bean").ButtonSelect.Click();
		// Bean is below the minimum level in the requirement string. Only the level icon shows,
		// and the callback is not called.
		Assert.Equal(("This job requires a minimum level of 2.", true, false), (popup.notEnoughText.text, popup.lvIco.activeSelf, popup.likeIco.activeSelf));
		Assert.Null(chosen);

		views.Single(v => v.PetName.text == "Mochi").ButtonSelect.Click();
		Assert.Equal(1, chosen.PetId);
		// The chosen pet is marked working locally and in the database, and the popup closes
		// itself afterwards.
		Assert.True(chosen.IsWorking);
		Assert.True(Engine.RunUntil(() => (bool)Read("pet/publishedPet/1/working")));
		Engine.Frame();
		Assert.True(popup == null);
	}

	[Fact]
	public void TheBoxesShowTheirPetsAndAPickedPetGoesOutInTheHome()
	{
		JobMainController jc = Jobs();
		GameObject home = new GameObject("Home");
		home.SetActive(false);
		// The collection screen is built under an inactive Home object so its fields can be wired
		// before it starts.
		PetzCollectionSwapper swapper = Engine.Build<PetzCollectionSwapper>(home.transform);
		PetView cage = Engine.Build<PetView>();
		new GameObject("Pick", typeof(Image), typeof(Button)).transform.SetParent(cage.transform);
		Engine.MakePrefab(cage.gameObject);
		swapper.PetInCagePrefab = cage.gameObject;
		swapper.MyHome3D = jc.mc;
		// Four box buttons are given so the screen can disable the one for the box being shown.
		swapper.BoxButtons = Enumerable.Range(0, 4).Select(i => new GameObject("box" + i).AddComponent<Button>()).ToArray();

		home.SetActive(true);
		// Opening the collection freezes the camera so home input does not reach the pets behind
		// it.
		Assert.True(Camera.main.GetComponent<InputManager>().freezeCam);
		Assert.True(Engine.RunUntil(() => swapper.PetPool.childCount == 1));
		Assert.Equal("Bean", swapper.PetPool.GetComponentInChildren<PetView>().PetName.text);
		Assert.False(swapper.emptyPet.activeSelf);
		// The first box is shown at start, so its own button is disabled.
		Assert.False(swapper.BoxButtons[0].interactable);

		// Switching to box 2 replaces the shown pets with that box's pets and moves the disabled
		// button to match.
		swapper.SpawnPetBox(2);
		Engine.Frame();
		Assert.True(Engine.RunUntil(() => swapper.PetPool.GetComponentsInChildren<PetView>().Length == 1 && swapper.PetPool.GetComponentInChildren<PetView>().PetName.text == "Pip"));
		Assert.True(swapper.BoxButtons[0].interactable && !swapper.BoxButtons[1].interactable);

		// Clicking a boxed pet closes the collection and puts that pet out in the home next to pet
		// 1.
		swapper.PetPool.GetComponentInChildren<Button>().Click();
		Assert.False(swapper.gameObject.activeSelf);
		Assert.Equal(new[] { "1", "4" }, jc.mc.CachePet3D.Select(p => p.name).OrderBy(n => n));
		Assert.Equal(0, jc.mc.HavePopups);
		// The picked pet's entry in the user's pet list is set to 0.
		Assert.True(Engine.RunUntil(() => Read("user-data/pets/u1/4").Type == JTokenType.Integer && (int)Read("user-data/pets/u1/4") == 0));
	}

	/// <summary>
	/// Builds a tutorial view with two areas, Newbie and Normal, each holding named arrow children.
	/// Every area and arrow starts hidden so tests can see which ones a step switches on.
	/// </summary>
	static TutorialView Tutorial(JobMainController jc)
	{
		TutorialView tutorial = Engine.Build<TutorialView>();
		tutorial.gameObject.AddComponent<Image>();
		tutorial.vc = jc.mc;
		tutorial.jc = jc;
		foreach (string[] area in new[] { new[] { "Newbie", "Welcome3", "Pet", "PetSuccess" }, new[] { "Normal", "NoPet" } })
		{
			GameObject a = new GameObject(area[0]);
			a.transform.SetParent(tutorial.TutorialHolder.transform);
			foreach (string arrow in area.Skip(1)) new GameObject(arrow).transform.SetParent(a.transform);
			a.SetActive(false);
			foreach (Transform arrow in a.transform) arrow.gameObject.SetActive(false);
		}
		Engine.Frame();
		return tutorial;
	}

	[Fact]
	public void TutorialStepsShowTheirAreaAndFallBackWithoutAPet()
	{
		// Setting pet 1's entry to 1 leaves the home without a pet out, which the Pet step needs
		// for its fallback.
		Put("user-data/pets/u1/1", "1");
		Assert.True(Engine.RunUntil(() => DBPetMgr.Instance.SelfPetCollection.PetIdDict[1] == 1));
		JobMainController jc = Jobs();
		TutorialView tutorial = Tutorial(jc);
		GameObject newbie = tutorial.TutorialHolder.transform.Find("Newbie").gameObject, normal = tutorial.TutorialHolder.transform.Find("Normal").gameObject;

		// A step string reads area;arrow;previous area;previous arrow. This one shows Newbie with
		// Welcome3 and has nothing to hide.
		tutorial.doAdvanceTutorial("Newbie;Welcome3;0;0");
		Assert.True(newbie.activeSelf && newbie.transform.Find("Welcome3").gameObject.activeSelf);
		// While a step shows, the tutorial image blocks input and the camera is frozen.
		Assert.True(tutorial.GetComponent<Image>().enabled && Camera.main.GetComponent<InputManager>().freezeCam);

		// The Pet step needs a pet in the home. With none out, the view shows Normal with its
		// NoPet arrow instead.
		tutorial.doAdvanceTutorial("Newbie;Pet;Newbie;Welcome3");
		Assert.False(newbie.activeSelf);
		Assert.True(normal.activeSelf && normal.transform.Find("NoPet").gameObject.activeSelf);

		jc.mc.SpawnSinglePet3D(Load(1));
		// With a pet spawned the same step shows Newbie/Pet and hides the previous Welcome3 arrow.
		tutorial.doAdvanceTutorial("Newbie;Pet;Newbie;Welcome3");
		Assert.True(newbie.activeSelf && newbie.transform.Find("Pet").gameObject.activeSelf);
		Assert.False(newbie.transform.Find("Welcome3").gameObject.activeSelf);
		Engine.Frame();
		Assert.False(tutorial.ButtonHolders.activeSelf);

		bool faq = tutorial.FAQHolder.activeSelf;
		tutorial.HamQHelpButton.Click();
		Assert.Equal(!faq, tutorial.FAQHolder.activeSelf);
	}

	/// <summary>
	/// Puts the mouse at the given x, halfway up the screen, sets the left button, and runs one
	/// frame so input handlers see the change.
	/// </summary>
	static void Press(float x, bool down) { Input.mousePosition = new Vector3(x, UnityEngine.Screen.height / 2f); Input.SetMouseButton(0, down); Engine.Frame(); }

	[Fact]
	public void TheHomePutsOutItsPetsWhichAreCalledPickedUpAndPettedUnlessTheCameraIsFrozen()
	{
		Put("pet/publishedPet/5", Pet("Five", "u1", 1, 1, 0, 0));
		Put("pet/publishedPet/6", Pet("Six", "u1", 1, 1, 0, 0));
		// Five pets are listed for the user, but only three are expected to be put out in the
		// home.
		Put("user-data/pets/u1", "{\"1\":0,\"2\":1,\"4\":0,\"5\":0,\"6\":0}");
		Assert.True(Engine.RunUntil(() => DBPetMgr.Instance.SelfPetCollection.PetIdDict.Count == 5));
		JobMainController jc = Jobs();
		Assert.True(Engine.RunUntil(() => jc.mc.CachePet3D.Count == 3));
		Engine.Frames(5);
		Assert.Equal(3, jc.mc.CachePet3D.Count);
		// The other pets are moved away from the screen centre so that only the first one is under
		// the cursor.
		foreach (GameObject other in jc.mc.CachePet3D.Skip(1)) other.transform.position = new Vector3(3, 0, 0);
		PetAI pet = jc.mc.CachePet3D[0].GetComponent<PetAI>();
		float centre = UnityEngine.Screen.width / 2f;

		Press(centre, true);
		Assert.True(pet.didPickUp);
		Press(centre, false);
		// A release drops the pet. A second press and release in quick succession then counts as a
		// double click.
		Assert.False(pet.didPickUp || pet.userDoubleClicked);
		Press(centre, true);
		Press(centre, false);
		Assert.True(pet.userDoubleClicked);

		TutorialView tutorial = Tutorial(jc);
		Transform newbie = tutorial.TutorialHolder.transform.Find("Newbie");
		tutorial.doAdvanceTutorial("Newbie;Pet;0;0");
		Assert.True(newbie.Find("Pet").gameObject.activeSelf);
		Press(centre, true);
		// Dragging 15 pixels while pressed attempts petting. It is refused here because showing
		// the Pet step froze the camera.
		Press(centre + 15, true);
		Press(centre + 15, false);
		Assert.False(pet.pettingMode);

		// This step string only hides Newbie/Pet. That unfreezes the camera, so the same drag now
		// pets, and the tutorial moves on to PetSuccess.
		tutorial.doAdvanceTutorial("0;0;Newbie;Pet");
		Press(centre, true);
		Press(centre + 15, true);
		Press(centre + 15, false);
		Assert.True(pet.pettingMode);
		Assert.True(Engine.RunUntil(() => newbie.Find("PetSuccess").gameObject.activeSelf));
	}

	[Fact]
	public void ATapAfterLandingSpawnsATreatAndTheBoxEatsTreats()
	{
		// An audio manager is created because the treat box plays sounds on landing and on taps.
		new GameObject("Audio").AddComponent<AudioManager>();
		TreatBoxAI box = Engine.Build<TreatBoxAI>();
		new GameObject("Food", typeof(SpriteRenderer)).transform.SetParent(box.transform);
		new GameObject("TreatSprite", typeof(SpriteRenderer)).transform.SetParent(box.treat2spawn.transform);
		box.treat2spawn.name = "Treat";
		// The treat is made a prefab so taps spawn named copies that GameObject.Find can locate.
		Engine.MakePrefab(box.treat2spawn);
		Engine.Frames(40);

		box.SendMessage("OnMouseDown");
		// A tap before the box has landed spawns nothing.
		Assert.Null(GameObject.Find("Treat"));
		box.SendMessage("OnCollisionEnter", new Collision(new GameObject("Floor")));
		// Landing swaps the box sprite for a short time; after 20 frames it is back to the resting
		// sprite.
		Assert.Equal("toy_treatbone_1", box.GetComponentInChildren<SpriteRenderer>().sprite.name);
		Engine.Frames(20);
		Assert.Equal("toy_treatbone_0", box.GetComponentInChildren<SpriteRenderer>().sprite.name);

		box.SendMessage("OnMouseDown");
		GameObject treat = GameObject.Find("Treat");
		// After landing, a tap spawns a treat 1.2 units above the box.
		Assert.Equal(box.transform.position.y + 1.2f, treat.transform.position.y, 3);

		treat.tag = "Treatz";
		// The box destroys a trigger that enters it only if the trigger is tagged Treatz. The
		// frame lets that destruction happen.
		box.SendMessage("OnTriggerEnter", treat.AddComponent<Collider>());
		Engine.Frame();
		Assert.True(treat == null);
	}
}
