using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

// Used to work with the pet customization tools
// Machines the undo and redo actions for the pet customization tools
public class EditorContext : MonoBehaviour {
	public Color32 currentColor;
	public Color32 selectedColor;

	// The tool chosen in the editor's tool bar (string.Empty until one is chosen) and its toggle
	public string selectedToolType = string.Empty;
	public Toggle selectedToolToggle;
	// The draft being edited
	public UserDraftDict userDraftDict;

    // Keeps track of the types of pixels that were recently customized
	public LinkedList<TexturePixelActionList> undos = new LinkedList<TexturePixelActionList>(); 
	/// <summary>
	/// Each entry is one edit; the last node is the newest, and undo and redo move entries between
	/// the ends of the two lists.
	/// </summary>
	public LinkedList<TexturePixelActionList> redos = new LinkedList<TexturePixelActionList>();
}

/// <summary>
/// A single pixel write; shadow pixels use x offset by 256.
/// </summary>
[System.Serializable]
// Stores a single pixel color change
public class TexturePixelAction {
    // The coordinates of the pixel
    public int x;
    public int y;
    // The color of the pixel
    public Color c;
}

/// <summary>
/// Both lists cover the same pixels: one holds colors before the edit, the other after.
/// </summary>
[System.Serializable]
// Stores the the pet pixels undo and redo actions
// Used to store and keep track of the pet pixels
public class TexturePixelActionList {
    // Pixels list to undo
    public List<TexturePixelAction> undoActions = new List<TexturePixelAction>();
    // Pixels list to redo
    public List<TexturePixelAction> redoActions = new List<TexturePixelAction>();
}
