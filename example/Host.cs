using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: boots the game, turns typed lines into taps, runs frames and prints the screen.
/// </summary>
public static class Host
{
    public const float FrameTime = 1 / 60f;

    public static string Boot(string saveFile)
    {
        PlayerPrefs.Load(saveFile);
        Engine.RegisterScene("Garage", Scenes.Garage);
        Engine.RegisterScene("City", Scenes.City);
        Engine.Build(Scenes.Boot);
        // The loading screen loads the garage at the end of the first frame.
        Engine.Frame(FrameTime);
        Engine.Frame(FrameTime);
        return Screen();
    }

    /// <summary>
    /// "Method [argument]" taps each active behaviour's public method of that name; "hide object",
    /// "wait seconds" and "tilt x" do what they say. Then one frame runs.
    /// </summary>
    public static string Run(string line)
    {
        string[] parts = line.Trim().Split(' ', 2);
        string argument = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "":
                break;
            case "hide":
                Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.name == argument)?.SetActive(false);
                break;
            case "wait":
                Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "tilt":
                Input.acceleration = new Vector3(float.Parse(argument, CultureInfo.InvariantCulture), 0, 0);
                break;
            default:
                Tap(parts[0], argument);
                break;
        }
        Engine.Frame(FrameTime);
        return Screen();
    }

    public static void Wait(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime)
        {
            Engine.Frame(FrameTime);
        }
    }

    static void Tap(string method, string argument)
    {
        int arguments = argument == null ? 0 : 1;
        var targets = Engine.Objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.GetComponents<MonoBehaviour>())
            .Where(b => b.enabled)
            .Select(b => (behaviour: b, method: b.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == method && m.DeclaringType.Assembly != typeof(MonoBehaviour).Assembly && m.GetParameters().Length == arguments)))
            .Where(t => t.method != null)
            .ToList();
        if (targets.Count == 0)
        {
            Console.Error.WriteLine("No active button calls " + method);
        }
        foreach (var (behaviour, info) in targets)
        {
            object[] args = arguments == 0 ? null
                : new[] { Convert.ChangeType(argument, info.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            try
            {
                info.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                // As the engine does, a script's error goes to the log and the game goes on.
                Debug.Log(e.InnerException);
            }
        }
    }

    /// <summary>The loaded scene's name, then each active object under a Canvas, indented by depth.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder("[" + Application.loadedLevelName + "]\n");
        foreach (var canvas in Engine.Objects.Where(o => o.name == "Canvas" && o.activeInHierarchy))
        {
            Print(screen, canvas.transform, 0);
        }
        return screen.ToString();
    }

    static void Print(StringBuilder screen, Transform node, int depth)
    {
        screen.Append(new string(' ', depth * 2)).Append(node.gameObject.name);
        var text = node.GetComponent<Text>();
        var image = node.GetComponent<Image>();
        if (text != null) screen.Append(": ").Append(text.text);
        if (image != null) screen.Append(image.sprite != null ? " [" + image.sprite.name + "]" : " " + Math.Round(image.fillAmount * 100) + "%");
        screen.Append('\n');
        foreach (var child in node.Cast<Transform>().Where(c => c.gameObject.activeSelf))
        {
            Print(screen, child, depth + 1);
        }
    }
}
