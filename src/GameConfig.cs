using UnityEngine;

// Stores the key that unlocks all the pet colors
public class GameConfig {
	/// <summary>
	/// Static and not readonly, so any code can change the key at runtime.
	/// </summary>
	public static string freePaletteKey = "000PaletteFree";
}
