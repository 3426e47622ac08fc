/*
 * Each fact boots the game, types console commands through the Game helper, and checks what they
 * leave behind: the screen text of the last command, the singletons, PlayerPrefs, Time.timeScale
 * and the error log. Game.Boot resets the engine and shared statics first. Parallel runs are
 * turned off because every test works on the same static state. Most in-race facts start from
 * Game.Race, which plays through the level pick, control choice, intro, tutorial and countdown
 * before anything is checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job of the game, played through the start.</summary>
public class JobTests
{
    [Fact]
    public void PickLevel()
    {
        Game.Boot();
        // With only level 1 unlocked, picking level 3 is refused with a message window, and that
        // window is hidden before the next pick goes through.
        Assert.Contains("Level 3 is locked", Game.Type("LevelButtons 3"));
        GameData.UnlockedLevel = 3;
        var screen = Game.Type("hide Window", "LevelButtons 3", "wait 1");
        Assert.Contains("CarView", screen);
        Assert.DoesNotContain("LevelsView", screen);
        // Button numbers and currentLevelIndex match, so button 3 gives index 3.
        Assert.Equal(3, GameManager.Instance.currentLevelIndex);
        // The one-decimal check expects the garage camera to have reached its near position within
        // the one second waited above.
        var garage = Game.Find<GarageButtons>("GarageButtons");
        Assert.Equal(garage.nearCam.localPosition.z, garage.camTransform.localPosition.z, 1);
    }

    [Fact]
    public void BrowseCars()
    {
        Game.Boot();
        // Scrolling back from the first car shows Police Car 3, which is locked until level 5, so
        // the shown model changes while GameData.PlayerCarIndex stays 0.
        var screen = Game.Type("LevelButtons 1", "ScrollCars -1");
        Assert.NotNull(Game.Find("Police Car 3"));
        Assert.Null(Game.Find("Police Car 1"));
        Assert.Contains("TopSpeed 90%", screen);
        Assert.Contains("CarLockText: Car Unlocks in level 5", screen);
        Assert.Equal(0, GameData.PlayerCarIndex);
        // Once level 2 is unlocked, two forward scrolls land on a car that can be chosen, and the
        // test expects 1 stored under that pref key.
        GameData.UnlockedLevel = 2;
        screen = Game.Type("ScrollCars 1", "ScrollCars 1");
        Assert.DoesNotContain("CarLock", screen);
        Assert.Equal(1, PlayerPrefs.GetInt("23298&"));
    }

    [Fact]
    public void StartLoadsTheCity()
    {
        Game.Boot();
        // Car 1 needs level 3, so Start stays in the garage with the unlock message; after
        // scrolling back to car 0, Start loads the city and logs the choice.
        Assert.Contains("Unlock Level 3 To Unlock It", Game.Type("LevelButtons 1", "ScrollCars 1", "Click Start"));
        Assert.StartsWith("[City]", Game.Type("ScrollCars -1", "Click Start"));
        Assert.Contains("Analytics: Selected Car: 0", Game.Log.ToString());
    }

    [Fact]
    public void Settings()
    {
        Game.Boot();
        var rig = Game.Find("CameraRig").transform;
        var screen = Game.Type("wait 1", "Click Settings");
        // The rig is expected at about 2 degrees on the level view after one second, and at about
        // 182 after a round trip to the car view below.
        Assert.Equal(2, rig.eulerAngles.y, 0);
        Assert.Contains("Sounds [Sound On]", screen);
        Assert.Contains("Control [Tilt]", screen);
        // Each click toggles its setting: sound goes from on to off and mutes the music source,
        // and control goes from tilt to touch and saves 1.
        screen = Game.Type("Click Sounds", "Click Control");
        Assert.Contains("Sounds [Sound Off]", screen);
        Assert.Contains("Control [Touch]", screen);
        Assert.Equal(0, Game.Find<AudioSource>("MainAudio").volume);
        // The default of 1 passed to GetInt means this reads 0 only if the muted setting was
        // saved.
        Assert.Equal(0, PlayerPrefs.GetInt(GameData.SOUNDS, 1));
        Assert.Equal(1, PlayerPrefs.GetInt(GameData.CONTROL));
        Assert.Contains("LevelsView", Game.Type("Click BackFromSettings"));
        screen = Game.Type("LevelButtons 1", "wait 1", "Click BackFromCars", "wait 1");
        Assert.Contains("LevelsView", screen);
        Assert.Equal(182, rig.eulerAngles.y, 0);
    }

    [Fact]
    public void GarageAfterAWonRaceOpensTheNextLevel()
    {
        // Race(1, 2) starts with level 2 already unlocked, so winning level 1 and going to the
        // garage lands on level 2; winning level 20 keeps the index at 20.
        Game.Race(1, 2);
        RaceManager.Instance.EndRace(true);
        // The win window shows up within the 4.1 seconds waited after EndRace.
        Assert.Contains("WonWindow: Click Next/Restart/Garage", Game.Type("wait 4.1"));
        var screen = Game.Type("Click Garage", "");
        Assert.StartsWith("[Garage]", screen);
        Assert.Contains("CarView", screen);
        Assert.Equal(2, GameManager.Instance.currentLevelIndex);
        Game.Race(20, 20);
        RaceManager.Instance.EndRace(true);
        Game.Type("wait 4.1", "Click Garage", "");
        Assert.Equal(20, GameManager.Instance.currentLevelIndex);
    }

    [Fact]
    public void FirstLaunchPicksTheControl()
    {
        Game.Boot();
        // On a first launch the city opens with the control chooser; choosing 1 saves it and
        // brings up the level 1 intro with the on-screen steering control.
        Assert.Contains("SelectControl", Game.Type("LevelButtons 1", "Click Start", ""));
        var screen = Game.Type("SelectControl 1", "hide SelectControl");
        Assert.Equal(1, PlayerPrefs.GetInt(GameData.CONTROL));
        Assert.Contains("IntroText: Level 1: a thief", screen);
        Assert.Contains("SteerControl", screen);
    }

    [Fact]
    public void HideIntroShowsTheTutorialOnce()
    {
        Game.City();
        // The first HideIntro shows the touch tutorial instead of spawning the thief; only after
        // the tutorial is dismissed does a second HideIntro spawn it.
        Assert.Contains("TouchTutorial", Game.Type("HideIntro"));
        Assert.Null(Game.Find("Thief Car"));
        Game.Type("Click TouchTutorial", "hide TouchTutorial", "HideIntro");
        Assert.NotNull(Game.Find("Thief Car"));
    }

    [Fact]
    public void StartTheGameSpawnsAndCountsDown()
    {
        Game.City(1, 3);
        Game.Type("ScrollCars 1");
        // The index is also set directly, so the spawn below uses GameData.PlayerCarIndex 1 and
        // the player car comes out as Police Car 2.
        GameData.PlayerCarIndex = 1;
        Game.Type("HideIntro", "Click TouchTutorial", "StartTheGame", "hide TouchTutorial");
        AiCar thief = AiCar.Instance;
        PlayerCar player = PlayerCar.Instance;
        // Subtracting z - 40 from the position forces z to 40, so this compares only x and y and
        // expects the thief on the centre line at ground level.
        Assert.Equal(new Vector3(0, 0, 40), thief.transform.position - new Vector3(0, 0, thief.transform.position.z - 40));
        Assert.Equal("Police Car 2", player.gameObject.name);
        // Four traffic cars are active, and until the countdown ends the thief drives at top speed
        // 7.5 while the player car stays kinematic.
        Assert.Equal(4, Engine.Objects.Count(o => o.name == "Traffic Car" && o.activeInHierarchy));
        Assert.Equal(7.5f, thief.topSpeed);
        Assert.False(thief.rigidbody.isKinematic);
        Assert.True(player.rigidbody.isKinematic);
        // After 2.1 seconds the timer reads 3 and the thief's top speed has risen to 14.8. At 3.6
        // seconds the first-level intro freezes the thief, and SetFirstLevelStart then releases
        // both cars and starts the engine sound.
        Assert.Contains("Timer: 3", Game.Type("wait 2.1"));
        Assert.Equal(14.8f, thief.topSpeed, 3);
        Assert.Contains("FirstLevelIntro", Game.Type("wait 1.5"));
        Assert.True(thief.rigidbody.isKinematic);
        Game.Type("SetFirstLevelStart");
        Assert.False(player.rigidbody.isKinematic);
        Assert.False(thief.rigidbody.isKinematic);
        Assert.True(player.audio.isPlaying);
    }

    [Fact]
    public void Drive()
    {
        Game.Race();
        var car = PlayerCar.Instance;
        // Gas for one second should pass 3 units per second forward, and braking for 0.3 seconds
        // must cut that by more than 1.
        Game.Type("Click Gas", "wait 1");
        float speed = car.rigidbody.velocity.z;
        Assert.True(speed > 3);
        Game.Type("Click Brake", "wait 0.3");
        Assert.True(car.rigidbody.velocity.z < speed - 1);
        Game.Type("Click Gas", "Click Left", "wait 0.5");
        // A left turn is a negative yaw, which eulerAngles reports as 270 to 359.
        Assert.InRange(car.transform.eulerAngles.y, 270, 359);
        Game.Type("Click NoSteer");
        Assert.Equal(0, car.steerInput);
        // The car is moved 4 to the side and pitched 5 degrees so that Reset has something to
        // undo: it brings x back near 0 and levels the pitch.
        car.transform.position = new Vector3(4, 0, car.transform.position.z);
        car.transform.rotation = Quaternion.Euler(5, 0, 0);
        Game.Type("Click Reset");
        Assert.Equal(0, car.transform.position.x, 1);
        Assert.Equal(0, car.transform.eulerAngles.x);
        // The camera button toggles: the first click parents the main camera to the car at its
        // inside-camera point, and the second unparents it.
        Game.Type("Click Camera");
        Assert.Same(car.transform, Camera.main.transform.parent);
        Assert.Equal(car.insideCamera.position, Camera.main.transform.position);
        Game.Type("Click Camera");
        Assert.Null(Camera.main.transform.parent);
    }

    [Fact]
    public void RammingWinsAndLettingItGetAwayLoses()
    {
        Game.Race();
        var thief = AiCar.Instance.transform;
        var player = PlayerCar.Instance.transform;
        // Each pass moves the player 20 to the side and then back onto the thief, and each contact
        // takes half of the life bar: 1, then 0.5, then 0, at which point the game drops to half
        // speed.
        for (int hit = 0; hit < 2; hit++)
        {
            Assert.Equal(1 - hit * 0.5f, Game.Fill("ThiefLife"));
            player.position = thief.position + Vector3.right * 20;
            Game.Type("wait 0.05");
            player.position = thief.position;
            Game.Type("wait 0.05");
        }
        Assert.Equal(0, Game.Fill("ThiefLife"));
        Assert.Equal(0.5f, Time.timeScale);

        Game.Race();
        // Moving the player 70 behind fills the distance bar in one step; the next frame shows the
        // game-over window, and no main camera remains.
        PlayerCar.Instance.transform.position += Vector3.forward * -70;
        Game.Step();
        Assert.Equal(1, GamePlayButtons.Instance.distanceFill.fillAmount);
        var screen = Game.Type("");
        Assert.Contains("GameOverWindow", screen);
        Assert.Null(Camera.main);
    }

    [Fact]
    public void WonAndLostEndings()
    {
        Game.Race();
        // A win runs at half speed with the chase camera on the thief. After 4.1 seconds the win
        // window replaces the game UI, level 2 is saved as unlocked, time is back to normal speed,
        // and an analytics screen and an ad request are logged.
        RaceManager.Instance.EndRace(true);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Same(AiCar.Instance.transform, SmoothFollow.Instance.target);
        var screen = Game.Type("wait 4.1");
        Assert.Contains("WonWindow", screen);
        Assert.Contains("Won: You caught the thief!", screen);
        Assert.Contains("CarUnlocked", screen);
        Assert.DoesNotContain("GameUi", screen);
        Assert.Equal(2, PlayerPrefs.GetInt(GameData.UNLOCKED_LEVEL));
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("Level 1 Complete", GoogleAnalytics.Instance.Screens);
        Assert.Contains("Ad: interstitial requested", Game.Log.ToString());

        Game.Race();
        // A loss shows the game-over window on the next frame, removes the thief and records the
        // first loss for level 1.
        RaceManager.Instance.EndRace(false);
        screen = Game.Type("");
        Assert.Contains("GameOverWindow", screen);
        Assert.Null(Game.Find("Thief Car"));
        Assert.Contains("Level 1, Lost 1 Times", GoogleAnalytics.Instance.Screens);
        Assert.Contains("Ad: interstitial requested", Game.Log.ToString());
    }

    [Fact]
    public void PauseMenu()
    {
        Game.Race();
        // Pause stops time and the engine sound, and the pause Sound button mutes both the car and
        // the music.
        var screen = Game.Type("Click Pause");
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("PauseWindow", screen);
        Assert.False(PlayerCar.Instance.audio.isPlaying);
        Game.Type("Click Sound");
        Assert.Equal(0, PlayerCar.Instance.audio.volume);
        Assert.Equal(0, Game.Find<AudioSource>("MainAudio").volume);
        // Switching to tilt while paused makes Resume show the tilt tutorial instead of the
        // steering buttons, and time stays stopped until that tutorial is dismissed.
        Assert.Contains("Control [Tilt]", Game.Type("Click Control", "Click Resume", "Click Pause"));
        Assert.Contains("TiltTutorial", screen = Game.Type("Click Resume"));
        Assert.DoesNotContain("SteerControl", screen);
        Assert.Equal(0, Time.timeScale);
        Game.Type("Click TiltTutorial", "StartTheGame", "hide TiltTutorial");
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("Level 1, Restarted 2 Times", GoogleAnalytics.Instance.Screens);
        // Rate only logs the address it opens.
        Game.Type("Click Rate");
        Assert.Contains("Open URL: https://store.example/app?id=com.example.carchase", Game.Log.ToString());
        // Play Again and Restart both reload behind a loading screen that waits for Hide and then
        // ask for the control again; Menu returns to the garage.
        Assert.Contains("Loading...", Game.Type("Click Pause", "Click Play Again"));
        Assert.Contains("SelectControl", screen = Game.Type("Hide"));
        Assert.DoesNotContain("Loading", screen);
        Assert.Contains("SelectControl", Game.Type("Click Restart", "Hide"));
        Assert.StartsWith("[Garage]", Game.Type("Click Menu"));
    }

    [Fact]
    public void AfterTheRace()
    {
        Game.Race();
        RaceManager.Instance.EndRace(false);
        // After a loss the window offers only Restart and Menu, and Restart reloads the city with
        // the control chooser.
        Assert.Contains("GameOverWindow: Click Restart/Menu", Game.Type(""));
        var screen = Game.Type("Click Restart", "");
        Assert.StartsWith("[City]", screen);
        Assert.Contains("SelectControl", screen);
        Game.Race();
        RaceManager.Instance.EndRace(true);
        Game.Type("wait 4.1");
        // Next after winning level 1 opens level 2, while Next from level 20 keeps the index at
        // 20.
        Assert.StartsWith("[City]", Game.Type("Click Next"));
        Assert.Equal(2, GameManager.Instance.currentLevelIndex);
        GameManager.Instance.currentLevelIndex = 20;
        Game.Type("Click Next");
        Assert.Equal(20, GameManager.Instance.currentLevelIndex);
    }

    [Fact]
    public void ThiefSteersRoundWallsAndTurnsAtTriggers()
    {
        Game.Race();
        PlayerCar.Instance.maxDistance = 1000;
        var thief = AiCar.Instance;
        // Four units right of the centre line at z 100, the thief steers slightly left, reaching
        // -0.04 after two steps.
        thief.transform.position = new Vector3(4, 0, 100);
        Game.Step(2);
        Assert.Equal(-0.04f, thief.steerInput, 3);
        float yaw = 0;
        // The turn near z 390 is tried up to ten times, each from a straight start, until the
        // thief has turned more than 5 degrees. Repeat maps yaw into -180..180, so 270 becomes
        // -90, and a turn of 60 to 100 degrees either way passes.
        for (int tries = 0; tries < 10 && yaw == 0; tries++)
        {
            thief.transform.position = new Vector3(0, 0, 390);
            thief.transform.rotation = Quaternion.identity;
            Game.Type("wait 0.8");
            yaw = Mathf.Repeat(thief.transform.eulerAngles.y + 180, 360) - 180;
            if (Mathf.Abs(yaw) < 5) yaw = 0;
        }
        Assert.InRange(Mathf.Abs(yaw), 60, 100);
    }

    [Fact]
    public void TrafficFollowsItsPathAndLoops()
    {
        Game.Race();
        var car = Engine.Objects.Where(o => o.name == "Traffic Car" && o.activeInHierarchy).Select(o => o.GetComponent<TrafficCars>()).First();
        // A traffic car starts out heading for path node 1 and gets more than 5 closer to it
        // within two seconds. Placed on node 5 while aiming at it, the car moves its target back
        // to node 0 after one step.
        Assert.Equal(1, car.currentPathObject);
        var node = car.spline.path[1].position;
        float before = Vector3.Distance(car.transform.position, node);
        Game.Type("wait 2");
        Assert.True(Vector3.Distance(car.transform.position, node) < before - 5);
        car.currentPathObject = 5;
        car.transform.position = car.spline.path[5].position;
        Game.Step();
        Assert.Equal(0, car.currentPathObject);
    }

    [Fact]
    public void CamerasFollowThePlayerAndPointAtTheThief()
    {
        Game.Race();
        Game.Type("Click Gas", "wait 1");
        var camera = Camera.main.transform;
        var car = PlayerCar.Instance.transform;
        Vector3 behind = car.position - camera.position;
        // After a second of gas the main camera is 8 units behind the car horizontally and faces
        // it within a dot product of 0.9.
        Assert.Equal(8, new Vector3(behind.x, 0, behind.z).magnitude, 0);
        Assert.True(Vector3.Dot(camera.forward, behind.normalized) > 0.9f);
        // Shifting the thief 20 sideways checks that the arrow re-aims at it on the next frame.
        AiCar.Instance.transform.position += Vector3.right * 20;
        Game.Type("");
        var arrow = Game.Find("Arrow").transform;
        Assert.True(Vector3.Dot(arrow.forward, (AiCar.Instance.transform.position - arrow.position).normalized) > 0.99f);
    }

    [Fact]
    public void FpsLabel()
    {
        Game.City();
        // The last word of the FPS line is parsed as a number and must lie between 50 and 61.
        var label = Game.Type("wait 1").Split('\n').First(l => l.Contains("FPS:"));
        Assert.InRange(int.Parse(label.Split(' ').Last()), 50, 61);
    }

    [Fact]
    public void SavedGameAndLossCountsSurviveARestart()
    {
        // The same temp file is passed to each Boot, so the second boot reads back what the first
        // run stored: unlocked level 4, sound off from the pause menu, control 1, and a loss count
        // that reaches 2.
        string save = Path.GetTempFileName();
        Game.Race(1, 4, save);
        Assert.Equal(1, GameData.Sounds);
        Game.Type("Click Pause", "Click Sound");
        RaceManager.Instance.EndRace(false);
        Game.Boot(save);
        Assert.Equal(4, GameData.UnlockedLevel);
        Assert.Equal(0, GameData.Sounds);
        Assert.Equal(1, GameData.Control);
        Game.Race(1, 4, save);
        RaceManager.Instance.EndRace(false);
        Assert.Contains("Level 1, Lost 2 Times", GoogleAnalytics.Instance.Screens);
        File.Delete(save);
    }

    [Fact]
    public void SingletonsSurviveLoadsAndDuplicatesGo()
    {
        Game.Boot();
        var manager = GameManager.Instance;
        var music = MainAudio.Instance;
        Game.Type("LevelButtons 1", "Click Start", "");
        Assert.Same(manager, GameManager.Instance);
        Assert.Same(music, MainAudio.Instance);
        Assert.NotNull(LoadingScript.Instance);
        // Adding a second GameManager destroys the new object, which Unity's overloaded equality
        // reports as null, and the first instance remains.
        var duplicate = new GameObject("Second Manager");
        duplicate.AddComponent<GameManager>();
        Assert.True(duplicate == null);
        Assert.Same(manager, GameManager.Instance);
    }

    [Fact]
    public void LoadingScreenHidesUnlessToldToStay()
    {
        // Boot lands in the garage with the loading screen already hidden. With DontHideAutomat
        // set, a reload into the city keeps "Loading..." on screen until Hide.
        var screen = Game.Boot();
        Assert.StartsWith("[Garage]", screen);
        Assert.DoesNotContain("Loading", screen);
        LoadingScript.Instance.DontHideAutomat = true;
        LoadingScript.LevelName = "City";
        LoadingScript.Instance.gameObject.SetActive(true);
        screen = Game.Type("wait 1");
        Assert.StartsWith("[City]", screen);
        Assert.Contains("Loading...", screen);
        Assert.DoesNotContain("Loading", Game.Type("Hide"));
    }

    [Fact]
    public void DebugParts()
    {
        Game.City();
        // The tilt console command sets the tilt and echoes it on screen.
        Assert.Contains("Tilt: 0.3", Game.Type("tilt 0.3"));
        var agent = new GameObject("Agent").AddComponent<NavMeshAgent>();
        // The agent should cover 3 to 4 units toward x 10 in one second, with the follower behind
        // it but past x 1 and facing along +x.
        agent.destination = new Vector3(10, 0, 0);
        var follower = new GameObject("Follower").AddComponent<AiCarTest>();
        follower.target = agent;
        follower.moveSpeed = 5;
        follower.wheels = new List<Transform>();
        Game.Type("wait 1");
        Assert.InRange(agent.transform.position.x, 3, 4);
        Assert.InRange(follower.transform.position.x, 1, agent.transform.position.x);
        Assert.True(follower.transform.forward.x > 0.99f);
    }
}
