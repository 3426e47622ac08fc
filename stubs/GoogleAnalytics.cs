// Stand-in for the analytics service: nothing is sent; each screen goes to the log and is kept, in order, in Screens.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalytics
{
    public static readonly GoogleAnalytics Instance = new GoogleAnalytics();

    public readonly List<string> Screens = new List<string>();

    public void LogScreen(string screen)
    {
        Screens.Add(screen);
        Debug.Log("Analytics: " + screen);
    }
}
