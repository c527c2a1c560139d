/*
 * Holds rectangles by string name in one dictionary, starting empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteData {
	public Dictionary<string,Rect> AllRect = new Dictionary<string,Rect>();

	public SpriteData () {
	}
}
