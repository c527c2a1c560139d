/*
 * Holds the home page's UI references for currency texts, loading indicator and category toggles,
 * and exposes the bottom page bar and new-feed table found on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using Firebase.Auth;
using Firebase.Storage;

public class HomePageViewController : ViewController
{
	public Text UserCoins;
	public Text UserGems;
	public Text LoadingText;

	public ToggleGroup CategoryToggleGP;
	public Toggle HotPetToggle;
	public Toggle FollowingToggle;
	public Toggle NewPetToggle;
	public GameObject LoadingGO;
	private bool reloading = false;
	HomeScene CurrentSceneInfo;

	[SerializeField]
	private Animation anim;

	private BottomPageBarView _bottomPageBar;
	public BottomPageBarView BottomPageBar
	{
		get {
			// The component lookup runs only while the cached field is null, so a missing
			// component is searched for again on every access.
			if (this._bottomPageBar == null)
			{
				this._bottomPageBar = this.gameObject.GetComponent<BottomPageBarView>();
			}
			return this._bottomPageBar;
		}
	}

	HomePageNewFeedTableViewController tableView;
	public HomePageNewFeedTableViewController TableView
	{
		get
		{
			if (this.tableView == null)
			{
				this.tableView = this.gameObject.GetComponent<HomePageNewFeedTableViewController>();
			}
			return this.tableView;
		}
	}
}
