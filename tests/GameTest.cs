using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, in a temporary home and working folder, and ends it.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    readonly Dictionary<string, string> previousEnvironment = new Dictionary<string, string>();
    protected readonly string Folder = Directory.CreateTempSubdirectory("game-test").FullName;
    protected readonly List<string> Logs = new List<string>();
    protected Host Game;

    protected GameTest()
    {
        foreach (var (name, value) in new[] { ("HOME", Folder), ("XDG_CONFIG_HOME", Path.Combine(Folder, "config")) })
        {
            previousEnvironment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }
        Directory.CreateDirectory(Path.Combine(Folder, "config"));
        Directory.SetCurrentDirectory(Folder);
        Application.logMessageReceived += OnLog;
        Game = new Host();
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        lock (Logs) Logs.Add(condition);
    }

    /// <summary>
    /// Runs the commands, one a line, and returns what they print.
    /// </summary>
    protected string Do(string commands)
    {
        var output = "";
        foreach (var line in commands.Split('\n')) output += Game.Run(line.Trim());
        return output;
    }

    /// <summary>
    /// Where the screen shows the text, as the mouse command takes it.
    /// </summary>
    protected string Find(string text)
    {
        var match = Regex.Match(Do("screen"), $@"^\s*(\d+)\s+(\d+)  {Regex.Escape(text)}$", RegexOptions.Multiline);
        Assert.True(match.Success, $"'{text}' is not on screen");
        return $"{match.Groups[1].Value} {match.Groups[2].Value}";
    }

    protected void Click(string text) => Do($"mouse {Find(text)}\npress Click\nwait 0.05");

    /// <summary>
    /// Play from the menu, Reset at the intro's pause, then wait until the run has started.
    /// </summary>
    protected Player StartRun()
    {
        Do("wait 0.2\npress Submit\nwait 2\npress Reset\nwait 1.5");
        return Player.instance;
    }

    protected void Restart()
    {
        Game.Dispose();
        Game = new Host();
    }

    public void Dispose()
    {
        Game.Dispose();
        Application.logMessageReceived -= OnLog;
        Directory.SetCurrentDirectory(previousDirectory);
        foreach (var (name, value) in previousEnvironment) Environment.SetEnvironmentVariable(name, value);
        Directory.Delete(Folder, true);
    }
}
