using UnityEngine;

/// <summary>
/// Game state kept across scenes. Levels are 1-based. Loads the saved game once, in Start, after
/// every singleton's Awake has run.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public int currentLevelIndex = 1;
    public string[] IntroMessages;
    public string GameUrl;
    public string BundleId;
    public bool Race;

    void Start()
    {
        GameData.LoadData();
        GameTools.LoadAnalyticsLevels();
        GameData.LogData();
    }
}
