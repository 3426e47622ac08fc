/*
 * Handles the race-scene UI buttons: each passes a string to Click, which switches on it to pause
 * or resume, drive and steer the player car, toggle sound, controls and camera, or change scene.
 * To change scene, it sets LoadingScript.LevelName and activates the LoadingScript object. State
 * is shared through statics: GameTools.paused and Time.timeScale for pausing, GameTools.garage for
 * the trip back to the garage, GameData for saved settings, and the Instance singletons of
 * PlayerCar, GameManager, SmoothFollow and MainAudio. FillLife sets the thief bar at once, while
 * the ImageFill coroutine eases it over time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GamePlayButtons : MonoBehaviour 
{
	/// <summary>
	/// Panels that Click shows and hides; the pause window and the game HUD are always swapped
	/// against each other.
	/// </summary>
	public GameObject gameUi;
	public GameObject pauseWindow;
	public GameObject gameoveeWindow;
	public GameObject wonWindow;
	public GameObject carUnlocked;
    public GameObject selectControl;
    public GameObject steerControl;
    public GameObject tiltTutorial;
    public GameObject touchTutorial;
    public GameObject firstLevelIntroText;

    public ImgButton musicButton;
    public ImgButton soundButton;
    public ImgButton controlButton;
    public Image distanceFill;
    public Image thiefLifeFill;

    int _camFlag = 0;

    /// <summary>
    /// Assigned in Awake, so other scripts can reach it from their Start onward; a second instance
    /// in the scene would replace it.
    /// </summary>
    public static GamePlayButtons Instance;

	private void Awake ()
    {
        Instance = this;
	}

	/// <summary>
	/// Reads GameData.Control, so GameData.LoadData must have run first; control 1 (touch) shows
	/// the on-screen steering and 0 (tilt) hides it.
	/// </summary>
	void Start () 
    {
        // Update Control UI Settings
        steerControl.SetActive(GameData.Control == 1);
	}

	/// <summary>
	/// The message must match a case label exactly, including spaces and letter case; any other
	/// string falls through the switch and does nothing.
	/// </summary>
	public void Click(string message)
	{
        switch(message)
        {
            case "Pause":

                // Stops the car's audio and freezes physics and animation by setting timeScale to
                // 0; the pause window's toggles are redrawn from the saved settings.
                PlayerCar.Instance.audio.Pause();

                GameTools.paused = true;
                Time.timeScale = 0;

                pauseWindow.SetActive(true);
                gameUi.SetActive(false);

                soundButton.ChangeSprite(GameData.Sounds == 1);
                controlButton.ChangeSprite(GameData.Control == 0);

                break;			

            case "Resume":

                // Time.timeScale is not restored here: it becomes 1 only when the tutorial for the
                // current control scheme was already seen, and otherwise stays 0 while that
                // tutorial panel is open.
                GameTools.paused = false;

                GameTools.LevelsForAnalytics[GameManager.Instance.currentLevelIndex].SetRestartCount();

                PlayerCar.Instance.audio.Play();
				
				pauseWindow.SetActive(false);
                gameUi.SetActive(true);

                // Tilt Tutorial
                // Check if Control is Tilt
                if(GameData.Control == 0)
                {
                    // check if Not Shown
                    if(!GameData.TiltTutorialShown)
                    {
                        // Set True
                        PlayerPrefs.SetInt(GameData.TILT_TUTORIAL_SHOWN, 1);

                        // Only the saved key is written; the in-memory GameData.TiltTutorialShown
                        // stays false until the "TiltTutorial" message sets it.
                        tiltTutorial.SetActive(true);
                    }

                    else
                    {
                        Time.timeScale = 1;
                    }   
                }

                // Touch Tutorial
                else
                {
                    // check if Not Shown
                    if(!GameData.TouchTutorialShown)
                    {
                        // Set True
                        PlayerPrefs.SetInt(GameData.TOUCH_TUTORIAL_SHOWN, 1);

                        // As with tilt, only the saved key changes here; the "TouchTutorial"
                        // message sets the in-memory flag.
                        touchTutorial.SetActive(true);
                    }

                    else
                    {
                        Time.timeScale = 1;
                    }
                }

                break;				
		    
            // Time is unfrozen first, because timeScale is global and would stay 0 into the next
            // scene; music stops and a banner ad is shown before this HUD object is hidden.
            case "Menu":

                GameTools.paused = false;
                Time.timeScale = 1;

                MainAudio.Instance.Stop();
                LoadingScript.Instance.DontHideAutomat = false;
				LoadingScript.LevelName = "Garage";
			
				LoadingScript.Instance.gameObject.SetActive(true);

                AdmobAd.Instance().ShowBannerAd();

                gameObject.SetActive(false);

			    break;			
    
            case "Rate":

                // The store link is the game URL with the bundle id appended.
                Application.OpenURL(GameManager.Instance.GameUrl + GameManager.Instance.BundleId);
               
                break;			
            
            // Reloads the current scene, clears the race flag and stops the car audio;
            // DontHideAutomat is set true here, unlike Menu, Garage and Next, which set it false.
            case "Play Again":

                GameTools.paused = false;
                Time.timeScale = 1;

                GameManager.Instance.Race = false;

                PlayerCar.Instance.audio.Stop();

                LoadingScript.Instance.DontHideAutomat = true;
				LoadingScript.LevelName = Application.loadedLevelName;

                LoadingScript.Instance.gameObject.SetActive(true);

                gameObject.SetActive(false);

                break;				
    
            case "Garage":

                // The index is advanced before the garage loads, but not past level 20, the last
                // key in LevelsForAnalytics. GarageButtons.Start sees the garage flag and opens
                // this level directly.
                if(GameManager.Instance.currentLevelIndex < 20)
                {
                    // Example: finishing level 7 stores 8; at 20 the value stays 20.
                    GameManager.Instance.currentLevelIndex += 1;
                }

                GameTools.paused = false;
                GameTools.garage = true;
                Time.timeScale = 1;

                MainAudio.Instance.Stop();
				
				LoadingScript.Instance.DontHideAutomat = false;
				LoadingScript.LevelName = "Garage";
			
				LoadingScript.Instance.gameObject.SetActive(true);

                AdmobAd.Instance().ShowBannerAd();

                gameObject.SetActive(false);

                break;			

            case "Sound":

                // Toggles between 0 and 1; the GameData setter saves the value and sets the
                // MainAudio volume, and the car's audio volume is set to the same 0 or 1.
                GameData.Sounds = GameData.Sounds == 1 ? 0 : 1;

                PlayerCar.Instance.audio.volume = GameData.Sounds;
                MainAudio.Instance.Volume(GameData.Sounds);

                break;			
    
            case "Control":

				// Flips between tilt (0) and touch (1) and saves the choice; the steering panel is
				// shown only for touch.
				GameData.Control = GameData.Control == 0 ? 1 : 0;

                steerControl.SetActive(GameData.Control == 1);
                
				break;			
            
            case "Reset":

                PlayerCar.Instance.Reset();

                GameTools.Log("Reset");

                break;				
    
            // Same reload path as Play Again, but the car audio is not stopped and DontHideAutomat
            // keeps whatever value it already had.
            case "Restart":

                GameTools.paused = false;
                Time.timeScale = 1;

                GameManager.Instance.Race = false;

                LoadingScript.LevelName = Application.loadedLevelName;

                LoadingScript.Instance.gameObject.SetActive(true);

                gameObject.SetActive(false);

                break;				

            case "Brake":

                GameTools.Log("Brake");

                // Brake and gas share torqueInput (-1 brake, 1 gas, 0 on release), so releasing
                // either button also clears the other's input.
                PlayerCar.Instance.torqueInput = -1;

                break;			
            
            case "EndBrake":

                GameTools.Log("EndBrake");

                PlayerCar.Instance.torqueInput = 0;

                break;				
    
            case "Gas":

                GameTools.Log("Gas");

                // Besides the torque input, a force of magnitude 1 along the car's forward axis is
                // added once on the press.
                PlayerCar.Instance.rigidbody.AddForce(PlayerCar.Instance.transform.forward * 1);

                PlayerCar.Instance.torqueInput = 1;

                break;			
            
            case "EndGas":

                GameTools.Log("End Gas");

                PlayerCar.Instance.torqueInput = 0;

                break;				
    
            case "Left":

                 // Left and Right set only the steering rate (±2.5); NoSteer zeroes both the rate
                 // and the current steer input.
                 PlayerCar.Instance.steerDelta = -2.5f;

                break;			
            
            case "NoSteer":

                PlayerCar.Instance.steerDelta = 0;
                PlayerCar.Instance.steerInput = 0;

                break;				
            
            case "Right":

                PlayerCar.Instance.steerDelta = 2.5f;

                break;

            case "Next":

                // Stops at 20, the last key in GameTools.LevelsForAnalytics: at 19 the index
                // becomes 20 and the City scene loads, and from 20 the button does nothing.
                if(GameManager.Instance.currentLevelIndex > 19)
                {
                    return;
                }

                GameManager.Instance.currentLevelIndex += 1;
                LoadingScript.LevelName = "City";
                LoadingScript.Instance.DontHideAutomat = false;

                LoadingScript.Instance.gameObject.SetActive(true);

                break;            

            case "TouchTutorial":

                // Sets the in-memory flag and saves it through the GameData setter.
                GameData.TouchTutorialShown = true;

                break;            
            
            case "TiltTutorial":

                GameData.TiltTutorialShown = true;

                break;            

            case "Camera":

                // Switches to the in-car view by turning SmoothFollow off, parenting the camera to
                // the car and copying insideCamera's local pose; switching back unparents it and
                // turns SmoothFollow on again.
                if(SmoothFollow.Instance.enabled)
                {
                    SmoothFollow.Instance.enabled = false;

                    SmoothFollow.Instance.transform.SetParent(PlayerCar.Instance.transform);
                    SmoothFollow.Instance.transform.localPosition = PlayerCar.Instance.insideCamera.localPosition;
                    SmoothFollow.Instance.transform.localRotation = PlayerCar.Instance.insideCamera.localRotation;
                }
                else
                {
                    SmoothFollow.Instance.transform.SetParent(null);
                    SmoothFollow.Instance.enabled = true;
                }
                
                break;            
        }
	}

    /// <summary>
    /// Eases the thief bar toward value over about one second of game time: t grows by deltaTime
    /// each frame, and each frame lerps the current fill a fraction t of the remaining way; while
    /// timeScale is 0, t does not grow.
    /// </summary>
    IEnumerator ImageFill(float value)
    {
        float t = Time.deltaTime * 1;

        while(t <= 1)
        {
            thiefLifeFill.fillAmount = Mathf.Lerp(thiefLifeFill.fillAmount, value, t);

            t += Time.deltaTime * 1;

            yield return null;
        }
    }

    /// <summary>
    /// Sets the thief bar without easing; Image.fillAmount works in the range 0 to 1.
    /// </summary>
    public void FillLife(float value)
    {
        thiefLifeFill.fillAmount = value;
    }
}
