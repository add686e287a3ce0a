using Clay_cs;
using UnityEngine;

/// <summary>
/// How a text is drawn. Size and Col return changed copies, so defaults can be adjusted inline.
/// </summary>
public struct TextSettings
{
	public ushort fontId;
	public ushort fontSize;
	public Color color;
	public float wobbleAmplitude;
	public float wobbleSpeed;
	public TextAnchor anchor;

	public static TextSettings Default()
	{
		return new TextSettings { fontSize = 32, color = Color.white, anchor = TextAnchor.MiddleLeft };
	}

	public static TextSettings DefaultSmall()
	{
		return Default().Size(20);
	}

	public TextSettings Size(ushort size)
	{
		var s = this;
		s.fontSize = size;
		return s;
	}

	public TextSettings Col(Color col)
	{
		var s = this;
		s.color = col;
		return s;
	}

	/// <summary>
	/// Clay's text config carries no wobble or anchor, so those stay at zero.
	/// </summary>
	public static TextSettings FromConfig(Clay_TextElementConfig config)
	{
		return new TextSettings { fontId = config.fontId, fontSize = config.fontSize, color = ClayUI.ToUnityColor(config.textColor) };
	}
}
