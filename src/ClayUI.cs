/*
 * Builds immediate-mode UI elements for the Clay layout library through a fluent Box builder, with
 * the small data types that go with it. A Box opens a Clay element when constructed, and its
 * setters edit a local declaration. Build picks a background from the disabled, active and hover
 * state and configures the element. Disposing the returned ElemHandle closes the element, so
 * elements nest through using blocks. BuildClickable also reads press and click state through
 * BoxData, which asks ClayUI for selection, activity and performed state; InputState tracks one
 * input action across frames, and DefaultColors holds the colours the presets read.
 */
using System;
using Clay_cs;
using Unity.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public static class ColorHelper
{
	/// <summary>
	/// True only when all four channels are exactly zero, so a default(Clay_Color) counts as unset;
	/// Build relies on this to skip hover or active colours that were never given.
	/// </summary>
	public static bool IsZero(this Clay_Color col)
	{
		if (col.r == 0f && col.g == 0f && col.b == 0f)
		{
			return col.a == 0f;
		}
		return false;
	}
}
public class Box : IDisposable
{
	public Clay_ElementDeclaration data;

	public Clay_Color hoverColor;

	public Clay_Color activeColor;

	public Clay_Color disabledColor;

	/// <summary>
	/// Build throws unless this is true; the string constructor is the only shown code that sets
	/// it.
	/// </summary>
	public bool isInitialized;

	/// <summary>
	/// Opens the Clay element at once, so it stays open until the handle from Build, or Dispose,
	/// closes it; the defaults grow on both axes, have a transparent background and a corner radius
	/// of 5.
	/// </summary>
	public Box(string id)
	{
		isInitialized = true;
		Clay.OpenElement();
		data = new Clay_ElementDeclaration
		{
			id = Clay.IdLocal(id),
			layout = new Clay_LayoutConfig
			{
				sizing = new Clay_Sizing
				{
					width = Clay_SizingAxis.Grow(),
					height = Clay_SizingAxis.Grow()
				}
			}
		};
		data.backgroundColor = default(Clay_Color);
		hoverColor = default(Clay_Color);
		activeColor = default(Clay_Color);
		disabledColor = new Clay_Color(30f, 30f, 30f, 255f);
		Radius(5f);
	}

	public Box Fit(Vector2 min = default(Vector2), Vector2 max = default(Vector2))
	{
		data.layout.sizing.width = Clay_SizingAxis.Fit(min.x, max.x);
		data.layout.sizing.height = Clay_SizingAxis.Fit(min.y, max.y);
		return this;
	}

	public Box Sizing(Clay_SizingAxis w, Clay_SizingAxis h)
	{
		data.layout.sizing.width = w;
		data.layout.sizing.height = h;
		return this;
	}

	public Box GrowX()
	{
		data.layout.sizing.width = Clay_SizingAxis.Grow();
		data.layout.sizing.height = Clay_SizingAxis.Fit(0f, 0f);
		return this;
	}

	public Box GrowY()
	{
		data.layout.sizing.width = Clay_SizingAxis.Fit(0f, 0f);
		data.layout.sizing.height = Clay_SizingAxis.Grow();
		return this;
	}

	public Box SizeFix(float x, float y)
	{
		data.layout.sizing.width = Clay_SizingAxis.Fixed(x);
		data.layout.sizing.height = Clay_SizingAxis.Fixed(y);
		return this;
	}

	/// <summary>
	/// Attaches the box to its parent at the given anchor points, shifted by x and y, and lets
	/// pointer input pass through it.
	/// </summary>
	public Box Floating(Clay_FloatingAttachPointType attachParent, Clay_FloatingAttachPointType attachElement, float x = 0f, float y = 0f)
	{
		data.floating.attachPoints.parent = attachParent;
		data.floating.attachPoints.element = attachElement;
		data.floating.attachTo = Clay_FloatingAttachToElement.CLAY_ATTACH_TO_PARENT;
		data.floating.offset.x = x;
		data.floating.offset.y = y;
		data.floating.pointerCaptureMode = Clay_PointerCaptureMode.CLAY_POINTER_CAPTURE_MODE_PASSTHROUGH;
		return this;
	}

	public Box FloatingCenter(float x = 0f, float y = 0f)
	{
		return Floating(Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_CENTER_CENTER, Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_CENTER_CENTER, x, y);
	}

	public Box Radius(float r)
	{
		data.cornerRadius.topLeft = r;
		data.cornerRadius.topRight = r;
		data.cornerRadius.bottomLeft = r;
		data.cornerRadius.bottomRight = r;
		return this;
	}

	public Box Padding(ushort p)
	{
		data.layout.padding.bottom = p;
		data.layout.padding.left = p;
		data.layout.padding.right = p;
		data.layout.padding.top = p;
		return this;
	}

	/// <summary>
	/// Parameters run bottom, left, right, top, not the usual top-first order.
	/// </summary>
	public Box Padding(ushort b, ushort l, ushort r, ushort t)
	{
		data.layout.padding.bottom = b;
		data.layout.padding.left = l;
		data.layout.padding.right = r;
		data.layout.padding.top = t;
		return this;
	}

	public Box Padding(Clay_Padding padding)
	{
		data.layout.padding = padding;
		return this;
	}

	public Box BackgroundColor(Color c)
	{
		data.backgroundColor = ClayUI.ToClayColor(c);
		return this;
	}

	public Box ChildAlign(Clay_LayoutAlignmentX x, Clay_LayoutAlignmentY y)
	{
		data.layout.childAlignment.x = x;
		data.layout.childAlignment.y = y;
		return this;
	}

	public Box ChildAlignCenter()
	{
		data.layout.childAlignment.x = Clay_LayoutAlignmentX.CLAY_ALIGN_X_CENTER;
		data.layout.childAlignment.y = Clay_LayoutAlignmentY.CLAY_ALIGN_Y_CENTER;
		return this;
	}

	public Box Direction(Clay_LayoutDirection direction)
	{
		data.layout.layoutDirection = direction;
		return this;
	}

	public Box DirectionVertical()
	{
		data.layout.layoutDirection = Clay_LayoutDirection.CLAY_TOP_TO_BOTTOM;
		return this;
	}

	public Box DirectionHorizontal()
	{
		data.layout.layoutDirection = Clay_LayoutDirection.CLAY_LEFT_TO_RIGHT;
		return this;
	}

	public Box Border(ushort thickness, Color col)
	{
		data.border.width.bottom = thickness;
		data.border.width.left = thickness;
		data.border.width.right = thickness;
		data.border.width.top = thickness;
		data.border.color = ClayUI.ToClayColor(col);
		return this;
	}

	public Box HoverColors(Color hover, Color active)
	{
		hoverColor = ClayUI.ToClayColor(hover);
		activeColor = ClayUI.ToClayColor(active);
		return this;
	}

	/// <summary>
	/// ORs bit 1 into the pointer-sized userData and keeps any bits already set.
	/// </summary>
	public unsafe Box Selectable()
	{
		data.userData = (void*)(nint)((int)data.userData | 1);
		return this;
	}

	/// <summary>
	/// With setFlag, bit 2 is set before the button styling, and Selectable then adds bit 1, so
	/// userData that starts with no flags ends as 3.
	/// </summary>
	public unsafe Box TextField(bool setFlag = true)
	{
		if (setFlag)
		{
			data.userData = (void*)(nint)((int)data.userData | 2);
		}
		BackgroundColor(ClayUI.Defaults().buttonBGDefault);
		HoverColors(ClayUI.Defaults().buttonBGHover, ClayUI.Defaults().buttonBGActive);
		Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fit(10f, float.MaxValue));
		ChildAlignCenter();
		Selectable();
		Border(1, ClayUI.Defaults().buttonBorder);
		return this;
	}

	public Box Gap(ushort gap)
	{
		data.layout.childGap = gap;
		return this;
	}

	public unsafe Box Image(ushort imageID)
	{
		ImageData imageData = default(ImageData);
		// The id is stored one higher, so imageID 0 is stored as 1 and imageID 4 as 5.
		imageData.imageID = (ushort)(imageID + 1);
		data.image.imageData = imageData.ptr;
		return this;
	}

	public Box DefaultButton()
	{
		BackgroundColor(ClayUI.Defaults().buttonBGDefault);
		HoverColors(ClayUI.Defaults().buttonBGHover, ClayUI.Defaults().buttonBGActive);
		Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fit(10f, float.MaxValue));
		ChildAlignCenter();
		Selectable();
		Border(1, ClayUI.Defaults().buttonBorder);
		return this;
	}

	public ElemHandle Build()
	{
		if (!isInitialized)
		{
			throw new Exception("You called the wrong box constructor!");
		}
		bool isHovered = Clay.IsPointerOver(data.id);
		// A positive disabled count on ClayUI gives every box disabledColor, ahead of any active
		// or hover state; with no ClayUI instance the count reads as 0.
		if ((ClayUI.instance?.disabled ?? 0) > 0)
		{
			data.backgroundColor = disabledColor;
		}
		else if (ClayUI.IsActive(isHovered, data.id.id) && !activeColor.IsZero())
		{
			// Active state beats hover only when an active colour was set; otherwise the hover
			// branch below is tried.
			data.backgroundColor = activeColor;
		}
		else if (isHovered || ClayUI.IsSelected(isHovered, data.id.id))
		{
			// A hovered or selected box takes hoverColor unless it is unset, in which case the
			// base background stays.
			if (!hoverColor.IsZero())
			{
				data.backgroundColor = hoverColor;
			}
		}
		// Configures the element opened in the constructor; the returned handle holds no state and
		// only closes the currently open element when disposed.
		Clay.ConfigureOpenElement(data);
		return default(ElemHandle);
	}

	public void Dispose()
	{
		// A box used in a using block without Build is configured and closed here.
		Build().Dispose();
	}

	/// <summary>
	/// Called while the element is still open, so Clay.IsHovered refers to this box. A press or a
	/// click makes this box the selected one on ClayUI, and only a click also fires onNav. The
	/// caller must still dispose the returned handle.
	/// </summary>
	public (ElemHandle handle, BoxData btnData) BuildClickable()
	{
		ElemHandle item = Build();
		BoxData boxData = new BoxData();
		boxData.Fill(Clay.IsHovered(), data.id.id);
		if (boxData.isDown || boxData.wasClicked)
		{
			if (ClayUI.instance != null)
			{
				ClayUI.instance.selectedID = data.id.id;
				if (boxData.wasClicked)
				{
					ClayUI.instance.onNav?.Invoke();
				}
			}
		}
		return (handle: item, btnData: boxData);
	}
}

public struct ElemHandle : IDisposable
{
	public void Dispose()
	{
		// Closes whatever element is open at that moment, so handles must be disposed in the
		// reverse order of opening.
		Clay.CloseElement();
	}
}

public class BoxData
{
	public bool isSelected;

	public bool isDown;

	public bool wasClicked;

	public void Fill(bool isHovered, uint id)
	{
		// A null ClayUI instance or a nonzero disabled count leaves all three flags false.
		if (ClayUI.instance?.disabled == 0)
		{
			isSelected = ClayUI.IsSelected(isHovered, id);
			isDown = ClayUI.IsActive(isHovered, id);
			wasClicked = ClayUI.WasPerformed(isHovered, id);
		}
	}

}
public struct ClayCtx
{
	public unsafe Clay_Context* ctx;

	public unsafe bool IsInitialized => ctx != null;

	/// <summary>
	/// Clears Clay's current context globally, not just this struct's pointer, and IsInitialized
	/// reads false afterwards.
	/// </summary>
	public unsafe void Dispose()
	{
		Clay.SetCurrentContext(null);
		ctx = null;
	}
}
public class UIElementData
{
	public Clay_RenderCommandType commandType;

	public string text = "";

	public TextSettings textSettings = TextSettings.Default();

	public UIGPUData gpu;

	public ImageData imageData;

	public Rect clipBounds;
}
public struct InputState
{
	public InputAction action;

	public bool downThisFrame;

	public bool downLastFrame;

	/// <summary>
	/// Call once per frame before reading the state; a null action counts as released.
	/// </summary>
	public void NewFrame()
	{
		downLastFrame = downThisFrame;
		downThisFrame = action?.IsPressed() ?? false;
	}

	public bool PerformedThisFrame()
	{
		// True on the frame of release: held in frames 1 to 3 and released in frame 4 gives true
		// only in frame 4.
		return !downThisFrame && downLastFrame;
	}
}
/// <summary>
/// Serializable so Unity can store it in inspector fields; the button and text-field presets read
/// it through ClayUI.Defaults().
/// </summary>
[Serializable]
public class DefaultColors
{
	public Color buttonBGDefault;

	public Color buttonBGHover;

	public Color buttonBGActive;

	public Color buttonBorder;

	public Color panelBackground;
}
