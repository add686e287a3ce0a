using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// One UI element as the UI shader draws it, in screen pixels with a top-left origin.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UIGPUData
{
	public Vector2 pos;
	public Vector2 size;
	public Vector4 color;
	public Vector4 borderColor;
	public Vector4 borderSize;
	public Vector4 borderRadius;
	public UIGPUFlags flags;
}

[Flags]
public enum UIGPUFlags : uint
{
	IS_IMAGE = 1,
}

public struct UIGPUCustomTextData
{
	public float wobble;
	public float wobbleSpeed;
}

/// <summary>
/// The image id and Clay's image pointer share their bytes; Box.Image stores the id plus one so
/// that a null pointer means no image.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public unsafe struct ImageData
{
	[FieldOffset(0)]
	public ushort imageID;

	[FieldOffset(0)]
	public void* ptr;
}

/// <summary>
/// Bits that Box keeps in Clay's userData.
/// </summary>
[Flags]
public enum CustomBoxFlags
{
	SELECTABLE = 1,
	TEXTFIELD = 2,
}

/// <summary>
/// A value type: ClayUI writes it back into its dictionary after each change.
/// </summary>
public struct TextFieldData
{
	public string content;
	public bool isSelected;
	public bool isBeingEdited;
	public TextSettings settings;
	public Rect lastBounds;
}

public struct DropdownOption<T>
{
	public string text;
	public T value;
}
