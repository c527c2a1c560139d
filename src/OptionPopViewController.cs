/*
 * Shows a popup of option buttons for an OptionScene received through PassDownObject, as either a
 * pet options panel or a trade confirmation panel. PassDownObject stores the scene info and calls
 * SetUpUI, which reloads the CollectionView; the view then asks the ICollectionViewDelegate
 * methods here for the cell count, sizes and views. Clicking a cell closes the panel and calls the
 * matching callback from the scene's ButtonPair dictionary. Closing fades the background, slides
 * the panel out and unloads the scene when the tween ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UI;


public class OptionPopViewController : ViewController, ICollectionViewDelegate
{
	#region Inspector
	private OptionScene CurrentSceneInfo;
	[Header("ForAnimaition")]
	public Animation BackGroundAnimation;
	public Transform ShowPosition;
	public Transform HidePostion;
	public GameObject PopUpPanel;
	public GameObject InnerPanel;

	[Header("PetOption")]
	public OptionPetView PetView;

	[Header("TradeVIew")]
	public OptionTradeView TradeView;
	
	[Header("Button")]
	public Button ButtonCancel;
	public CollectionView view;
	public List<CollectionViewCell> cellViewPrefabs;
	public ColorScriptableObj AllColor;
	#endregion

	#region Property
	private List<UI.eOptionButton> KeyOrder { get { return CurrentSceneInfo.KeyOrder; } }
	/// <summary>
	/// Gives null until an OptionScene is received, which GetNumberOfCells turns into zero cells.
	/// </summary>
	private Dictionary<eOptionButton, System.Action<object>> AllButton { get { return CurrentSceneInfo != null ? CurrentSceneInfo.ButtonPair : null; } }
	private PetInfo PetInfo { get { return CurrentSceneInfo.PetInfo; } }
	private OptionSceneType OptionType { get { return CurrentSceneInfo.SceneType; } }
	private eOptionButton ResponseTradeType { get { return CurrentSceneInfo.ResponseTradeType; } }
	#endregion

	#region Unity Life Cycle
	public override void PassDownObject(System.Object[] receiveObjects)
	{
		if (receiveObjects.Length == 0)
			UnloadSelfScene();

		// Each OptionScene in the array is applied in turn, so the last one wins. A null entry
		// starts the unload, but the loop keeps going past it.
		for (int i = 0; i < receiveObjects.Length; i++)
		{
			if (receiveObjects[i] == null)
				UnloadSelfScene();

			if (receiveObjects[i] is OptionScene)
			{
				CurrentSceneInfo = (OptionScene)receiveObjects[i];
				SetUpUI();
			}
		}
	}

	void Start()
	{
		view.Delegate = this;

		ButtonCancel.onClick.AddListener(ClosePanel);
	}
	#endregion

	#region Main

	/// <summary>
	/// Sets up the user interface.
	/// </summary>
	private void SetUpUI()
	{
		view.ReloadData();
		// The slide-in and layout rebuild run one frame later, through WaitFor1Frame.
		StartCoroutine(WaitFor1Frame());

		Action ShowingPetzView = () =>
		{
			PetView.gameObject.SetActive(true);
			PetView.Title.text = PetInfo.Name;
			// An empty name gives "What would you like to do with no name?".
			PetView.Description.text = string.Format("What would you like to do with {0}?", PetInfo.Name != string.Empty ? PetInfo.Name : "no name");
		};

		Action ShowingTradeView = () =>
		{
			TradeView.gameObject.SetActive(true);
			// Any other ResponseTradeType leaves the title, text and colour as they were.
			if (ResponseTradeType == eOptionButton.TradeAccept)
			{
				TradeView.Title.text = "Accept Trade";
				TradeView.Description.text = string.Format("Are you sure you want to accept this trade?");
				TradeView.TradeTypeImage.color = AllColor.TradeAccept;
			}
			else if (ResponseTradeType == eOptionButton.TradeSend)
			{
				TradeView.Title.text = "Send Trade";
				TradeView.Description.text = string.Format("Are you sure you want to send this trade?");
				TradeView.TradeTypeImage.color = AllColor.TradeSend;
			}
			else if (ResponseTradeType == eOptionButton.TradeCancel)
			{
				TradeView.Title.text = "Cancel Trade";
				TradeView.Description.text = string.Format("Are you sure you want to cancel this trade?");
				TradeView.TradeTypeImage.color = AllColor.TradeCancel;
			}
		};

		if (OptionType == OptionSceneType.PetOption)
			ShowingPetzView();
		else if (OptionType == OptionSceneType.TradeConfirm)
			ShowingTradeView();

	}

	private void InvokeButtonCallback(eOptionButton buttonType)
	{
		switch (buttonType)
		{
			case eOptionButton.TradeSend:
			case eOptionButton.TradeAccept:
			case eOptionButton.TradeCancel:
				// Trade buttons pass the typed trade message to their callback, while other
				// buttons pass null. A key missing from AllButton throws KeyNotFoundException.
				object param = TradeView.TradeMessage.text;
				AllButton[buttonType].Invoke(param);
				break;
			default:
				AllButton[buttonType].Invoke(null);
				break;
		}
	}

	CollectionViewCell GetCell(int dataIndex)
	{
		// Every index uses the first prefab, so all cells share one size rule.
		return cellViewPrefabs[0];
	}

	//Required Interface to set up the each cell size.
	float ICollectionViewDelegate.GetCellViewSize(CollectionView view, int dataIndex)
	{
		var cell = GetCell(dataIndex);

		if (view.layoutDirection == global::CollectionView.LayoutDirectionEnum.Horizontal)
		{
			//Subtract top and bottom padding from the view rect height to get the content height in horizontal orientation.
			float contentHeightOnViewport = view.LayoutGroup.GetComponent<RectTransform>().rect.height - view.LayoutGroup.padding.top - view.LayoutGroup.padding.bottom;
			// A fixed width wins when it is set. Otherwise the width follows the content height,
			// so a height of 100 with an aspectRatio of 2 gives 200.
			return cell.width > float.Epsilon ? cell.width : contentHeightOnViewport * cell.aspectRatio;
		}
		else
		{
			//Subtract left and right padding from the view rect width to get the content width in vertical orientation.
			float contentWidthOnViewPort = view.LayoutGroup.GetComponent<RectTransform>().rect.width - view.LayoutGroup.padding.left- view.LayoutGroup.padding.right;
			// With no fixed height, a content width of 300 and an aspectRatio of 1.5 give a height
			// of 200.
			return cell.height > float.Epsilon ? cell.height : contentWidthOnViewPort / cell.aspectRatio;
		}
	}

	//Required Interface to set up the number of cells.
	int ICollectionViewDelegate.GetNumberOfCells(CollectionView view)
	{
		if (AllButton == null)
			return 0;

		// The count comes from the dictionary, but cells are keyed by index through KeyOrder, so
		// KeyOrder needs at least this many entries.
		return AllButton.Count;
	}

	//Required Interface to set up each cell with data.
	CollectionViewCell ICollectionViewDelegate.GetCellView(CollectionView view, int dataIndex)
	{
		var cell = view.GetCellView(GetCell(dataIndex));
		cell.gameObject.SetActive(true);
		var cellViewComponent = cell.GetComponent<OptionButtonView>();
		if (cellViewComponent == null)
			cellViewComponent = cell.gameObject.AddComponent<OptionButtonView>();

		var buttonKey = KeyOrder[dataIndex];

		// buttonKey is a fresh local for each call, so each cell's listener keeps its own key. The
		// panel starts closing before the callback runs.
		cellViewComponent.SetListener(()=> {
			ClosePanel();
			InvokeButtonCallback(buttonKey);
		});

		cellViewComponent.SetButton(buttonKey);

		return cell;
	}
	#endregion

	#region Animation
	IEnumerator WaitFor1Frame()
	{
		yield return null;
		// Slides the panel to ShowPosition over one second.
		iTween.MoveTo(PopUpPanel, ShowPosition.position, 1);
		LayoutRebuilder.ForceRebuildLayoutImmediate(InnerPanel.transform as RectTransform);
	}

	void ClosePanel()
	{
		BackGroundAnimation.Play("FadeOut");
		// When the half-second move ends, iTween calls the method named "UnloadSelfScene" on this
		// object, so that string must match the method's name.
		iTween.MoveTo(PopUpPanel, iTween.Hash("position", HidePostion.position, "time",0.5f, "oncomplete", "UnloadSelfScene", "oncompletetarget", this.gameObject));
	}
	#endregion
}
