using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as `dotnet run --project example` does, from fresh state, and types console lines.
/// </summary>
static class Game
{
    public static StringWriter Log;

    public static string Boot(string saveFile = null)
    {
        Engine.Reset();
        GameTools.garage = GameTools.paused = false;
        LoadingScript.LevelName = "Garage";
        GoogleAnalytics.Instance.Screens.Clear();
        Console.SetError(Log = new StringWriter());
        return Host.Boot(saveFile);
    }

    public static string Type(params string[] lines)
    {
        string screen = null;
        foreach (var line in lines) screen = Host.Run(line);
        return screen;
    }

    /// <summary>Opens the city on a level, from a first launch with touch control.</summary>
    public static string City(int level = 1, int unlocked = 1, string saveFile = null)
    {
        Boot(saveFile);
        GameData.UnlockedLevel = unlocked;
        return Type("LevelButtons " + level, "Click Start", "", "SelectControl 1", "hide SelectControl");
    }

    /// <summary>Plays on to the moment the player's car is released.</summary>
    public static string Race(int level = 1, int unlocked = 1, string saveFile = null)
    {
        City(level, unlocked, saveFile);
        if (Type("HideIntro").Contains("TouchTutorial")) Type("Click TouchTutorial", "StartTheGame", "hide TouchTutorial");
        Type("wait 3.5");
        return Type(level == 1 ? "SetFirstLevelStart" : "");
    }

    /// <summary>Runs exactly one physics step.</summary>
    public static void Step(int steps = 1)
    {
        for (int i = 0; i < steps; i++) Engine.Frame(Time.fixedDeltaTime / Time.timeScale);
    }

    public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    public static T Find<T>(string name) => Find(name).GetComponent<T>();

    public static float Fill(string name) => Find<UnityEngine.UI.Image>(name).fillAmount;
}
