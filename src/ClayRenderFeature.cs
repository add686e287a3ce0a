using UnityEngine;

/// <summary>
/// Draws the UI's elements; the layout only asks it for text sizes.
/// </summary>
public class ClayRenderFeature
{
	/// <summary>
	/// The width is the sum of the font's character advances at the text's size, the height one
	/// line of that size.
	/// </summary>
	public static Vector2 MeasureText(string text, TextSettings settings)
	{
		var font = ClayUI.instance.fonts[settings.fontId];
		font.RequestCharactersInTexture(text, settings.fontSize);

		float width = 0f;
		foreach (var c in text)
		{
			if (font.GetCharacterInfo(c, out var info, settings.fontSize))
			{
				width += info.advance;
			}
		}
		return new Vector2(width, settings.fontSize);
	}
}
