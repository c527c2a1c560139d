using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

namespace UI
{
	public interface IClickContestPet
	{
		void OnClickContestPet(Contest contest, int petId);
	}
}

/// <summary>
/// A notice to the player; a contest's notice says where the player's pet placed.
/// </summary>
public class UserNotification
{
	public class ContestMeta
	{
		/// <summary>
		/// The pet's place in the results, -1 when it has none.
		/// </summary>
		public int Placement = -1;
	}
}

/// <summary>
/// The contest list of the contest screen: one PetContestInfoView a contest, each given its
/// contest and the screen.
/// </summary>
public class PetContestListViewController : ListViewCustom<PetContestInfoView, Contest>
{
	protected override void SetData(PetContestInfoView component, Contest item)
	{
		component.VC = GetComponentInParent<PetContestViewController>() ?? FindObjectOfType<PetContestViewController>();
		component.SetData(item);
	}
}

/// <summary>
/// A row of stars: SetStar shows the first n of its child stars.
/// </summary>
public class RareStarSliderView : MonoBehaviour
{
	public void ResetUI()
	{
		foreach (Transform star in transform)
		{
			star.gameObject.SetActive(false);
		}
	}

	public void SetStar(int stars)
	{
		gameObject.SetActive(true);
		int shown = 0;
		foreach (Transform star in transform)
		{
			star.gameObject.SetActive(shown++ < stars);
		}
	}
}

/// <summary>
/// The tag under a contest slot: an entry price, a placement or a pet's name.
/// </summary>
public class PriceTagView : MonoBehaviour
{
	public Text PriceText;
	public GameObject Coin;
	public GameObject Gem;
	public Text PlacementText;
	public Text NameText;

	public void ResetUI()
	{
		PriceText.text = string.Empty;
		PlacementText.text = string.Empty;
		NameText.text = string.Empty;
		Coin.SetActive(false);
		Gem.SetActive(false);
	}

	/// <summary>
	/// Shows the coins when there are any, else the gems.
	/// </summary>
	public void SetPrice(int gems, int coins)
	{
		ResetUI();
		bool inCoins = coins > 0 || gems <= 0;
		PriceText.text = (inCoins ? coins : gems).ToString();
		Coin.SetActive(inCoins);
		Gem.SetActive(!inCoins);
	}

	public void SetPlacement(int placement)
	{
		ResetUI();
		PlacementText.text = "#" + placement;
	}

	public void SetName(string petName)
	{
		NameText.text = petName;
	}
}

/// <summary>
/// The voting arena: the contest's entered pets; tapping one gives it a vote, and sending hands
/// the votes to the contest.
/// </summary>
public class PetVoteArenaView : MonoBehaviour
{
	public Transform PetArea;
	/// <summary>
	/// An entry: a PetView with a Button.
	/// </summary>
	public GameObject PetEntryPrefab;
	public Button ButtonSendVote;
	public Text VoteCountText;

	readonly Dictionary<int, int> votes = new Dictionary<int, int>();
	Contest contest;
	GameObject voteButton;

	public void SetArenaView(Contest contestToVote, GameObject startVotingButton)
	{
		contest = contestToVote;
		voteButton = startVotingButton;
		votes.Clear();
		VoteCountText.text = "0";
		gameObject.SetActive(true);
		foreach (Transform entry in PetArea)
		{
			Destroy(entry.gameObject);
		}
		foreach (int petId in contest.VoteCountAllUser.Keys)
		{
			int id = petId;
			PetView entry = Instantiate(PetEntryPrefab, PetArea).GetComponent<PetView>();
			entry.name = id.ToString();
			DBPetMgr.Instance.GetOnePet(id, false, pet =>
			{
				if (pet != null)
				{
					entry.SetPet(pet);
				}
			});
			entry.GetComponentInChildren<Button>().onClick.AddListener(() => Vote(id));
		}
		ButtonSendVote.onClick.RemoveAllListeners();
		ButtonSendVote.onClick.AddListener(SendVote);
		ButtonSendVote.interactable = false;
	}

	void Vote(int petId)
	{
		votes[petId] = 1;
		VoteCountText.text = votes.Count.ToString();
		ButtonSendVote.interactable = true;
	}

	void SendVote()
	{
		ButtonSendVote.interactable = false;
		contest.VotePet(new Dictionary<int, int>(votes), voted => MainThread.Run(() =>
		{
			if (voted)
			{
				voteButton.SetActive(false);
			}
			gameObject.SetActive(false);
		}));
	}
}

/// <summary>
/// The results of a contest: its entered pets ranked by votes, a line each.
/// </summary>
public class PetContestResultPanelView : MonoBehaviour
{
	public Text RankText;

	public void SetContest(Contest contest)
	{
		gameObject.SetActive(true);
		List<KeyValuePair<int, int>> ranked = contest.VoteCountAllUser.OrderByDescending(each => each.Value).ToList();
		string[] lines = new string[ranked.Count];
		RankText.text = string.Empty;
		for (int i = 0; i < ranked.Count; i++)
		{
			int place = i;
			KeyValuePair<int, int> each = ranked[i];
			Func<string, string> line = petName => "#" + (place + 1) + " " + petName + " - " + each.Value;
			lines[place] = line(each.Key.ToString());
			DBPetMgr.Instance.GetOnePet(each.Key, false, pet =>
			{
				lines[place] = line(pet == null ? each.Key.ToString() : pet.Name);
				RankText.text = string.Join("\n", lines);
			});
		}
		RankText.text = string.Join("\n", lines);
	}
}
