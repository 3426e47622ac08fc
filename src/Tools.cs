/*
 * Keeps game-wide state in static classes backed by PlayerPrefs. GameData caches saved settings
 * and progress: LoadData fills the cache, and every setter except FirstTime's writes both the
 * cache and PlayerPrefs. LevelForAnalytics counts losses and restarts for one level, saving each
 * count and sending it to Google Analytics. GameTools holds one such entry for each level from 1
 * to 20, along with the pause and garage flags and logging wrappers. LoadData and
 * LoadAnalyticsLevels must run before values are read or counted; otherwise reads see zero
 * defaults and counts restart from zero.
 */
using UnityEngine;
using System.Collections.Generic;
//analytics
public class    LevelForAnalytics
{
    public int Number;

    /// <summary>
    /// The counts live in memory and are written to PlayerPrefs on each increment.
    /// </summary>
    int _loseCount;
    int _restartCount;

    string _loseCountSaveName;
    string _restartCountSaveName;

    /// <summary>
    /// Counts start at 0; each save key joins the level number with a fixed suffix, giving every
    /// level its own pair of keys.
    /// </summary>
    public LevelForAnalytics(int number)
    {
        _loseCount = 0;
        _restartCount = 0;

        Number = number;

        _loseCountSaveName = number + "kel;&s";
        _restartCountSaveName = number + "gh65%$";
    }

    /// <summary>
    /// Replaces the counts with the saved values, or 0 when a key is absent; it must run before the
    /// first increment, or the saved count is overwritten starting from 0.
    /// </summary>
    public void Load()
    {
        _loseCount = PlayerPrefs.GetInt(_loseCountSaveName, 0);
        _restartCount = PlayerPrefs.GetInt(_restartCountSaveName, 0);
    }

    /// <summary>
    /// Adds one loss, saves it and reports a screen view such as "Level 3, Lost 2 Times".
    /// </summary>
    public void SetGameOverCount()
    {
        _loseCount += 1;

        PlayerPrefs.SetInt(_loseCountSaveName, _loseCount);

        GameTools.Log("Level " + Number + ", Lost " + _loseCount + " Times");

        GoogleAnalytics.Instance.LogScreen("Level " + Number + ", Lost " + _loseCount + " Times");
    }

    /// <summary>
    /// Same pattern as SetGameOverCount, for restarts.
    /// </summary>
    public void SetRestartCount()
    {
        _restartCount += 1;

        PlayerPrefs.SetInt(_restartCountSaveName, _restartCount);

        GameTools.Log("Level " + Number + ", Restarted " + _restartCount + " Times");

        GoogleAnalytics.Instance.LogScreen("Level " + Number + ", Restarted " + _restartCount + " Times");
    }
}

public class GameData 
{
    public static int[] CarUnlockLevels = { 2, 4, 6, 8, 10, 12, 14 };
    /// <summary>
    /// In-memory copies; LoadData fills them and the property setters keep them in step with
    /// PlayerPrefs.
    /// </summary>
    static bool     touchTutorialShown;
    static bool     tiltTutorialShown;
    static int      unlockedLevel;
    static int      sounds;
    static int      control;
    static bool     firstTime;
    static int      playerCarIndex;
    static bool     firstLevelIntroShown;



    private static string TOUCH_TUTORIAL_SHOWN_SAVE_NAME = "27fj*&";
    private static string TILT_TUTORIAL_SHOWN_SAVE_NAME = "41kq^#";
    private static string UNLOCKED_LEVEL_SAVE_NAME = "9rui&64";
    private static string SOUNDS_SAVE_NAME = "|W@)(";
    private static string CONTROL_SAVE_NAME = "*(&^%$R";
    private static string FIRST_TIME_SAVE_NAME = "23942u38sfnds";
    private static string PLAYER_CAR_INDEX          = "23298&";
    private static string FIRST_LEVEL_INTRO_SHOWN_SAVE_NAME = "&*^%RJN";


    /// <summary>
    /// Read-only access to some key names, so other classes can write PlayerPrefs directly, as
    /// GamePlayButtons does for the tutorial flags; the car-index and intro keys have no such
    /// accessor.
    /// </summary>
    public static string TILT_TUTORIAL_SHOWN => TILT_TUTORIAL_SHOWN_SAVE_NAME;
    public static string TOUCH_TUTORIAL_SHOWN => TOUCH_TUTORIAL_SHOWN_SAVE_NAME;
    public static string UNLOCKED_LEVEL => UNLOCKED_LEVEL_SAVE_NAME;
    public static string SOUNDS => SOUNDS_SAVE_NAME;
    public static string CONTROL => CONTROL_SAVE_NAME;
    public static string FIRST_TIME => FIRST_TIME_SAVE_NAME;

    public static bool TouchTutorialShown
    {
        get
        {
            return touchTutorialShown;
        }
        set
        {
            touchTutorialShown = value;
            PlayerPrefs.SetInt(TOUCH_TUTORIAL_SHOWN, touchTutorialShown ? 1 : 0);
        }
    }

    public static bool TiltTutorialShown
    {
        get
        {
            return tiltTutorialShown;
        }
        set
        {
            tiltTutorialShown = value;
            PlayerPrefs.SetInt(TILT_TUTORIAL_SHOWN, tiltTutorialShown ? 1 : 0);
        }
    }

    public static int UnlockedLevel
    {
        get
        {
            return unlockedLevel;
        }
        set
        {
            unlockedLevel = value;
            PlayerPrefs.SetInt(UNLOCKED_LEVEL, unlockedLevel);
        }
    }

    /// <summary>
    /// The setter also sets the MainAudio volume, so MainAudio.Instance must exist whenever it
    /// runs.
    /// </summary>
    public static int Sounds
    {
        get
        {
            return sounds;
        }
        set
        {
            sounds = value;
            PlayerPrefs.SetInt(SOUNDS, value);
            MainAudio.Instance.Volume(value);
        }
    }

    /// <summary>
    /// 0 is tilt and 1 is touch, as LogData and the in-race steering panel read it.
    /// </summary>
    public static int Control
    {
        get
        {
            return control;
        }

        set
        {
            control = value;
            PlayerPrefs.SetInt(CONTROL, value);
        }
    }

    /// <summary>
    /// Only the in-memory flag changes; nothing is saved.
    /// </summary>
    public static bool FirstTime
    {
        get
        {
            return firstTime;
        }

        set
        {
            firstTime = value;
        }
    }

    public static int PlayerCarIndex
    {
        get
        {
            return playerCarIndex;
        }
        set
        {
            playerCarIndex = value;

            PlayerPrefs.SetInt(PLAYER_CAR_INDEX, value);
        }
    }

    public static bool FirstLevelIntroShown
    {
        get
        {
            return firstLevelIntroShown;
        }
        set
        {
            firstLevelIntroShown = value;

            PlayerPrefs.SetInt(FIRST_LEVEL_INTRO_SHOWN_SAVE_NAME, firstLevelIntroShown ? 1 : 0);
        }
    }

    /// <summary>
    /// Defaults when a key is absent: tutorials not shown, unlocked level 1, sounds on (1), control
    /// 0, car index 0, intro not shown.
    /// </summary>
    public static void LoadData()
    {
        touchTutorialShown = PlayerPrefs.GetInt(TOUCH_TUTORIAL_SHOWN, 0) == 1;
        tiltTutorialShown = PlayerPrefs.GetInt(TILT_TUTORIAL_SHOWN, 0) == 1;

        unlockedLevel = PlayerPrefs.GetInt(UNLOCKED_LEVEL, 1);

        sounds = PlayerPrefs.GetInt(SOUNDS, 1);

        // MainAudio.Instance must already exist when this runs.
        MainAudio.Instance.Volume(sounds);

        control = PlayerPrefs.GetInt(CONTROL);

        // FirstTime is true while the saved value is 0 or the key is absent.
        firstTime = PlayerPrefs.GetInt(FIRST_TIME_SAVE_NAME, 0) == 0;

        playerCarIndex = PlayerPrefs.GetInt(PLAYER_CAR_INDEX);

        firstLevelIntroShown = PlayerPrefs.GetInt(FIRST_LEVEL_INTRO_SHOWN_SAVE_NAME, 0) == 1;
    }

    /// <summary>
    /// Prints "On" when sounds is 1, as the in-game toggles treat it.
    /// </summary>
    public static void LogData()
    {
        GameTools.Log(string.Format("Sound Is {0}\nMusic Is {1}\nControl IS {2}\nTouch Tutorial Is {3}\nTilt Tutorial Is {4}\nUnlocked Level: {5}",
                                      // Sound is
                                      sounds == 1 ? "On" : "Off",
                                      // Music is
                                      sounds == 1 ? "On" : "Off",
                                      // Control is
                                      control == 0 ? "Tilt" : "Touch",
                                      // Touch tutorial is
                                      touchTutorialShown ? "Shown" : "Not Shown",
                                      // Tilt tutorial is
                                      tiltTutorialShown ? "Shown" : "Not Shown",
                                      // Unlocked level
                                      unlockedLevel
                                   ));
    }
}

public class GameTools 
{
    /// <summary>
    /// paused is set by the in-race pause and resume handlers; garage is set when leaving a race
    /// for the garage and is cleared by GarageButtons.Start.
    /// </summary>
    public static bool paused;
    public static bool garage = false;

    /// <summary>
    /// Keys run from 1 to 20, so any index used to look up an entry, such as GameManager's
    /// currentLevelIndex, must be in that range or the lookup throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<int, LevelForAnalytics> LevelsForAnalytics = new Dictionary<int, LevelForAnalytics>()
    {
        {
            1, new LevelForAnalytics(1)
        },
        {
            2, new LevelForAnalytics(2)
        },
        {
            3, new LevelForAnalytics(3)
        },
        {
            4, new LevelForAnalytics(4)
        },
        {
            5, new LevelForAnalytics(5)
        },
        {
            6, new LevelForAnalytics(6)
        },
        {
            7, new LevelForAnalytics(7)
        },
        {
            8, new LevelForAnalytics(8)
        },
        {
            9, new LevelForAnalytics(9)
        },
        {
            10, new LevelForAnalytics(10)
        },
        {
            11, new LevelForAnalytics(11)
        },
        {
            12, new LevelForAnalytics(12)
        },
        {
            13, new LevelForAnalytics(13)
        },
        {
            14, new LevelForAnalytics(14)
        },
        {
            15, new LevelForAnalytics(15)
        },
        {
            16, new LevelForAnalytics(16)
        },
        {
            17, new LevelForAnalytics(17)
        },
        {
            18, new LevelForAnalytics(18)
        },
        {
            19, new LevelForAnalytics(19)
        },
        {
            20, new LevelForAnalytics(20)
        },
    };

    /// <summary>
    /// Loads each level's saved counts into its entry.
    /// </summary>
    public static void LoadAnalyticsLevels()
    {
        // Order does not matter, since each entry reads only its own keys.
        foreach(KeyValuePair<int, LevelForAnalytics> item in LevelsForAnalytics)
        {
            item.Value.Load();
        }
    }

    /// <summary>
    /// Hand on to the player's log and the debug lines.
    /// </summary>
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    /// <summary>
    /// Draws a line that lasts one frame and shows in the Scene view, or in the Game view when
    /// gizmos are on.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        Debug.DrawLine(start, end, color);
    }
}
