// Stand-in for the Clay UI layout library's C# bindings (Clay_cs), written from the calls that the
// game makes. A small working layout: the element tree of a frame, sizing (fixed, fit, grow,
// percent), padding, gaps, alignment and floating elements, render commands in tree order, ids,
// pointer queries against the last finished layout, and a plain debug view. No scrolling,
// clipping or text wrapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Clay_cs
{
    public struct Clay_Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Clay_Color(float r, float g, float b, float a = 255f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Clay_Dimensions
    {
        public float width;
        public float height;

        public Clay_Dimensions(float width, float height) { this.width = width; this.height = height; }
    }

    public struct Clay_Vector2
    {
        public float x;
        public float y;
    }

    public struct Clay_BoundingBox
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    public struct Clay_ElementId
    {
        public uint id;
    }

    public struct Clay_ElementData
    {
        public Clay_BoundingBox boundingBox;
        public bool found;
    }

    public enum Clay__SizingType { CLAY__SIZING_TYPE_FIT, CLAY__SIZING_TYPE_GROW, CLAY__SIZING_TYPE_PERCENT, CLAY__SIZING_TYPE_FIXED }

    /// <summary>
    /// A max of 0 means no max.
    /// </summary>
    public struct Clay_SizingAxis
    {
        public Clay__SizingType type;
        public float min;
        public float max;
        public float percent;

        public static Clay_SizingAxis Fit(float minSize = 0f, float maxSize = 0f) => new Clay_SizingAxis { type = Clay__SizingType.CLAY__SIZING_TYPE_FIT, min = minSize, max = maxSize };
        public static Clay_SizingAxis Grow(float minSize = 0f, float maxSize = 0f) => new Clay_SizingAxis { type = Clay__SizingType.CLAY__SIZING_TYPE_GROW, min = minSize, max = maxSize };
        public static Clay_SizingAxis Fixed(float size) => new Clay_SizingAxis { type = Clay__SizingType.CLAY__SIZING_TYPE_FIXED, min = size, max = size };
        public static Clay_SizingAxis Percent(float percent) => new Clay_SizingAxis { type = Clay__SizingType.CLAY__SIZING_TYPE_PERCENT, percent = percent };
    }

    public struct Clay_Sizing
    {
        public Clay_SizingAxis width;
        public Clay_SizingAxis height;
    }

    public struct Clay_Padding
    {
        public ushort left;
        public ushort right;
        public ushort top;
        public ushort bottom;
    }

    public enum Clay_LayoutAlignmentX { CLAY_ALIGN_X_LEFT, CLAY_ALIGN_X_RIGHT, CLAY_ALIGN_X_CENTER, Left = 0, Right = 1, CenterX = 2 }

    public enum Clay_LayoutAlignmentY { CLAY_ALIGN_Y_TOP, CLAY_ALIGN_Y_BOTTOM, CLAY_ALIGN_Y_CENTER, Top = 0, CenterY = 2 }

    public struct Clay_ChildAlignment
    {
        public Clay_LayoutAlignmentX x;
        public Clay_LayoutAlignmentY y;
    }

    public enum Clay_LayoutDirection { CLAY_LEFT_TO_RIGHT, CLAY_TOP_TO_BOTTOM }

    public struct Clay_LayoutConfig
    {
        public Clay_Sizing sizing;
        public Clay_Padding padding;
        public ushort childGap;
        public Clay_ChildAlignment childAlignment;
        public Clay_LayoutDirection layoutDirection;
    }

    public struct Clay_CornerRadius
    {
        public float topLeft;
        public float topRight;
        public float bottomLeft;
        public float bottomRight;
    }

    public enum Clay_FloatingAttachPointType
    {
        CLAY_ATTACH_POINT_LEFT_TOP, CLAY_ATTACH_POINT_LEFT_CENTER, CLAY_ATTACH_POINT_LEFT_BOTTOM,
        CLAY_ATTACH_POINT_CENTER_TOP, CLAY_ATTACH_POINT_CENTER_CENTER, CLAY_ATTACH_POINT_CENTER_BOTTOM,
        CLAY_ATTACH_POINT_RIGHT_TOP, CLAY_ATTACH_POINT_RIGHT_CENTER, CLAY_ATTACH_POINT_RIGHT_BOTTOM,
        LeftTop = 0, CenterTop = 3, RightBottom = 8,
    }

    public struct Clay_FloatingAttachPoints
    {
        public Clay_FloatingAttachPointType element;
        public Clay_FloatingAttachPointType parent;
    }

    public enum Clay_FloatingAttachToElement { CLAY_ATTACH_TO_NONE, CLAY_ATTACH_TO_PARENT }

    public enum Clay_PointerCaptureMode { CLAY_POINTER_CAPTURE_MODE_CAPTURE, CLAY_POINTER_CAPTURE_MODE_PASSTHROUGH }

    public struct Clay_FloatingElementConfig
    {
        public Clay_Vector2 offset;
        public Clay_FloatingAttachPoints attachPoints;
        public Clay_FloatingAttachToElement attachTo;
        public Clay_PointerCaptureMode pointerCaptureMode;
    }

    public struct Clay_BorderWidth
    {
        public ushort left;
        public ushort right;
        public ushort top;
        public ushort bottom;
    }

    public struct Clay_BorderElementConfig
    {
        public Clay_Color color;
        public Clay_BorderWidth width;
    }

    public unsafe struct Clay_ImageElementConfig
    {
        public void* imageData;
    }

    public unsafe struct Clay_ElementDeclaration
    {
        public Clay_ElementId id;
        public Clay_LayoutConfig layout;
        public Clay_Color backgroundColor;
        public Clay_CornerRadius cornerRadius;
        public Clay_ImageElementConfig image;
        public Clay_FloatingElementConfig floating;
        public Clay_BorderElementConfig border;
        public void* userData;
    }

    public struct Clay_TextElementConfig
    {
        public Clay_Color textColor;
        public ushort fontId;
        public ushort fontSize;
    }

    /// <summary>
    /// UTF-8 bytes that stay valid until the next BeginLayout.
    /// </summary>
    public unsafe struct Clay_StringSlice
    {
        public int length;
        public byte* chars;

        public string ToCSharpString() => length == 0 ? "" : Encoding.UTF8.GetString(chars, length);
    }

    public struct Clay_ErrorData
    {
        public Clay_StringSlice errorText;
    }

    public enum Clay_RenderCommandType
    {
        CLAY_RENDER_COMMAND_TYPE_NONE,
        CLAY_RENDER_COMMAND_TYPE_RECTANGLE,
        CLAY_RENDER_COMMAND_TYPE_BORDER,
        CLAY_RENDER_COMMAND_TYPE_TEXT,
        CLAY_RENDER_COMMAND_TYPE_IMAGE,
        CLAY_RENDER_COMMAND_TYPE_SCISSOR_START,
        CLAY_RENDER_COMMAND_TYPE_SCISSOR_END,
    }

    public struct Clay_RectangleRenderData
    {
        public Clay_Color backgroundColor;
        public Clay_CornerRadius cornerRadius;
    }

    public struct Clay_BorderRenderData
    {
        public Clay_Color color;
        public Clay_CornerRadius cornerRadius;
        public Clay_BorderWidth width;
    }

    public struct Clay_TextRenderData
    {
        public Clay_StringSlice stringContents;
        public Clay_Color textColor;
        public ushort fontId;
        public ushort fontSize;
    }

    public unsafe struct Clay_ImageRenderData
    {
        public Clay_CornerRadius cornerRadius;
        public void* imageData;
    }

    public struct Clay_RenderData
    {
        public Clay_RectangleRenderData rectangle;
        public Clay_BorderRenderData border;
        public Clay_TextRenderData text;
        public Clay_ImageRenderData image;
    }

    public unsafe struct Clay_RenderCommand
    {
        public Clay_BoundingBox boundingBox;
        public Clay_RenderData renderData;
        public void* userData;
        public uint id;
        public Clay_RenderCommandType commandType;
    }

    public unsafe struct Clay_RenderCommandArray
    {
        public int length;
        public Clay_RenderCommand* internalArray;
    }

    public struct Clay_Context { }

    public struct ClayArenaHandle : IDisposable
    {
        public void Dispose() { }
    }

    public delegate void ClayErrorDelegate(Clay_ErrorData errorData);

    public unsafe delegate Clay_Dimensions ClayMeasureTextDelegate(Clay_StringSlice text, Clay_TextElementConfig* config, void* userData);

    public static unsafe class Clay
    {
        sealed class Element
        {
            public Clay_ElementDeclaration decl;
            public Element parent;
            public readonly List<Element> children = new List<Element>();
            public byte[] text;
            public int textLength;
            public Clay_TextElementConfig textConfig;
            public float x, y, width, height;

            public bool IsText => text != null;
            public bool IsFloating => !IsText && decl.floating.attachTo != Clay_FloatingAttachToElement.CLAY_ATTACH_TO_NONE;
            public IEnumerable<Element> Flow => children.Where(c => !c.IsFloating);
        }

        static readonly List<Element> open = new List<Element>();
        static readonly List<byte[]> pinned = new List<byte[]>();
        static Dictionary<uint, Clay_BoundingBox> lastLayout = new Dictionary<uint, Clay_BoundingBox>();
        static Clay_RenderCommand[] commands = new Clay_RenderCommand[0];
        static Clay_Context* context;
        static Clay_Dimensions dimensions;
        static System.Numerics.Vector2 pointer;
        static ClayMeasureTextDelegate measureText;
        static ClayErrorDelegate errorHandler;
        static bool debugMode;
        static readonly Dictionary<uint, string> names = new Dictionary<uint, string>();

        /// <summary>
        /// This is a fixed 1 MiB, where Clay computes the size from its element limits.
        /// </summary>
        public static uint MinMemorySize() => 1024 * 1024;

        /// <summary>
        /// The capacity is ignored and no memory is reserved, unlike Clay, which lays out its state
        /// in the arena it is given.
        /// </summary>
        public static ClayArenaHandle CreateArena(uint capacity) => new ClayArenaHandle();

        public static Clay_Context* Initialize(ClayArenaHandle arena, Clay_Dimensions layoutDimensions, ClayErrorDelegate errorHandler)
        {
            // The context is a one-byte placeholder and the arena is ignored. All layout state is
            // static, so every context shares it.
            if (context == null) context = (Clay_Context*)NativeMemory.Alloc(1);
            Clay.errorHandler = errorHandler;
            dimensions = layoutDimensions;
            debugMode = false;
            lastLayout = new Dictionary<uint, Clay_BoundingBox>();
            return context;
        }

        /// <summary>
        /// This does nothing: with one shared state there is no context to switch, unlike Clay.
        /// </summary>
        public static void SetCurrentContext(Clay_Context* newContext) { }
        public static void SetMeasureTextFunction(ClayMeasureTextDelegate measure) => measureText = measure;
        /// <summary>
        /// This does nothing, because the stub keeps no measurement cache and measures every text
        /// again at each EndLayout.
        /// </summary>
        public static void ResetMeasureTextCache() { }
        public static void SetDebugModeEnabled(bool enabled) => debugMode = enabled;
        public static void SetLayoutDimensions(Clay_Dimensions layoutDimensions) => dimensions = layoutDimensions;
        /// <summary>
        /// pointerDown is dropped and only the position is kept, unlike Clay, which also tracks the
        /// press state.
        /// </summary>
        public static void SetPointerState(System.Numerics.Vector2 position, bool pointerDown) => pointer = position;
        /// <summary>
        /// This does nothing, so scroll input has no effect here, unlike Clay, which moves its
        /// scroll containers.
        /// </summary>
        public static void UpdateScrollContainers(bool enableDragScrolling, System.Numerics.Vector2 scrollDelta, float deltaTime) { }

        /// <summary>
        /// The name hashed with the id of the open element's parent, so that an element keeps its
        /// id from frame to frame and equal names under different parents differ.
        /// </summary>
        public static Clay_ElementId IdLocal(string name)
        {
            var parent = open.Count >= 2 ? open[open.Count - 2] : open.LastOrDefault();
            var id = Hash(name, parent?.decl.id.id ?? 0);
            names[id] = name;
            return new Clay_ElementId { id = id };
        }

        static uint Hash(string name, uint seed)
        {
            // This is FNV-1a seeded with the parent id rather than Clay's own string hash, so ids
            // here differ in value from those Clay gives for the same names.
            uint hash = 2166136261 ^ seed;
            foreach (var b in Encoding.UTF8.GetBytes(name)) hash = (hash ^ b) * 16777619;
            return hash == 0 ? 1 : hash;
        }

        public static void BeginLayout()
        {
            pinned.Clear();
            var root = new Element();
            root.decl.id.id = Hash("Clay__RootContainer", 0);
            root.decl.layout.sizing.width = Clay_SizingAxis.Fixed(dimensions.width);
            root.decl.layout.sizing.height = Clay_SizingAxis.Fixed(dimensions.height);
            open.Clear();
            open.Add(root);
        }

        public static void OpenElement()
        {
            var element = new Element { parent = open[open.Count - 1] };
            element.parent.children.Add(element);
            open.Add(element);
        }

        public static void ConfigureOpenElement(Clay_ElementDeclaration declaration) => open[open.Count - 1].decl = declaration;

        public static void CloseElement()
        {
            if (open.Count <= 1)
            {
                Error("CloseElement was called more often than OpenElement.");
                return;
            }
            open.RemoveAt(open.Count - 1);
        }

        public static void OpenTextElement(string text, Clay_TextElementConfig textConfig)
        {
            var parent = open[open.Count - 1];
            var bytes = Encoding.UTF8.GetBytes(text);
            parent.children.Add(new Element { parent = parent, text = Pin(bytes), textLength = bytes.Length, textConfig = textConfig });
        }

        static byte[] Pin(byte[] bytes)
        {
            var copy = GC.AllocateArray<byte>(Math.Max(1, bytes.Length), pinned: true);
            bytes.CopyTo(copy, 0);
            pinned.Add(copy);
            return copy;
        }

        static Clay_StringSlice Slice(byte[] bytes, int length)
        {
            fixed (byte* chars = bytes) return new Clay_StringSlice { length = length, chars = chars };
        }

        /// <summary>
        /// The text as UTF-8 that stays valid until the next BeginLayout.
        /// </summary>
        static Clay_StringSlice PinnedSlice(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Slice(Pin(bytes), bytes.Length);
        }

        static void Error(string text) => errorHandler?.Invoke(new Clay_ErrorData { errorText = PinnedSlice(text) });

        public static Clay_RenderCommandArray EndLayout()
        {
            if (open.Count > 1) Error("An element was left open at EndLayout.");
            var root = open[0];
            foreach (bool horizontal in new[] { true, false })
            {
                Fit(root, horizontal);
                Grow(root, horizontal);
            }
            Place(root);

            var list = new List<Clay_RenderCommand>();
            lastLayout = new Dictionary<uint, Clay_BoundingBox>();
            foreach (var child in root.children) Emit(child, list);
            if (debugMode) DebugView(root, list);
            commands = GC.AllocateArray<Clay_RenderCommand>(list.Count, pinned: true);
            list.CopyTo(commands);
            fixed (Clay_RenderCommand* first = commands)
            {
                return new Clay_RenderCommandArray { length = commands.Length, internalArray = first };
            }
        }

        /// <summary>
        /// A panel over the right edge of the screen with a line for each element of the frame's
        /// tree, in tree order and indented by depth: the name its id was made from and its laid-out
        /// size. Its commands carry no user data, so the game's selection passes them by.
        /// </summary>
        static void DebugView(Element root, List<Clay_RenderCommand> list)
        {
            const float width = 400f, lineHeight = 20f;
            var panel = new Clay_RenderCommand
            {
                boundingBox = new Clay_BoundingBox { x = dimensions.width - width, width = width, height = dimensions.height },
                commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_RECTANGLE,
            };
            panel.renderData.rectangle.backgroundColor = new Clay_Color(30f, 30f, 40f, 230f);
            list.Add(panel);
            float y = 0f;
            void Line(Element e, int depth)
            {
                if (e.IsText) return;
                var text = $"{new string(' ', 2 * depth)}{names.GetValueOrDefault(e.decl.id.id, e.decl.id.id.ToString())} {e.width:F0}x{e.height:F0}";
                y += lineHeight;
                var line = new Clay_RenderCommand
                {
                    boundingBox = new Clay_BoundingBox { x = panel.boundingBox.x + 8f, y = y, width = width - 16f, height = lineHeight },
                    commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_TEXT,
                };
                line.renderData.text = new Clay_TextRenderData { stringContents = PinnedSlice(text), textColor = new Clay_Color(255f, 255f, 255f), fontSize = 16 };
                list.Add(line);
                foreach (var child in e.children) Line(child, depth + 1);
            }
            foreach (var child in root.children) Line(child, 0);
        }

        public static Clay_RenderCommand* RenderCommandArrayGet(Clay_RenderCommandArray array, int index) =>
            index >= 0 && index < array.length ? array.internalArray + index : null;

        public static bool IsPointerOver(Clay_ElementId id) =>
            lastLayout.TryGetValue(id.id, out var box) && pointer.X >= box.x && pointer.X <= box.x + box.width && pointer.Y >= box.y && pointer.Y <= box.y + box.height;

        public static bool IsHovered() => IsPointerOver(open[open.Count - 1].decl.id);

        public static Clay_ElementData GetElementData(Clay_ElementId id) =>
            lastLayout.TryGetValue(id.id, out var box) ? new Clay_ElementData { boundingBox = box, found = true } : default;

        static Clay_SizingAxis Axis(Element e, bool horizontal) => horizontal ? e.decl.layout.sizing.width : e.decl.layout.sizing.height;
        static float Size(Element e, bool horizontal) => horizontal ? e.width : e.height;

        static void SetSize(Element e, bool horizontal, float size)
        {
            if (horizontal) e.width = size;
            else e.height = size;
        }

        static float Padding(Element e, bool horizontal) => horizontal
            ? e.decl.layout.padding.left + e.decl.layout.padding.right
            : e.decl.layout.padding.top + e.decl.layout.padding.bottom;

        static bool Along(Element e, bool horizontal) => (e.decl.layout.layoutDirection == Clay_LayoutDirection.CLAY_LEFT_TO_RIGHT) == horizontal;

        static float Clamp(float size, Clay_SizingAxis axis) => axis.max > 0f ? Math.Min(Math.Max(size, axis.min), axis.max) : Math.Max(size, axis.min);

        /// <summary>
        /// Bottom up: text takes its measured size, fit and grow elements their content's.
        /// </summary>
        static void Fit(Element e, bool horizontal)
        {
            foreach (var child in e.children) Fit(child, horizontal);
            if (e.IsText)
            {
                // Text is measured once as a single line and never wrapped, unlike Clay, which by
                // default wraps words to the available width.
                if (!horizontal) return;
                var config = e.textConfig;
                var size = measureText(Slice(e.text, e.textLength), &config, null);
                e.width = size.width;
                e.height = size.height;
                return;
            }
            var flow = e.Flow.ToList();
            float content = Along(e, horizontal)
                ? flow.Sum(c => Size(c, horizontal)) + e.decl.layout.childGap * Math.Max(0, flow.Count - 1)
                : flow.Select(c => Size(c, horizontal)).DefaultIfEmpty(0f).Max();
            var axis = Axis(e, horizontal);
            SetSize(e, horizontal, axis.type switch
            {
                Clay__SizingType.CLAY__SIZING_TYPE_FIXED => axis.min,
                Clay__SizingType.CLAY__SIZING_TYPE_PERCENT => 0f,
                _ => Clamp(content + Padding(e, horizontal), axis),
            });
        }

        /// <summary>
        /// Top down: percent children take their share of the inner size, grow children share
        /// what is left along the layout direction and fill it across. Floating children size
        /// against the whole parent.
        /// </summary>
        static void Grow(Element e, bool horizontal)
        {
            float inner = Size(e, horizontal) - Padding(e, horizontal);
            foreach (var child in e.children.Where(c => !c.IsText))
            {
                var axis = Axis(child, horizontal);
                if (axis.type == Clay__SizingType.CLAY__SIZING_TYPE_PERCENT)
                {
                    SetSize(child, horizontal, (child.IsFloating ? Size(e, horizontal) : inner) * axis.percent);
                }
                else if (axis.type == Clay__SizingType.CLAY__SIZING_TYPE_GROW && child.IsFloating)
                {
                    SetSize(child, horizontal, Clamp(Size(e, horizontal), axis));
                }
            }
            var flow = e.Flow.ToList();
            var growing = flow.Where(c => !c.IsText && Axis(c, horizontal).type == Clay__SizingType.CLAY__SIZING_TYPE_GROW).ToList();
            if (Along(e, horizontal))
            {
                float left = inner - flow.Sum(c => Size(c, horizontal)) - e.decl.layout.childGap * Math.Max(0, flow.Count - 1);
                foreach (var child in growing)
                {
                    // Every growing child gets an equal share on top of its fit size, and nothing
                    // shrinks on overflow. Clay instead grows the smallest children first and
                    // compresses children when the content overflows.
                    if (left > 0f) SetSize(child, horizontal, Clamp(Size(child, horizontal) + left / growing.Count, Axis(child, horizontal)));
                }
            }
            else
            {
                foreach (var child in growing) SetSize(child, horizontal, Clamp(inner, Axis(child, horizontal)));
            }
            foreach (var child in e.children) Grow(child, horizontal);
        }

        static float Align(int alignment, float start, float inner, float size) =>
            alignment == 1 ? start + inner - size : alignment == 2 ? start + (inner - size) / 2f : start;

        static void Place(Element e)
        {
            var layout = e.decl.layout;
            bool horizontal = layout.layoutDirection == Clay_LayoutDirection.CLAY_LEFT_TO_RIGHT;
            float innerWidth = e.width - Padding(e, true);
            float innerHeight = e.height - Padding(e, false);
            var flow = e.Flow.ToList();
            float content = flow.Sum(c => horizontal ? c.width : c.height) + layout.childGap * Math.Max(0, flow.Count - 1);
            float cursor = horizontal
                ? Align((int)layout.childAlignment.x, layout.padding.left, innerWidth, content)
                : Align((int)layout.childAlignment.y, layout.padding.top, innerHeight, content);
            foreach (var child in flow)
            {
                if (horizontal)
                {
                    child.x = e.x + cursor;
                    child.y = e.y + Align((int)layout.childAlignment.y, layout.padding.top, innerHeight, child.height);
                    cursor += child.width + layout.childGap;
                }
                else
                {
                    child.y = e.y + cursor;
                    child.x = e.x + Align((int)layout.childAlignment.x, layout.padding.left, innerWidth, child.width);
                    cursor += child.height + layout.childGap;
                }
            }
            foreach (var child in e.children.Where(c => c.IsFloating))
            {
                var floating = child.decl.floating;
                int onParent = (int)floating.attachPoints.parent, onElement = (int)floating.attachPoints.element;
                child.x = e.x + onParent / 3 * 0.5f * e.width - onElement / 3 * 0.5f * child.width + floating.offset.x;
                child.y = e.y + onParent % 3 * 0.5f * e.height - onElement % 3 * 0.5f * child.height + floating.offset.y;
            }
            foreach (var child in e.children) Place(child);
        }

        /// <summary>
        /// For each element in tree order: a rectangle if its background shows, an image if it has
        /// image data, its children, then a border if it has one; text elements give text.
        /// </summary>
        static void Emit(Element e, List<Clay_RenderCommand> list)
        {
            var box = new Clay_BoundingBox { x = e.x, y = e.y, width = e.width, height = e.height };
            if (e.IsText)
            {
                list.Add(new Clay_RenderCommand
                {
                    boundingBox = box,
                    id = e.parent.decl.id.id,
                    commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_TEXT,
                    renderData = new Clay_RenderData
                    {
                        text = new Clay_TextRenderData
                        {
                            stringContents = Slice(e.text, e.textLength),
                            textColor = e.textConfig.textColor,
                            fontId = e.textConfig.fontId,
                            fontSize = e.textConfig.fontSize,
                        },
                    },
                });
                return;
            }
            var decl = e.decl;
            lastLayout[decl.id.id] = box;
            var command = new Clay_RenderCommand { boundingBox = box, id = decl.id.id, userData = decl.userData };
            if (decl.backgroundColor.a > 0f)
            {
                command.commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_RECTANGLE;
                command.renderData.rectangle = new Clay_RectangleRenderData { backgroundColor = decl.backgroundColor, cornerRadius = decl.cornerRadius };
                list.Add(command);
            }
            if (decl.image.imageData != null)
            {
                command.commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_IMAGE;
                command.renderData.image = new Clay_ImageRenderData { imageData = decl.image.imageData, cornerRadius = decl.cornerRadius };
                list.Add(command);
            }
            // Floating children are emitted in place in tree order, unlike Clay, which renders
            // floating elements after the rest, ordered by their z index.
            foreach (var child in e.children) Emit(child, list);
            var width = decl.border.width;
            if (width.left + width.right + width.top + width.bottom > 0)
            {
                command.commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER;
                command.renderData.border = new Clay_BorderRenderData { color = decl.border.color, width = width, cornerRadius = decl.cornerRadius };
                list.Add(command);
            }
        }
    }
}
