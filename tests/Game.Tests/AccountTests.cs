/*
 * Drives the account actions of the PlayMaker state machines through GameTest's Run, whose return
 * value is the event each action fired. Results are checked in the database through Read and in
 * the DBUserMgr singleton. The tests cover registration, guest sign-up, sign-in by email or
 * username, username rules, email checks, password-reset mail, and bank and inventory changes.
 * Several tests seed the database with Db first. Some wait with Engine.RunUntil, because balances
 * and looked-up values reach DBUserMgr or the screen only on a later frame.
 */
using System.Linq;
using Firebase.Auth;
using HutongGames.PlayMaker.Actions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests : GameTest
{
	/// <summary>
	/// Registers through RegisterUser and fails the test unless userCreatedEvent fires, then
	/// returns the id from the action's userId output. The default password secret1 is the one the
	/// sign-in tests type again.
	/// </summary>
	string Register(string email, string password = "secret1")
	{
		RegisterUser register = new RegisterUser { email = email, password = password };
		Assert.Equal("userCreatedEvent", Run(register));
		return register.userId.Value;
	}

	[Fact]
	public void RegisteringWritesTheNewPlayerAndRefusesATakenEmail()
	{
		string uid = Register("a@b.co");

		Assert.Equal("a@b.co", (string)Read("users/" + uid + "/email"));
		// A new email player starts with 500 coins and 3 gems.
		Assert.Equal(JToken.Parse("{\"coins\":500,\"gems\":3}"), Read("bank/" + uid));
		// The free palette is written with -99999 as both count and max. A cache test shows that a
		// purchase replaces these values instead of adding to them.
		Assert.Equal(-99999, (int)Read("user-palettes/" + uid + "/000PaletteFree/count"));
		Assert.Equal(-99999, (int)Read("user-palettes/" + uid + "/000PaletteFree/max"));
		// The recent colour is stored as key,r,g,b text.
		Assert.Equal("000PaletteFree,12,160,128", (string)Read("user-colors/" + uid + "/recent"));
		Assert.Equal(uid, DBUserMgr.Instance.SelfUserId);
		// The balance reaches DBUserMgr later than the write, so the test waits for it instead of
		// asserting at once.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 500 && DBUserMgr.Instance.Gems == 3));

		RegisterUser again = new RegisterUser { email = "a@b.co", password = "secret1" };
		// Registering the same email again fails with a message that joins a fixed prefix and the
		// auth error text.
		Assert.Equal("failureEvent", Run(again));
		Assert.StartsWith("Something went wrong", again.errorMessage.Value);
		Assert.Contains("already in use", again.errorMessage.Value);
	}

	[Fact]
	public void AGuestGetsAGeneratedNameAndFiftyCoins()
	{
		RegisterGuest guest = new RegisterGuest();
		Assert.Equal("userCreatedEvent", Run(guest));

		string uid = guest.userId.Value, name = guest.username.Value;
		// The generated name is guest followed by exactly six characters.
		Assert.Matches("^guest.{6}$", name);
		Assert.True(FirebaseAuth.DefaultInstance.CurrentUser.IsAnonymous);
		Assert.Equal(name, (string)Read("users/" + uid + "/username"));
		// The usernames node maps the exact name to the id, which reserves the name.
		Assert.Equal(uid, (string)Read("usernames/" + name));
		// Guests start with 50 coins and no gems, where email players get 500 and 3.
		Assert.Equal(JToken.Parse("{\"coins\":50,\"gems\":0}"), Read("bank/" + uid));
		Assert.Equal((50, 0), (DBUserMgr.Instance.Coins, DBUserMgr.Instance.Gems));
	}

	[Fact]
	public void SigningInByEmailOrByAnyCaseOfTheUsername()
	{
		string uid = Register("a@b.co");
		Assert.Equal("usernameAvailableEvent", Run(new SetUsername { userId = uid, username = "Ann" }));
		// Signing out makes both logins below start with no current user.
		FirebaseAuth.DefaultInstance.SignOut();

		LoginWithEmail byEmail = new LoginWithEmail { email = "a@b.co", password = "secret1" };
		Assert.Equal("userLoginEvent", Run(byEmail));
		Assert.Equal(uid, byEmail.userId.Value);

		// Clearing the manager's id first lets the SelfUserId check below prove that the username
		// login set it again.
		DBUserMgr.Instance.UserIdSet(null);
		// aNN differs only in case from the stored Ann, and the login still finds the account.
		LoginWithUsername byName = new LoginWithUsername { username = "aNN", password = "secret1" };
		Assert.Equal("userLoginEvent", Run(byName));
		Assert.Equal(uid, byName.userId.Value);
		Assert.Equal(uid, DBUserMgr.Instance.SelfUserId);

		// Turns a name typed in any case back into the account's email.
		FindUsernameByUsername find = new FindUsernameByUsername { username = "ANN" };
		Assert.Equal("emailFoundEvent", Run(find));
		Assert.Equal("a@b.co", find.email.Value);
	}

	[Fact]
	public void AWrongPasswordOrUnknownNameShowsTheFixedMessage()
	{
		string uid = Register("a@b.co");
		Run(new SetUsername { userId = uid, username = "Ann" });

		LoginWithEmail wrong = new LoginWithEmail { email = "a@b.co", password = "nope123" };
		Assert.Equal("failureEvent", Run(wrong));
		// Email login gives this message for a wrong password. Username login below gives a
		// different one, and uses it for both a wrong password and an unknown name, so the message
		// does not tell the two apart.
		Assert.Equal("Invalid user or password.", wrong.errorMessage.Value);

		LoginWithUsername wrongPassword = new LoginWithUsername { username = "ann", password = "nope123" };
		Assert.Equal("failureEvent", Run(wrongPassword));
		Assert.Equal("Username or password not matched.", wrongPassword.errorMessage.Value);

		LoginWithUsername unknown = new LoginWithUsername { username = "bob", password = "secret1" };
		Assert.Equal("failureEvent", Run(unknown));
		Assert.Equal("Username or password not matched.", unknown.errorMessage.Value);

		// Looking up an unknown name fails with the email login's message, not the username
		// login's.
		FindUsernameByUsername find = new FindUsernameByUsername { username = "bob" };
		Assert.Equal("failureEvent", Run(find));
		Assert.Equal("Invalid user or password.", find.errorMessage.Value);
	}

	[Fact]
	public void AUsernameMustBeValidAndNotAnotherPlayers()
	{
		string first = Register("a@b.co");
		Assert.Equal("usernameAvailableEvent", Run(new SetUsername { userId = first, username = "Ann" }));
		// After SetUsername the user record holds only the email, the name as typed and its
		// lower-case form.
		Assert.Equal(JToken.Parse("{\"email\":\"a@b.co\",\"username\":\"Ann\",\"usernameToLower\":\"ann\"}"), Read("users/" + first));
		Assert.Equal(first, (string)Read("usernames/Ann"));
		// At this point exactly one mail has been sent: a verify mail to the registered address.
		Assert.Equal(new[] { ("verify", "a@b.co") }, FirebaseAuth.DefaultInstance.SentMails().Select(m => (m.Kind, m.Email)));
		// A name that differs only in case succeeds for the player who already owns it.
		Assert.Equal("usernameAvailableEvent", Run(new SetUsername { userId = first, username = "ann" }));

		string second = Register("c@d.co");
		// ANN clashes with Ann only by case, a b contains a space, and the empty string is refused
		// as well. All three give the same message.
		foreach (string name in new[] { "ANN", "a b", "" })
		{
			SetUsername taken = new SetUsername { userId = second, username = name };
			Assert.Equal("failureEvent", Run(taken));
			Assert.Equal("Username is not available.", taken.errorMessage.Value);
		}
		// None of the refused names was written to the second player's record.
		Assert.Null((string)Read("users/" + second + "/username"));
	}

	[Fact]
	public void EmailChecksAndPasswordResetMail()
	{
		Register("anna.b@b.co");

		Assert.Equal("emailExistEvent", Run(new CheckEmailExist { email = "anna.b@b.co" }));
		Assert.Equal("emailAvailableEvent", Run(new CheckEmailExist { email = "x@y.co" }));

		ResetPasswordWithEmail reset = new ResetPasswordWithEmail { email = "anna.b@b.co" };
		Assert.Equal("succeedEvent", Run(reset));
		// The local part anna.b keeps its first and last characters, and the four between become
		// stars. The domain is shown whole.
		Assert.Equal("Email sent to a****b@b.co", reset.errorMessage.Value);
		Assert.Contains(FirebaseAuth.DefaultInstance.SentMails(), m => m.Kind == "reset" && m.Email == "anna.b@b.co");

		ResetPasswordWithEmail unknown = new ResetPasswordWithEmail { email = "x@y.co" };
		Assert.Equal("failureEvent", Run(unknown));
		Assert.Equal("Email account not found.", unknown.errorMessage.Value);
	}

	[Fact]
	public void UserIsAuthTellsWhetherSomeoneIsSignedIn()
	{
		string uid = Register("a@b.co");
		UserIsAuth check = new UserIsAuth();
		// The action reports the signed-in user's id.
		Assert.Equal("userAuthEvent", Run(check));
		Assert.Equal(uid, check.userId.Value);

		// entered again while still signed in
		Assert.Equal("userAuthEvent", Run(check));

		FirebaseAuth.DefaultInstance.SignOut();
		// After sign-out, a new UserIsAuth fails.
		Assert.Equal("failureEvent", Run(new UserIsAuth()));
	}

	[Fact]
	public void BasesPalettesAndGemsAreAdded()
	{
		Db("{\"bank\":{\"u1\":{\"coins\":10,\"gems\":4}}}");
		DBUserMgr.Instance.UserIdSet("u1");
		// Besides the seeded bank of 10 coins and 4 gems, the store already owns p1 with count 2
		// and max 6.
		store.palettes.Add(new UserPaletteDict { key = "p1", count = 2, max = 6 });

		Assert.Equal("succeedEvent", Run(new AddBase { userId = "u1", baseId = "b1", quantity = 3 }));
		Assert.Equal("succeedEvent", Run(new AddPalette { userId = "u1", paletteId = "p1", quantity = 5, colors = "1,2,3" }));
		Assert.Equal("succeedEvent", Run(new AddPalette { userId = "u1", paletteId = "p2", quantity = 5, colors = "4,5,6" }));
		Assert.Equal("succeedEvent", Run(new AddGems { userId = "u1", gems = 6 }));

		Assert.Equal(3, (int)Read("user-bases/u1/b1/count"));
		// p1 is owned, so 5 is added to both values: count 2+5=7 and max 6+5=11. p2 is new and
		// starts at 5 and 5.
		Assert.Equal(JToken.Parse("{\"p1\":{\"colors\":\"1,2,3\",\"count\":7,\"max\":11},\"p2\":{\"colors\":\"4,5,6\",\"count\":5,\"max\":5}}"), Read("user-palettes/u1"));
		// Gems go from 4 to 10, and coins stay at 10.
		Assert.Equal(JToken.Parse("{\"coins\":10,\"gems\":10}"), Read("bank/u1"));
		Assert.Equal((10, 10), (DBUserMgr.Instance.Coins, DBUserMgr.Instance.Gems));
	}

	[Fact]
	public void DefaultColourAndPaletteFillAnEmptyPlayer()
	{
		// The store starts with the free palette at count 1 and p1 at count 2.
		store.palettes.Add(new UserPaletteDict { key = GameConfig.freePaletteKey, count = 1 });
		store.palettes.Add(new UserPaletteDict { key = "p1", count = 2 });
		Assert.Equal("dataFoundEvent", Run(new AddDefaultUserColor()));
		Assert.Equal("dataFoundEvent", Run(new AddDefaultUserPalette()));

		// The default colour 22,152,134 is tagged with the free palette key and also becomes the
		// editor's current colour.
		Assert.Equal(GameConfig.freePaletteKey + ",22,152,134", store.recentColors.Single().EncodeStr());
		Assert.Equal(new Color32(22, 152, 134, 255), editor.currentColor);
		// The free palette's old entry is replaced by one appended after p1, with -99999 as count
		// and six colours. p1 stays first.
		Assert.Equal(new[] { ("p1", 2), (GameConfig.freePaletteKey, -99999) }, store.palettes.Select(p => (p.key, p.count)));
		Assert.Equal(6, store.palettes[1].colors.Count);
	}

	[Fact]
	public void TheDeveloperScreenShowsTheIdOfATypedUsername()
	{
		// Seeds one user whose stored name is Ann and lower-case name is ann.
		Db("{\"users\":{\"u7\":{\"username\":\"Ann\",\"usernameToLower\":\"ann\"}}}");
		GameObject screen = new GameObject("Dev");
		DevEditUserData dev = screen.AddComponent<DevEditUserData>();
		dev.Username = new GameObject("Username").AddComponent<Text>();
		dev.ButtGetUID = new GameObject("Button").AddComponent<Button>();
		dev.UserUID = new GameObject("UID").AddComponent<Text>();
		Engine.Frame();

		dev.Username.text = "ANN";
		dev.ButtGetUID.Click();
		Settle();
		// Right after the click and Settle, the UID text is still empty. The id arrives on a later
		// frame, which RunUntil waits for, and the upper-case ANN still matches.
		Assert.Equal(string.Empty, dev.UserUID.text);
		Assert.True(Engine.RunUntil(() => dev.UserUID.text == "u7"));
	}

	[Fact]
	public void TheBankChangesOnlyWhenBothBalancesStayCovered()
	{
		Db("{\"bank\":{\"u1\":{\"coins\":100,\"gems\":2}}}");
		DBUserMgr mgr = DBUserMgr.Instance;
		mgr.UserIdSet("u1");
		Assert.True(Engine.RunUntil(() => mgr.Coins == 100));

		(int, int, bool)? result = null;
		// Taking 30 coins and 3 gems would leave gems at -1. Nothing changes, and the callback
		// gets the old balances 100 and 2 with false.
		mgr.MutateServerBankBalance(-30, -3, (c, g, done) => result = (c, g, done));
		Assert.True(Engine.RunUntil(() => result != null));
		Assert.Equal((100, 2, false), result);
		Assert.Equal(JToken.Parse("{\"coins\":100,\"gems\":2}"), Read("bank/u1"));

		result = null;
		// Taking 30 coins and adding one gem keeps both balances non-negative. The bank and the
		// manager become 70 and 3, and the callback reports true.
		mgr.MutateServerBankBalance(-30, 1, (c, g, done) => result = (c, g, done));
		Assert.True(Engine.RunUntil(() => result != null));
		Assert.Equal((70, 3, true), result);
		Assert.Equal((70, 3), (mgr.Coins, mgr.Gems));
		// The checks are inclusive: a balance equal to the price counts as enough.
		Assert.True(mgr.IsCoinsEnough(70) && !mgr.IsCoinsEnough(71) && mgr.IsGemsEnough(3) && !mgr.IsGemsEnough(4));

		// Passing -1 for coins leaves them at 70, and gems are set to 9 rather than increased by
		// 9.
		mgr.UpdateCoinGem(-1, 9);
		Assert.Equal((70, 9), (mgr.Coins, mgr.Gems));
	}
}
