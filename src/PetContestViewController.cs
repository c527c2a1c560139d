/*
 * Shows contests in a scrolling list filtered by stage, with three buttons that switch between the
 * entering, voting and results stages. PassDownObject picks the starting stage and must run before
 * any button is used, since CurrentStage reads through the scene object it sets. Each stage change
 * first redraws from AllContestCache, then asks Contest.GetContest for that stage. The reply is
 * merged into the cache and redrawn without fetching again. A scroll position is kept per stage,
 * so returning to a stage restores where the list was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using System.Linq;



public class PetContestViewController : ViewController,
	UI.IClickContestPet
{
	public PetContestListViewController ListViewController;
	public ScrollRectEvents PullEventsHandler;
	[Header("Button")]
	public Button ButonEnter;
	public Button ButonVote;
	public Button ButonResults;
	[Space(5)]
	public BottomPageBarView PageBar;

	private Button[] AllModeButton;
	public Contest.eContestStages CurrentStage
	{
		get { return CurrentSceneInfo.CurrentStage; }
		set { CurrentSceneInfo.CurrentStage = value; }
	}
	private PetContestScene CurrentSceneInfo;

	/// <summary>
	/// Scroll offset remembered per stage. ListViewUpdate looks it up by key, so InitViewData fills
	/// all three entries before the first draw.
	/// </summary>
	private Dictionary<Contest.eContestStages, Vector2> LastScrollPosition = new Dictionary<Contest.eContestStages, Vector2>();
	/// <summary>
	/// Holds contests from every fetch, keyed by Contest.Key. An entry is replaced when its key
	/// repeats and is never removed.
	/// </summary>
	private Dictionary<string, Contest> AllContestCache = new Dictionary<string, Contest>();
    // Use this for initialization
    void Start()
	{
		ListViewController.Init();
		InitialUI();
	}

	private void InitialUI()
	{
		AllModeButton = new Button[] { ButonEnter, ButonVote, ButonResults };
		ButonEnter.onClick.AddListener(() => { SwitchMode(Contest.eContestStages.Entering); });
		ButonVote.onClick.AddListener(() => { SwitchMode(Contest.eContestStages.Voting); });
		ButonResults.onClick.AddListener(() => { SwitchMode(Contest.eContestStages.End); });
		PageBar.SetViewController(this);
	}
	public override void PassDownObject(object[] receiveObjects)
	{
		if (receiveObjects == null || receiveObjects.Length == 0)
		{
			CurrentSceneInfo = new PetContestScene();
			InitViewData();
		}
		else
		{
			for (int i = 0; i < receiveObjects.Length; i++)
			{
				// Each matching item re-initialises and fetches, so with several items the last
				// one wins. A Placement other than -1 opens on results, otherwise on voting.
				if (receiveObjects[i] != null && receiveObjects[i] is PetContestScene)
				{
					CurrentSceneInfo = (PetContestScene)receiveObjects[i];
					if (CurrentSceneInfo.ContestMeta.Placement != -1)
					{
						InitViewData(Contest.eContestStages.End);
					}
					else
					{
						InitViewData(Contest.eContestStages.Voting);
					}
				}
			}
		}
	}

	private void SetMode(bool fetch)
	{
		// Disables the button at position stage value minus one. A stage with no such position
		// leaves all three buttons enabled.
		int index = (int)CurrentStage - 1;
		for (int i = 0; i < AllModeButton.Length; i++)
		{
			AllModeButton[i].interactable = i != index;
		}
		IEnumerable<Contest> filterList = AllContestCache.Values.Where(contest => contest.Stage == CurrentStage).OrderBy(contest => contest.TimeStart);
		// Sorted ascending by start time and then reversed, so the newest contest shows first.
		filterList = filterList.Reverse();
		ListViewUpdate(filterList);
		if (fetch)
		{
			Contest.GetContest(CurrentStage, OnGetContestList);
		}

	}

	private void InitViewData(Contest.eContestStages stage = Contest.eContestStages.Entering)
	{

		CurrentStage = stage;
		LastScrollPosition[Contest.eContestStages.Entering] = Vector2.zero;
		LastScrollPosition[Contest.eContestStages.Voting] = Vector2.zero;
		LastScrollPosition[Contest.eContestStages.End] = Vector2.zero;
		SetMode(true);
	}

	private void SwitchMode(Contest.eContestStages stage)
	{
		// Picking the stage already shown is ignored, so its saved scroll is not overwritten and
		// no fetch repeats.
		if (CurrentStage != stage)
		{
			ListViewController.ScrollRect.StopMovement();
			LastScrollPosition[CurrentStage] = (ListViewController.Container as RectTransform).anchoredPosition;
			CurrentStage = stage;
			SetMode(true);
		}
	}
	private void OnGetContestList(List<Contest> list)
	{
		list.ForEach(
			each =>
			{
				AllContestCache[each.Key] = each;
			});
		// Keeps where the player has scrolled meanwhile. Passing false here stops the reply from
		// starting another fetch, which would otherwise loop forever.
		LastScrollPosition[CurrentStage] = (ListViewController.Container as RectTransform).anchoredPosition;
		SetMode(false);
	}

	private void ListViewUpdate(IEnumerable<Contest> list)
	{
		ListViewController.ScrollRect.StopMovement();

		ListViewController.DataSource.BeginUpdate();
		ListViewController.DataSource.Clear();
		ListViewController.DataSource.AddRange(list);
		ListViewController.DataSource.EndUpdate();

		(ListViewController.Container as RectTransform).anchoredPosition = LastScrollPosition[CurrentStage];
	}

	void UI.IClickContestPet.OnClickContestPet(Contest contest, int petId)
	{
		Debug.Log("onclickcontestpet " + contest + ", pet " + petId);
	}
}
