/*
 * Wraps the Clay layout library as an immediate-mode UI for Unity. StartUpdate feeds screen size,
 * pointer, scroll and activation state into Clay and begins a layout. The static helpers (Text,
 * Button, TextField, SliderFloat, Dropdown and others) then declare elements through the static
 * instance that Init sets. EndUpdate ends the layout and copies each render command into
 * lastElements for a renderer to draw. Keyboard or gamepad selection is held in selectedID and
 * navDir and resolved in EndUpdate by walking the selectable commands in order. Text wobble
 * travels from Text to EndUpdate through customTextData, and text-field bounds travel from
 * EndUpdate to OnGUIHandler through textFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AOT;
using Clay_cs;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.InputSystem;

public class ClayUI
{
    /// <summary>
    /// Per-frame cap on render commands. EndUpdate returns before it resets lastElementCount, so a
    /// frame over the cap leaves the previous frame's elements in the buffer.
    /// </summary>
    const int MAX_ELEMENTS = 512;

    /// <summary>
    /// Set by Init. Image, StartDisabled, EndDisabled and the input queries fall back when it is
    /// null, but Text, Dropdown and MeasureText read it directly, so Init must run before they are
    /// used.
    /// </summary>
    public static ClayUI instance;

    /// <summary>
    /// Fixed-size draw buffer. EndUpdate drops the whole frame when Clay returns more than
    /// MAX_ELEMENTS commands, and a selection outline adds one extra entry, so the buffer holds
    /// MAX_ELEMENTS + 1.
    /// </summary>
    public UIElementData[] lastElements = new UIElementData[MAX_ELEMENTS + 1];
    /// <summary>
    /// Number of valid entries at the front of lastElements; entries past it are left over from
    /// earlier frames.
    /// </summary>
    public int lastElementCount = 0;

    /// <summary>
    /// Keyed by Clay element id. Entries are created by TextField or by EndUpdate for
    /// TEXTFIELD-flagged commands, and OnGUIHandler writes edited content back into them.
    /// </summary>
    public Dictionary<uint, TextFieldData> textFields = new Dictionary<uint, TextFieldData>();
    /// <summary>
    /// Keyed by string.GetHashCode of the text, so two Text calls with the same string in one frame
    /// share the wobble values of the later call.
    /// </summary>
    public Dictionary<int, UIGPUCustomTextData> customTextData = new Dictionary<int, UIGPUCustomTextData>();

    /// <summary>
    /// Id of the one open dropdown, or null. Clicking the open dropdown's button closes it, and
    /// clicking another dropdown's button switches to that one.
    /// </summary>
    public string openDropdownId;
    /// <summary>
    /// Nesting depth of StartDisabled/EndDisabled; reset in StartUpdate and checked for balance in
    /// EndUpdate.
    /// </summary>
    public int disabled = 0;
    /// <summary>
    /// Navigation request for the frame. x&gt;0 or y&lt;0 moves the selection to the next
    /// selectable element in command order, and x&lt;0 or y&gt;0 moves it to the previous one.
    /// EndUpdate always clears it, so it must be set before EndUpdate in the frame it should act
    /// on.
    /// </summary>
    public Vector2Int navDir;

    static readonly ProfilerMarker markerClayEnd = new ProfilerMarker("ClayUI End");

    public Font[] fonts = new Font[] { };
    public Texture2D[] uiTextures = new Texture2D[] { };

    public InputState inputClick;
    public InputState inputSubmit;

    public DefaultColors defaultColors;
    /// <summary>
    /// Invoked each time EndUpdate moves the selection because of navDir.
    /// </summary>
    public Action onNav;

    /// <summary>
    /// Native memory and context owned by this object; Init and Dispose release them.
    /// </summary>
    Clay_cs.ClayArenaHandle arena;
    ClayCtx ctx;

    /// <summary>
    /// Clay element id of the selected element; 0 means none.
    /// </summary>
    public uint selectedID = 0;

    /// <summary>
    /// Will return true unless some textField is being edited right now
    /// </summary>
    bool CanMoveSelection()
    {
        foreach (var tf in textFields.Values)
        {
            if (tf.isBeingEdited)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the static instance first and releases any previous context. It then stores inputs,
    /// fonts and textures, sizes a Clay arena with MinMemorySize and initializes Clay at the
    /// current screen size. The text measure callback is registered only after Clay.Initialize.
    /// Missing input actions only log a warning, and the null actions are still stored.
    /// </summary>
    public unsafe void Init(Font[] fonts, Texture2D[] textures, DefaultColors defaultColors, InputAction inputClick, InputAction inputSubmit, Action onNav)
    {
        instance = this;

        // Reinitializing frees the old context and arena instead of keeping both alive.
        if (ctx.IsInitialized)
            Dispose();

        if (inputClick == null || inputSubmit == null)
        {
            Debug.LogWarning("Click or submit not provided!");
        }

        this.defaultColors = defaultColors;
        this.inputClick.action = inputClick;
        this.inputSubmit.action = inputSubmit;

        this.fonts = fonts;
        this.uiTextures = textures;
        this.onNav = onNav;

        uint clayRequiredMemory = Clay.MinMemorySize();
        arena = Clay.CreateArena(clayRequiredMemory);
        Debug.Log("initializing clay...");
        // HandleError and MeasureText are static and carry MonoPInvokeCallback, so native Clay
        // code can call them under AOT compilation.
        ctx.ctx = Clay.Initialize(arena, new Clay_cs.Clay_Dimensions(Screen.width, Screen.height), HandleError);
        Clay.SetMeasureTextFunction(MeasureText);
        Debug.Log("Done initializing clay!");
    }

    /// <summary>
    /// Meant to run from Unity's OnGUI. For each field being edited, it draws an IMGUI text field
    /// over the bounds EndUpdate recorded, keeps it focused and stores the typed content back. The
    /// keys are copied to a list because the loop writes entries back into the same dictionary.
    /// </summary>
    public void OnGUIHandler()
    {
        foreach (var id in textFields.Keys.ToList())
        {
            var tf = textFields[id];
            if (tf.isBeingEdited)
            {
                // Starts from the skin's text field style and applies the font index, size and
                // anchor that TextField stored in the entry.
                GUIStyle s = new GUIStyle(GUI.skin.textField);
                s.font = fonts[tf.settings.fontId];
                s.fontSize = (int)tf.settings.fontSize;
                s.alignment = tf.settings.anchor;
                string name = id.ToString();
                // Naming the control with the element id lets FocusControl keep keyboard focus on
                // this field on every OnGUI pass.
                GUI.SetNextControlName(name);
                tf.content = GUI.TextField(tf.lastBounds, tf.content, s);
                GUI.FocusControl(name);
                textFields[id] = tf;
            }
        }
    }

    /// <summary>
    /// Must run before any element helper in a frame and be paired with EndUpdate. Clearing
    /// customTextData keeps wobble settings from the previous frame off this frame's text.
    /// </summary>
    public void StartUpdate()
    {
        disabled = 0;
        customTextData.Clear();
        inputClick.NewFrame();
        inputSubmit.NewFrame();

        Clay.SetLayoutDimensions(new Clay_cs.Clay_Dimensions(Screen.width, Screen.height));
        // Unity's mouse Y grows upward and Clay's grows downward, so Y is flipped: on a
        // 1080-pixel-high screen, mouse y 80 becomes 1000. The pointer counts as pressed when
        // either click or submit is down.
        Clay.SetPointerState(new System.Numerics.Vector2(Mouse.current.position.value.x, Screen.height - Mouse.current.position.value.y), IsActivationButtonDown());
        // The true argument enables drag scrolling; wheel delta and frame time drive scroll
        // containers.
        Clay.UpdateScrollContainers(true, new System.Numerics.Vector2(Mouse.current.scroll.value.x, Mouse.current.scroll.value.y), Time.deltaTime);
        Clay.BeginLayout();
    }

    /// <summary>
    /// Ends the layout and rebuilds lastElements from Clay's commands in draw order. It appends a
    /// selection outline right after the selected element's command, applies navDir, and records
    /// text-field bounds. Every command passes the selection and text-field checks, including NONE
    /// and unknown types.
    /// </summary>
    public unsafe void EndUpdate()
    {
        // StartDisabled was called more times than EndDisabled this frame; the counter is reset so
        // the imbalance does not carry over.
        if (disabled > 0)
        {
            Debug.LogWarning("Too little EndDisabled calls!");
            disabled = 0;
        }

        Clay_RenderCommandArray renderCommands = Clay.EndLayout();

        if (renderCommands.length > MAX_ELEMENTS)
        {
            Debug.LogError($"TOO MANY COMMANDS: {renderCommands.length}");
            return;
        }

        // Id of the previous selectable command in this pass, used to step the selection forward
        // or back.
        uint lastElementId = 0;
        bool hadSelectedElement = false;
        lastElementCount = 0;

        for (int i = 0; i < renderCommands.length; i++)
        {
            Clay_RenderCommand* renderCommand = Clay.RenderCommandArrayGet(renderCommands, i);

            if (renderCommand == null)
                continue;

            var bounds = renderCommand->boundingBox;

            switch (renderCommand->commandType)
            {
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_RECTANGLE:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        data.gpu.pos = new Vector2(bounds.x, bounds.y);
                        data.gpu.size = new Vector2(bounds.width, bounds.height);
                        // Clay colors are 0-255 per channel, and ToVec4 scales them to 0-1 for the
                        // GPU data.
                        data.gpu.color = ToVec4(renderCommand->renderData.rectangle.backgroundColor);
                        data.gpu.borderColor = new Vector4();
                        data.gpu.borderSize = new Vector4();
                        data.gpu.borderRadius = ToVec4(renderCommand->renderData.rectangle.cornerRadius);
                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        data.gpu.pos = new Vector2(bounds.x, bounds.y);
                        data.gpu.size = new Vector2(bounds.width, bounds.height);
                        data.gpu.color = new Vector4();
                        data.gpu.borderColor = ToVec4(renderCommand->renderData.border.color);
                        var width = renderCommand->renderData.border.width;
                        // Border widths are packed as left, right, top, bottom.
                        data.gpu.borderSize = new Vector4(width.left, width.right, width.top, width.bottom);
                        data.gpu.borderRadius = ToVec4(renderCommand->renderData.border.cornerRadius);
                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_TEXT:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        data.gpu.pos = new Vector2(bounds.x, bounds.y);
                        data.gpu.size = new Vector2(bounds.width, bounds.height);
                        data.gpu.color = ToVec4(renderCommand->renderData.text.textColor);
                        data.text = renderCommand->renderData.text.stringContents.ToCSharpString();
                        data.textSettings.fontId = renderCommand->renderData.text.fontId;
                        data.textSettings.fontSize = renderCommand->renderData.text.fontSize;
                        data.textSettings.wobbleAmplitude = 0;
                        data.textSettings.wobbleSpeed = 0;

                        // Finds the wobble values that Text stored for the same string this frame.
                        // Text with no entry keeps wobble at 0.
                        int hash = data.text.GetHashCode();
                        if (customTextData.ContainsKey(hash))
                        {
                            data.textSettings.wobbleAmplitude = customTextData[hash].wobble;
                            data.textSettings.wobbleSpeed = customTextData[hash].wobbleSpeed;
                        }

                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_IMAGE:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        data.imageData.ptr = renderCommand->renderData.image.imageData;
                        data.gpu.pos = new Vector2(bounds.x, bounds.y);
                        data.gpu.size = new Vector2(bounds.width, bounds.height);
                        data.gpu.borderRadius = ToVec4(renderCommand->renderData.image.cornerRadius);
                        data.gpu.flags |= UIGPUFlags.IS_IMAGE;
                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_SCISSOR_START:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        // Scissor start carries the clip rectangle, and scissor end carries only
                        // its type; the renderer pairs them by order.
                        data.clipBounds = new Rect(bounds.x, bounds.y, bounds.width, bounds.height);
                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_SCISSOR_END:
                    {
                        var data = new UIElementData();
                        data.commandType = renderCommand->commandType;
                        lastElements[lastElementCount] = data;
                        lastElementCount++;
                    }
                    break;
                case Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_NONE:
                    break;
                default:
                    Debug.LogWarning($"Unimplemented clay render command: {renderCommand->commandType}");
                    break;
            }

            // Flags set on the box travel through Clay as userData. Border commands are skipped
            // below, so an element drawn as a rectangle plus a border is handled once.
            var customFlags = (CustomBoxFlags)(int)renderCommand->userData;

            if (customFlags.HasFlag(CustomBoxFlags.SELECTABLE)
                && renderCommand->commandType != Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER)
            {
                // With nothing selected, the first selectable element in command order becomes
                // selected.
                if (selectedID == 0)
                    selectedID = renderCommand->id;

                // Forward step. With A, B, C selectable, A selected and navDir (1,0), reaching B
                // finds lastElementId == A, so B becomes selected. Clearing navDir limits the move
                // to one step, and B gets its outline in this same pass.
                if (lastElementId == selectedID)
                {
                    if (navDir.x > 0 || navDir.y < 0)
                    {
                        if (CanMoveSelection())
                        {
                            selectedID = renderCommand->id;
                            navDir = new Vector2Int();

                            onNav?.Invoke();
                        }
                    }
                }

                // Outline around the selected element, placed after its command so it draws on
                // top. With offset 5, it starts 3 px up and left and is 6 px larger, giving a 3 px
                // margin on each side with a 1 px white border and radius 5. This extra entry is
                // why the buffer has one spare slot.
                if (renderCommand->id == selectedID)
                {
                    hadSelectedElement = true;

                    Vector4 color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                    float size = 1.0f;
                    float offset = 5.0f;

                    var data = new UIElementData();
                    data.commandType = Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER;
                    data.gpu.pos = new Vector2(bounds.x - offset * 0.6f, bounds.y - offset * 0.6f);
                    data.gpu.size = new Vector2(bounds.width + offset * 1.2f, bounds.height + offset * 1.2f);
                    data.gpu.color = new Vector4();
                    data.gpu.borderColor = color;
                    data.gpu.borderSize = new Vector4(size, size, size, size);
                    data.gpu.borderRadius = new Vector4(offset, offset, offset, offset);
                    lastElements[lastElementCount] = data;
                    lastElementCount++;
                }

                // Backward step. If B is selected with navDir (-1,0), reaching B sets the
                // selection to A. B already got its outline this pass, so A's outline appears next
                // frame. When B is the first selectable element, lastElementId is 0 and nothing
                // moves.
                if (renderCommand->id == selectedID)
                {
                    if (navDir.x < 0 || navDir.y > 0)
                    {
                        if (lastElementId != 0 && CanMoveSelection())
                        {
                            selectedID = lastElementId;
                            navDir = new Vector2Int();

                            onNav?.Invoke();
                        }
                    }
                }

                // Updated after both navigation checks, so those checks always see the selectable
                // element before this one.
                lastElementId = renderCommand->id;
            }

            // Records where the field is drawn so OnGUIHandler can place its IMGUI text field
            // there, creating the entry when this id has none yet.
            if (customFlags.HasFlag(CustomBoxFlags.TEXTFIELD)
                && renderCommand->commandType != Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER)
            {
                TextFieldData data;

                if (textFields.ContainsKey(renderCommand->id))
                {
                    data = textFields[renderCommand->id];
                }
                else
                {
                    data = new TextFieldData();
                }

                data.lastBounds = new Rect(bounds.x, bounds.y, bounds.width, bounds.height);

                textFields[renderCommand->id] = data;
            }
        }

        // The selected element was not drawn this frame, so the selection is cleared and the next
        // frame selects the first selectable element.
        if (!hadSelectedElement)
            selectedID = 0;

        navDir = new Vector2Int();
    }

    /// <summary>
    /// Scales 0-255 channels to 0-1: 255 becomes 1.0 and 128 becomes about 0.502.
    /// </summary>
    public static Vector4 ToVec4(Clay_Color c) => new Vector4(c.r / 255.0f, c.g / 255.0f, c.b / 255.0f, c.a / 255.0f);

    /// <summary>
    /// Packs corners clockwise from top-left: top-left, top-right, bottom-right, bottom-left.
    /// </summary>
    public static Vector4 ToVec4(Clay_CornerRadius r) => new Vector4(r.topLeft, r.topRight, r.bottomRight, r.bottomLeft);

    /// <summary>
    /// Inverse of the color ToVec4: Unity's 0-1 channels become Clay's 0-255.
    /// </summary>
    public static Clay_Color ToClayColor(Color c) => new Clay_Color(c.r * 255.0f, c.g * 255.0f, c.b * 255.0f, c.a * 255.0f);

    public static Color ToUnityColor(Clay_Color c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    [AOT.MonoPInvokeCallback(typeof(ClayErrorDelegate))]
    public static void HandleError(Clay_ErrorData error)
    {
        Debug.Log("Clay error: " + error.errorText.ToCSharpString());
    }

    /// <summary>
    /// Declares a text element. Null text is shown as "null", and the wobble settings are stored
    /// under the string's hash for EndUpdate to attach to the matching render command.
    /// </summary>
    public static void Text(string text, TextSettings? settings = null)
    {
        if (text == null)
            text = "null";

        TextSettings s = settings.HasValue ? settings.Value : TextSettings.Default();

        var c = new Clay_TextElementConfig
        {
            fontId = s.fontId,
            fontSize = s.fontSize,
            textColor = ToClayColor(s.color),
        };

        int hash = text.GetHashCode();

        instance.customTextData[hash] = new UIGPUCustomTextData() { wobble = s.wobbleAmplitude, wobbleSpeed = s.wobbleSpeed };

        Clay.OpenTextElement(text, c);
    }

    /// <summary>
    /// Finds the texture whose name matches and uses its index as the image id, sized to the
    /// texture times scale: a 64×32 texture at scale 2 becomes 128×64. Without an instance or a
    /// match, it draws a 100×100 pink box instead.
    /// </summary>
    public static void Image(string imageName, float scale = 1)
    {
        if (instance == null)
        {
            Debug.LogWarning("no instance!");

            var mb = new Box(imageName);
            mb.SizeFix(100, 100).BackgroundColor(Color.pink);
            mb.Build().Dispose();

            return;
        }

        for (ushort i = 0; i < instance.uiTextures.Length; i++)
        {
            var tex = instance.uiTextures[i];
            if (instance.uiTextures[i].name == imageName)
            {
                var mb = new Box(imageName);
                mb.Image(i).SizeFix(tex.width * scale, tex.height * scale);
                mb.Build().Dispose();
                return;
            }
        }

        Debug.LogWarning($"Image {imageName} not found!");
        {
            var mb = new Box(imageName);
            mb.SizeFix(100, 100).BackgroundColor(Color.pink);
            mb.Build().Dispose();

            return;
        }
    }

    public static BoxData Button(string text, TextSettings? settings = null)
    {
        return Button(new Box(text).DefaultButton(), text, settings);
    }

    /// <summary>
    /// Uses the small text defaults only when no settings are passed, and a tighter fit and padding
    /// than Button.
    /// </summary>
    public static BoxData ButtonSmall(string text, TextSettings? settings = null)
    {
        settings = settings ?? TextSettings.DefaultSmall();
        return Button(new Box(text).DefaultButton().Fit(new Vector2(10, 10)).Padding(5, 20, 20, 5), text, settings);
    }

    /// <summary>
    /// Builds the clickable box, nests the label inside it and returns the click data. Returning
    /// inside the using closes the element after the data is read.
    /// </summary>
    public static BoxData Button(Box box, string text, TextSettings? settings = null)
    {
        var (parent, data) = box.BuildClickable();
        using (parent)
        {
            Text(text, settings);
            return data;
        }
    }

    /// <summary>
    /// Returns the box unbuilt so the caller can adjust it and build it around its children.
    /// </summary>
    public static Box Panel(string id)
    {
        return new Box(id)
            .DirectionVertical()
            .Border(1, Color.black)
            .Padding(5)
            .BackgroundColor(Defaults().panelBackground);
    }

    /// <summary>
    /// Returns the content OnGUIHandler stored on earlier frames, not anything typed this frame. A
    /// click on a field that is not being edited starts editing, and the next click stops it.
    /// Losing the selection also stops editing.
    /// </summary>
    public static string TextField(string id, string template, TextSettings? textSettings = null)
    {
        if (instance == null)
            return "???";

        var box = new Box(id);
        var (parent, data) = box.TextField(true).BuildClickable();

        using (parent)
        {
            bool isSelected = instance?.selectedID == box.data.id.id;

            var tfDict = instance.textFields;

            if (!tfDict.ContainsKey(box.data.id.id))
            {
                tfDict.Add(box.data.id.id, new TextFieldData());
            }

            var tf = tfDict[box.data.id.id];

            var settings = textSettings.HasValue ? textSettings.Value : TextSettings.Default();
            settings.anchor = TextAnchor.MiddleCenter;

            // Captured before the edit state changes, and it is also the value returned.
            string displayStr = tf.content;

            tf.settings = settings;
            tf.isSelected = isSelected;
            if (!isSelected)
                tf.isBeingEdited = false;

            if (data.wasClicked)
            {
                if (!tf.isBeingEdited)
                {
                    tf.isSelected = true;
                }
                tf.isBeingEdited = !tf.isBeingEdited;
            }

            tfDict[box.data.id.id] = tf;

            // An empty field that is not being edited shows the template in grey. While editing, a
            // blank text element holds the space the IMGUI field covers.
            if (string.IsNullOrEmpty(displayStr) && !tf.isBeingEdited)
            {
                Text(template, settings.Col(Color.grey));
            }
            else if (!tf.isBeingEdited)
                Text(displayStr, settings);
            else
                Text(" ", settings); // Draw invisible thing, our hacky inputfield will be here!

            return displayStr;
        }
    }

    /// <summary>
    /// Grows on both axes, taking the free space and pushing its siblings apart.
    /// </summary>
    public static void Spacer()
    {
        var box = new Box("spacer");
        box.Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Grow());
        box.Build().Dispose();
    }

    /// <summary>
    /// Runs the float slider and truncates the result: 2.7 becomes 2.
    /// </summary>
    public static BoxData SliderInt(Box box, ref int val, int min = 0, int max = 100)
    {
        float f = val;
        var vec = SliderFloat(box, ref f, min, max);
        val = (int)f;
        return vec;
    }

    /// <summary>
    /// While the slider is held, the mouse x is mapped across the line's bounds. For example, a
    /// line at x=100 with width 200 and the mouse at 150 gives v=0.25, so the range 0-1 yields
    /// 0.25. The value is clamped, and the floating handle is offset by the same fraction of the
    /// line's width.
    /// </summary>
    public static BoxData SliderFloat(Box box, ref float val, float min = 0, float max = 1)
    {
        using (var parent = box.ChildAlignCenter().Build())
        {
            var data = new BoxData();
            // isDown comes from the hover state and id; only then does the mouse drive the value.
            data.Fill(Clay.IsHovered(), box.data.id.id);

            Clay_BoundingBox sliderBounds;

            using (new Box("SliderLine")
                .BackgroundColor(Color.white)
                .Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fixed(4))
                .Radius(2)
                .Build())
            {
                sliderBounds = Clay.GetElementData(Clay.IdLocal("SliderLine")).boundingBox;
            }

            if (data.isDown)
            {
                var pos = Mouse.current.position.x.ReadValue();
                var v = (pos - sliderBounds.x) / sliderBounds.width;
                val = min + v * (max - min);
            }

            val = Mathf.Clamp(val, min, max);

            var x = (float)(val - min) / (max - min) * sliderBounds.width;

            using (new Box("SliderHandle")
                .DefaultButton()
                .Sizing(Clay_SizingAxis.Fixed(15), Clay_SizingAxis.Fixed(30))
                .Floating(Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_LEFT_CENTER, Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_CENTER_CENTER, x, 0)
                .Radius(2)
                .Border(1, Color.black)
                .Build())
            {
            }

            return data;
        }
    }

    /// <summary>
    /// The button shows the text of the last option equal to value, or "---" when none matches.
    /// isDown reports that this dropdown is open, and isSelected also counts hovering over the open
    /// list. Picking an option sets value, closes the list and sets wasClicked.
    /// </summary>
    public static BoxData Dropdown<T>(string id, ref T value, DropdownOption<T>[] options, TextSettings? textSettings = null) where T : System.IEquatable<T>
    {
        string selectedText = "---";

        foreach (var option in options)
        {
            var optionValue = option.value;
            if (optionValue.Equals(value))
            {
                selectedText = option.text;
            }
        }

        BoxData buttonData = Button(new Box(id).DefaultButton(), selectedText, textSettings);

        if (buttonData.wasClicked)
        {
            instance.openDropdownId = instance.openDropdownId == id ? null : id;
        }

        var outerData = new BoxData();
        outerData.isSelected = buttonData.isSelected;
        outerData.isDown = instance.openDropdownId == id;

        if (outerData.isDown)
        {
            // The option list floats under the button, with its top center attached to the
            // button's bottom center.
            using (var wrap = new Box(id + "_dropdown_inner_wrap")
                .Floating(Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_CENTER_BOTTOM, Clay_FloatingAttachPointType.CLAY_ATTACH_POINT_CENTER_TOP, 0, 0)
                .DirectionVertical()
                .Build())
            {
                outerData.isSelected |= Clay.IsHovered();
                foreach (var option in options)
                {
                    BoxData optionButtonData = Button(option.text, textSettings);

                    if (optionButtonData.wasClicked)
                    {
                        value = option.value;
                        instance.openDropdownId = null;
                        outerData.wasClicked = true;
                    }
                }
            }
        }

        return outerData;
    }

    /// <summary>
    /// Fit sizing with no upper bound.
    /// </summary>
    public static Clay_SizingAxis Fit() => Clay_SizingAxis.Fit(0, float.MaxValue);

    /// <summary>
    /// Clay's text measure callback. It falls back to 100×100 when there is no config or no font.
    /// Zero sizes are raised to 1 before a 1-pixel pad: a 0×12 measurement becomes 1×13 and 40×12
    /// becomes 41×13.
    /// </summary>
    [MonoPInvokeCallback(typeof(Clay_cs.ClayMeasureTextDelegate))]
    public static unsafe Clay_Dimensions MeasureText(Clay_StringSlice text, Clay_TextElementConfig* config, void* data)
    {
        if (config == null)
        {
            Debug.LogError("config is null!!");
            return new Clay_Dimensions(100, 100);
        }

        if (instance.fonts.Length == 0)
        {
            Debug.LogWarning("no fonts!");
            return new Clay_Dimensions(100, 100);
        }

        TextSettings settings = TextSettings.FromConfig(*config);

        var dim = ClayRenderFeature.MeasureText(text.ToCSharpString(), settings);

        if (dim.x == 0) dim.x = 1;
        if (dim.y == 0) dim.y = 1;

        return new Clay_Dimensions(dim.x + 1, dim.y + 1);
    }

    /// <summary>
    /// Increments the disabled depth; each call should be matched by EndDisabled in the same frame.
    /// </summary>
    public static void StartDisabled()
    {
        if (instance == null)
        {
            Debug.LogWarning("Instance is null!");
            return;
        }

        instance.disabled++;
    }

    /// <summary>
    /// Refuses to go below zero, logging an error instead.
    /// </summary>
    public static void EndDisabled()
    {
        if (instance == null)
        {
            Debug.LogWarning("Instance is null!");
            return;
        }

        if (instance.disabled <= 0)
        {
            Debug.LogError("Too many EndDisabled calls!");
            return;
        }
        instance.disabled--;
    }

    /// <summary>
    /// isHovered is ignored. With no instance the selected id is treated as 0, so id 0 then counts
    /// as selected.
    /// </summary>
    public static bool IsSelected(bool isHovered, uint id)
    {
        return (instance?.selectedID ?? 0) == id;
    }

    /// <summary>
    /// True for a click pressed this frame while hovered, or a submit pressed this frame while this
    /// element is selected.
    /// </summary>
    public static bool IsActive(bool isHovered, uint id)
    {
        if (isHovered && (instance?.inputClick.downThisFrame ?? false))
            return true;

        if (IsSelected(isHovered, id))
        {
            return instance?.inputSubmit.downThisFrame ?? false;
        }

        return false;
    }

    /// <summary>
    /// Same rule as IsActive, but it uses each input's PerformedThisFrame.
    /// </summary>
    public static bool WasPerformed(bool isHovered ,uint id)
    {
        if (isHovered && (instance?.inputClick.PerformedThisFrame() ?? false))
            return true;

        if (IsSelected(isHovered, id))
        {
            return instance?.inputSubmit.PerformedThisFrame() ?? false;
        }

        return false;
    }

    /// <summary>
    /// Feeds Clay's pointer-pressed state in StartUpdate.
    /// </summary>
    public static bool IsActivationButtonDown()
    {
        return (instance?.inputClick.downThisFrame ?? false) || (instance?.inputSubmit.downThisFrame ?? false);
    }

    /// <summary>
    /// Returns blank colors when there is no instance.
    /// </summary>
    public static DefaultColors Defaults()
    {
        if (instance == null)
            return new DefaultColors();

        return instance.defaultColors;
    }

    /// <summary>
    /// Releases the context and arena; Init calls it before reinitializing.
    /// </summary>
    public void Dispose()
    {
        ctx.Dispose();
        arena.Dispose();
    }

    /// <summary>
    /// Clears the measure cache and detaches the current context before freeing the arena, then
    /// resets the arena field to a default handle.
    /// </summary>
    public unsafe void Destroy()
    {
        Clay.ResetMeasureTextCache();
        Clay.SetCurrentContext(null);
        arena.Dispose();
        arena = new Clay_cs.ClayArenaHandle();
    }
}
