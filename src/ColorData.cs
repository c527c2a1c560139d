/*
 * Holds a designer-edited palette of UI colours as a ScriptableObject asset, created from the
 * GameData/Color asset menu, plus a serializable name-and-colour pair used for named entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorData", menuName = "GameData/Color", order = 1)]
public class ColorScriptableObj : ScriptableObject
{
	[Space(10)]
	public Color ButtonDisableColor;
	public Color ButtonEnableColor;
	[Space(10)]
	public Color Contest1;
	public Color Contest2;
	public Color Contest3;
	public Color Contest4;
	[Space(10)]
	public ColorPair FriendsStatue;
	public List<ColorPair> Colors = new List<ColorPair>();
	/// <summary>
	/// new Color() sets every channel, alpha included, to zero, so these start fully transparent
	/// until set in the inspector.
	/// </summary>
	public Color TradeAccept = new Color();
	public Color TradeCancel = new Color();
	public Color TradeSend = new Color();
	[Space(10)]
	public Color NotiToggleSelectedText = new Color();
	public Color NotiToggleNotSelectedText = new Color();
}

[Serializable]
public class ColorPair
{
	public string Name;
	/// <summary>
	/// Defaults to opaque white so a newly added entry is visible.
	/// </summary>
	public Color Color = Color.white;
}
