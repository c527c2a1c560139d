using System;
using System.Collections.Generic;

/// <summary>
/// The pixels of one draft that use one palette, as stored under
/// user-palettes/&lt;uid&gt;/&lt;paletteKey&gt;/drafts/&lt;draftKey&gt;/pixels.
/// </summary>
[Serializable]
public class UserPaletteDraftPixels
{
	public string draftKey;
	public string paletteKey;
	public List<string> pixels = new List<string>();

	/// <summary>
	/// The pixels joined with ';', the stored form.
	/// </summary>
	public string EncodeStr()
	{
		return string.Join(";", pixels);
	}
}
