using System;
using System.Collections.Generic;
using UI;

/// <summary>
/// The game's scenes, loaded by these names.
/// </summary>
public enum eScene
{
	Settings,
	Shop_Popup,
	PetClothing_Popup,
	ClothesCloset,
	PetPage,
	PetBrowser,
}

/// <summary>
/// What a scene is opened with; handed to its ViewController through PassDownObject.
/// </summary>
public class SceneInfo
{
}

/// <summary>
/// A piece of loading that a LoadingScene waits for.
/// </summary>
public interface ILoadingContract
{
}

public class HomeScene : SceneInfo
{
}

public enum OptionSceneType
{
	PetOption,
	TradeConfirm,
}

/// <summary>
/// The option popup's buttons, in order, and what each does.
/// </summary>
public class OptionScene : SceneInfo
{
	public List<eOptionButton> KeyOrder = new List<eOptionButton>();
	public Dictionary<eOptionButton, Action<object>> ButtonPair = new Dictionary<eOptionButton, Action<object>>();
	public OptionSceneType SceneType;
	public eOptionButton ResponseTradeType;
	public PetInfo PetInfo;
}

namespace UI
{
	public enum eOptionButton
	{
		Delete,
		EditPet,
		TradeAccept,
		TradeSend,
		TradeCancel,
	}
}
