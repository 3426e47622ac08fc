/*
 * Runs one race level from intro to result. Start shows either the control picker or the level
 * intro, HideIntro shows a tutorial or calls StartTheGame, and StartTheGame launches the Prepare
 * coroutine, which spawns the cars, runs a countdown and releases the rigidbodies. On level 1,
 * Prepare also waits until SetFirstLevelStart sets firstLevelIntroShown. EndRace acts only on its
 * first call: a loss destroys both cars and shows game over, while a win first plays the
 * slow-motion ending in TheEnd. Level indexes are 1-based, so per-level lists are read at
 * currentLevelIndex - 1.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RaceManager : MonoBehaviour
{
    public Spline[] trafficPaths;
    public GameObject intro;
    public Text introText;
    public Text timerText;
    public List<Transform> thiefPositions;
    public List<Transform> playerPositions;
    public List<GameObject> playerCars;
    public List<GameObject> thiefCars;
    public List<GameObject> trafficCars;
    public bool gameStarted;
    /// <summary>
    /// Waypoint indexes on trafficPaths[0] where traffic cars spawn; each entry spawns one car, and
    /// indexesForSecondsPath does the same on trafficPaths[1].
    /// </summary>
    public int[] indexesForFirstPath = new int[2];
    public int[] indexesForSecondsPath = new int[2];
    /// <summary>
    /// Thief car indexes already used; Start replaces it with an empty list.
    /// </summary>
    static List<int> generatedThiefCars;

    #region Singleton

    public static RaceManager Instance;
    private void Awake()
    {
        Instance = this;
    }
    #endregion
    public bool firstLevelIntroShown;
    /// <summary>
    /// Index 1 shows the on-screen steering control, and HideIntro treats index 0 as tilt control.
    /// </summary>
    public void SelectControl(int controlIndex)
    {
        GameData.Control = controlIndex;
        GamePlayButtons.Instance.steerControl.SetActive(controlIndex == 1);
        GameTools.Log("Current Level Index " + GameManager.Instance.currentLevelIndex);
        introText.text = GameManager.Instance.IntroMessages[GameManager.Instance.currentLevelIndex - 1];
        intro.SetActive(true);
    }
    void Start()
    {
        if (GameData.FirstTime)
        {
            PlayerPrefs.SetInt(GameData.FIRST_TIME, 1);
            GamePlayButtons.Instance.selectControl.SetActive(true);
        }
        else
        {
            introText.text = GameManager.Instance.IntroMessages[GameManager.Instance.currentLevelIndex - 1];
            intro.SetActive(true);
        }
        generatedThiefCars = new List<int>();

        GoogleAnalytics.Instance.LogScreen("User Is Driving Car Number " + GameData.PlayerCarIndex);
        // Only level 1 starts with this false, so on other levels the wait loop in Prepare is
        // skipped.
        firstLevelIntroShown = GameManager.Instance.currentLevelIndex != 1;
    }
    void InstantiateTrafficCars()
    {
        for (int i = 0; i < indexesForFirstPath.Length; i++)
        {
            Transform startPos = trafficPaths[0].path[indexesForFirstPath[i]];

            // The car spawns 4 units behind the waypoint, facing along it.
            GameObject car = (GameObject)Instantiate(trafficCars[Random.Range(0, trafficCars.Count)], startPos.position + startPos.forward * -4f, startPos.rotation);
            TrafficCars trafficCar = car.GetComponent<TrafficCars>();
            // The car steers toward the waypoint after its spawn point.
            trafficCar.currentPathObject = indexesForFirstPath[i] + 1;
            trafficCar.spline = trafficPaths[0];
        }
        for (int i = 0; i < indexesForSecondsPath.Length; i++)
        {

            Transform startPos = trafficPaths[1].path[indexesForSecondsPath[i]];

            GameObject car = (GameObject)Instantiate(trafficCars[Random.Range(0, trafficCars.Count)], startPos.position + startPos.forward * -4f, startPos.rotation);
            TrafficCars trafficCar = car.GetComponent<TrafficCars>();
            trafficCar.currentPathObject = indexesForSecondsPath[i] + 1;
            trafficCar.spline = trafficPaths[1];
        }
    }
    void InstantiateCars()
    {
        InstantiateThiefCar();
        Instantiate(playerCars[GameData.PlayerCarIndex], playerPositions[GameManager.Instance.currentLevelIndex - 1].position, playerPositions[GameManager.Instance.currentLevelIndex - 1].rotation);
        InstantiateTrafficCars();
        MainAudio.Instance.Play();
    }
    /// <summary>
    /// If the tutorial for the chosen control has not been seen, it is shown and the race is not
    /// started here.
    /// </summary>
    public void HideIntro()
    {
        intro.SetActive(false);
        GameTools.Log("HideIntro");
        if (GameData.Control == 0)
        {
            if (!GameData.TiltTutorialShown)
            {
                GamePlayButtons.Instance.tiltTutorial.SetActive(true);
                return;
            }
        }
        else
        {
            if (!GameData.TouchTutorialShown)
            {
                GamePlayButtons.Instance.touchTutorial.SetActive(true);
                return;
            }
        }

        StartTheGame();
    }

    /// <summary>
    /// Before the race has started this runs the start sequence. Either way it restores the time
    /// scale, so a tutorial opened from a pause, even one during the countdown, resumes the race.
    /// </summary>
    public void StartTheGame()
    {
        GameTools.Log("StartTheGame");
        if (!gameStarted)
        {
            StartCoroutine("Prepare");
        }
        Time.timeScale = 1f;
    }

    IEnumerator Prepare()
    {
        GameTools.Log("Prepare");
        InstantiateCars();
        SmoothFollow.Instance.enabled = true;
        AiCar.Instance.rigidbody.isKinematic = false;
        float aiSpeed = AiCar.Instance.topSpeed;
        // The AI car is held to 7.5 for 2 seconds, then gets its stored top speed plus 0.8 per
        // level; for example, 20 on level 3 becomes 22.4.
        AiCar.Instance.topSpeed = 7.5f;
        yield return new WaitForSeconds(2f);
        AiCar.Instance.topSpeed = aiSpeed + GameManager.Instance.currentLevelIndex * 0.8f;
        SmoothFollow.Instance.target = PlayerCar.Instance.transform;
        SmoothFollow.Instance.arrow.SetActive(true);
        timerText.gameObject.SetActive(true);
        int counter = 3;

        // Counts 3, 2, 1, showing each number for 0.4 seconds.
        while (counter >= 1)
        {
            timerText.text = counter + string.Empty;
            counter--;
            yield return new WaitForSeconds(0.4f);
        }
        timerText.gameObject.SetActive(false);
        // The AI car is frozen again until the first-level intro is dismissed, so it cannot pull
        // away while the player car is still kinematic.
        AiCar.Instance.rigidbody.isKinematic = true;
        GamePlayButtons.Instance.firstLevelIntroText.SetActive(!firstLevelIntroShown);

        while (!firstLevelIntroShown)
        {
            yield return null;
        }

        AiCar.Instance.rigidbody.isKinematic = false;
        PlayerCar.Instance.audio.Play();
        GameTools.Log("Enabling RigidBodies");
        PlayerCar.Instance.rigidbody.isKinematic = false;
        gameStarted = true;
    }
    public void SetFirstLevelStart()
    {
        firstLevelIntroShown = true;
        GameData.FirstLevelIntroShown = true;
        GamePlayButtons.Instance.firstLevelIntroText.SetActive(false);
    }

    bool _raceEnded;
    /// <summary>
    /// The _raceEnded flag makes any repeated call return at once.
    /// </summary>
    public void EndRace(bool won)
    {
        if (_raceEnded)
        {
            return;
        }
        _raceEnded = true;
        PlayerCar.Instance.audio.Stop();
        if (!won)
        {
            Camera.main.gameObject.SetActive(false);
            Destroy(PlayerCar.Instance.gameObject);
            Destroy(AiCar.Instance.gameObject);
            MainAudio.Instance.Stop();
            GameOver();
        }
        else
        {
            StartCoroutine(TheEnd(won));
        }
    }
    IEnumerator TheEnd(bool won)
    {
        AiCar.Instance.audio.Play();
        // At half time scale, the 2-second wait below lasts about 4 real seconds while the camera
        // circles the AI car.
        Time.timeScale = 0.5f;
        SmoothFollow.Instance.distance = 3.36f;
        SmoothFollow.Instance.height = 1.36f;
        SmoothFollow.Instance.rotate = true;
        SmoothFollow.Instance.target = AiCar.Instance.transform;
        PlayerCar.Instance.slowDown = true;
        AiCar.Instance.slowDown = true;
        AiCar.Instance.torqueInput = 1;
        PlayerCar.Instance.torqueInput = 0.25f;
        PlayerCar.Instance.steerInput = 0;
        PlayerCar.Instance.steerDelta = 0;
        yield return new WaitForSeconds(2f);
        // Camera.main is null when no active camera is tagged MainCamera, and the exception is
        // ignored so the cleanup still runs.
        try
        {
            Camera.main.gameObject.SetActive(false);
        }
        catch { }
        Destroy(PlayerCar.Instance.gameObject);
        Destroy(AiCar.Instance.gameObject);
        MainAudio.Instance.Stop();
        Win();
        Time.timeScale = 1f;
        enabled = false;
    }
    void GameOver()
    {
        GamePlayButtons.Instance.gameoveeWindow.SetActive(true);
        GameTools.LevelsForAnalytics[GameManager.Instance.currentLevelIndex].SetGameOverCount();
        AdMob_Manager.Instance.showInterstitial(false);
        GamePlayButtons.Instance.gameUi.SetActive(false);
        enabled = false;
    }
    void Win()
    {
        GamePlayButtons.Instance.wonWindow.SetActive(true);
        AdMob_Manager.Instance.showInterstitial(false);
        GoogleAnalytics.Instance.LogScreen("Level " + GameManager.Instance.currentLevelIndex + " Complete");
        // Only beating the highest unlocked level raises it. Beating level 5 with 5 unlocked gives
        // 6, and a car unlock is shown if 6 is in CarUnlockLevels; replaying level 3 changes
        // nothing.
        if (GameManager.Instance.currentLevelIndex >= GameData.UnlockedLevel)
        {
            GameData.UnlockedLevel++;
            if (GameData.CarUnlockLevels.Contains(GameData.UnlockedLevel)) 
            {
                GamePlayButtons.Instance.carUnlocked.SetActive(true);
            }
        }
        GamePlayButtons.Instance.gameUi.SetActive(false);
    }
    void InstantiateThiefCar()
    {
        // The list is emptied once it holds more than six indexes, so used cars become available
        // again.
        if (generatedThiefCars.Count > 6)
        {
            generatedThiefCars.Clear();
        }
        int carIndex = Random.Range(0, thiefCars.Count);
        var t = Time.time;
        // A new index is drawn while the current one is already in the list.
        while (generatedThiefCars.Contains(carIndex))
        {
            carIndex = Random.Range(0, thiefCars.Count);
            if (Time.time - t > 2f)
            {
                break;
            }
        }
        generatedThiefCars.Add(carIndex);
        Instantiate(thiefCars[carIndex], thiefPositions[GameManager.Instance.currentLevelIndex - 1].position, thiefPositions[GameManager.Instance.currentLevelIndex - 1].rotation);
    }
}
