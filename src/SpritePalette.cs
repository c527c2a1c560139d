/*
 * Holds a public list of palette strings; Start and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpritePalette : MonoBehaviour
{
    public List<string> pixelPalettes = new List<string>();

	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
