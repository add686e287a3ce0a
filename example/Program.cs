/*
 * Main starts the engine through Host, which also registers the scene builder and loads the
 * bootstrap scene, then reads standard input one line at a time and prints whatever each command
 * returns. It stops when input ends or the engine requests a quit. Run turns a command into
 * simulated input: it sets action values in every action map that has the name, flips key flags,
 * moves the mouse or types text, and advances the engine in fixed 60 Hz frames. The screen command
 * reads ClayUI's last drawn elements. Disposing the Host ends the engine loop.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Clay_cs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the host program's part: starts the engine, loads the bootstrap scene and runs frames at
/// 60 per second of game time, driven by one command a line.
/// </summary>
public class Host : IDisposable
{
    /// <summary>
    /// The wait command converts seconds with this step: "wait 0.5" gives Math.Round(0.5 / (1/60))
    /// = 30 frames.
    /// </summary>
    const float FrameTime = 1f / 60f;

    public Host()
    {
        EngineLoop.Start();
        SceneBuilder.Register();
        // The handler is registered before the load so that the bootstrap scene's load is seen and
        // its objects get built.
        SceneManager.LoadScene(SceneBuilder.Bootstrap);
    }

    public bool Quit => EngineLoop.quitRequested;

    public void Dispose() => EngineLoop.End();

    void Frames(int count)
    {
        // A frame that requests a quit ends the loop early, so a long wait stops there.
        for (int i = 0; i < count && !Quit; i++) EngineLoop.RunFrame(FrameTime);
    }

    /// <summary>
    /// Runs one command and returns what it prints.
    /// </summary>
    public string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return "";
        // A missing word gives the fallback, while a word that is present but not a number makes
        // float.Parse throw. The invariant culture fixes '.' as the decimal point.
        float Number(int i, float fallback) => words.Length > i ? float.Parse(words[i], CultureInfo.InvariantCulture) : fallback;
        switch (words[0])
        {
            case "hold" when words.Length > 1:
                Set(words[1], new Vector2(Number(2, 1f), Number(3, 0f)));
                return "";
            case "release" when words.Length > 1:
                Set(words[1], Vector2.zero);
                return "";
            case "press" when words.Length > 1:
                Set(words[1], new Vector2(Number(2, 1f), Number(3, 0f)));
                // One frame down and then one frame up, so the action is seen both pressed and
                // released.
                Frames(1);
                Set(words[1], Vector2.zero);
                Frames(1);
                return "";
            case "key" when words.Length > 1:
                // Any key name other than f3 presses F4.
                var key = words[1] == "f3" ? Keyboard.current.f3Key : Keyboard.current.f4Key;
                key.isPressed = true;
                Frames(1);
                key.isPressed = false;
                Frames(1);
                return "";
            case "mouse" when words.Length > 2:
                // The y is flipped so that the top-left coordinates printed by screen work here
                // unchanged: with a 1080-pixel screen, "mouse 100 80" stores (100, 1000).
                Mouse.current.position.value = new Vector2(Number(1, 0f), Screen.height - Number(2, 0f));
                return "";
            case "type":
                // The text is the raw rest of the line after the command word, so spacing inside
                // it is kept and only its ends are trimmed.
                GUI.Type(line.Substring(line.IndexOf("type", StringComparison.Ordinal) + 4).Trim());
                return "";
            case "wait":
                Frames((int)Math.Round(Number(1, 0f) / FrameTime));
                return "";
            case "screen":
                return ScreenText();
            default:
                // This branch is also reached by hold, release, press or key without a name, and
                // by mouse with fewer than two numbers.
                return $"unknown command: {line}\n";
        }
    }

    /// <summary>
    /// Sets every action of that name; a key bound in several maps drives all of them.
    /// </summary>
    void Set(string actionName, Vector2 value)
    {
        var asset = GlobalUI.instance.inputActionAsset;
        var actions = SceneBuilder.ActionMaps.Select(map => asset.FindActionMap(map).FindAction(actionName)).Where(a => a != null).ToList();
        // The message is written straight to the console rather than returned, so it appears ahead
        // of the command's own output.
        if (actions.Count == 0) Console.WriteLine($"unknown action: {actionName}");
        foreach (var action in actions) action.Set(value);
    }

    /// <summary>
    /// Each text on screen at its centre (the coordinates that mouse takes), then the text inside
    /// the selected element.
    /// </summary>
    string ScreenText()
    {
        var ui = ClayUI.instance;
        var text = new StringBuilder($"--- screen at {Time.time:F2}s\n");
        var texts = ui.lastElements.Take(ui.lastElementCount).Where(e => e.commandType == Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_TEXT).ToList();
        foreach (var element in texts)
        {
            // Prints the centre of each text: pos (100, 40) with size (80, 20) prints as "   140
            // 50  " before the text.
            text.Append($"{element.gpu.pos.x + element.gpu.size.x / 2f,6:F0} {element.gpu.pos.y + element.gpu.size.y / 2f,5:F0}  {element.text}\n");
        }
        var selected = Clay.GetElementData(new Clay_ElementId { id = ui.selectedID });
        // Id 0 means nothing is selected; found is false when the id was not in the last finished
        // layout.
        if (ui.selectedID != 0 && selected.found)
        {
            var box = selected.boundingBox;
            // Only each text's top-left corner is tested, and a corner on the right or bottom edge
            // is left out.
            var inside = texts.Where(e => e.gpu.pos.x >= box.x && e.gpu.pos.y >= box.y && e.gpu.pos.x < box.x + box.width && e.gpu.pos.y < box.y + box.height);
            text.Append($"selected: {string.Join(" ", inside.Select(e => e.text))}\n");
        }
        return text.ToString();
    }
}

public static class Program
{
    public static void Main()
    {
        using var host = new Host();
        string line;
        // Quit is checked before reading, so a quit ends the program without waiting for another
        // line.
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            Console.Write(host.Run(line));
        }
    }
}
