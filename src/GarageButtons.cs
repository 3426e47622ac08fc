/*
 * Drives the garage scene, with level selection, car browsing and the settings panel reached
 * through Click, LevelButtons and ScrollCars. Picking an unlocked level moves the camera in with
 * the SetCam coroutine and opens the car view; the Start button then hands the City scene to
 * LoadingScript. The selected car index starts from GameData.PlayerCarIndex and is saved back
 * there, and all panels are reached through GarageUIElements.Instance. A car at index i counts as
 * unlocked once UnlockedLevel is at least 2 × i, both for starting a race and for the lock
 * overlay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class GarageButtons : MonoBehaviour 
{
    /// <summary>
    /// Camera rig: camParent spins slowly in the level view, and camTransform is eased between the
    /// farCam and nearCam poses.
    /// </summary>
    public Transform camParent;
    public Transform farCam;
    public Transform nearCam;
    public Transform camTransform;

    /// <summary>
    /// Indexed by _carIndex; each ViewCar supplies the stat values that CarParameters shows as bar
    /// fills.
    /// </summary>
    public List<ViewCar> cars;


    int _carIndex;  

    /// <summary>
    /// True while the car view is open; it stops the idle camera spin in Update.
    /// </summary>
    bool _carView = false;

	void Awake () 
    {
        // Read in Awake so ShowSelectedCar in Start shows the saved car; the value must lie within
        // the range of cars.
        _carIndex = GameData.PlayerCarIndex;
    }
	
	void Start () 
    {
        // If game mode is garage and level is > 0
        // then we come here after finishing a level -> skip to next level
        if(GameTools.garage)
        {
            // The flag is cleared first so a later garage visit from the menu shows the level
            // list; LevelButtons still shows the locked pop-up if the index is above
            // UnlockedLevel.
            GameTools.garage = false;
            LevelButtons(GameManager.Instance.currentLevelIndex);
        }

        ShowSelectedCar();
	}       

    void Update()
    {
        if(!_carView)
        {
            // Turns the rig about its own Y axis at 2 degrees per second.
            camParent.Rotate(Vector3.up * 2 * Time.deltaTime);
        }
    }    

    public void Click(string message)
	{
		switch(message)
        {
            case "Start":

                // Integer division matches the lock overlay in ShowSelectedCar: with UnlockedLevel
                // 5, 5 / 2 = 2, so cars 0 to 2 can start, and index 3 is refused with "Unlock
                // Level 7".
                if(_carIndex <= GameData.UnlockedLevel / 2)
                {
                    GoogleAnalytics.Instance.LogScreen(string.Format("Selected Car: {0}", _carIndex));

                    gameObject.SetActive(false);

                    LoadingScript.LevelName = "City";
				    LoadingScript.Instance.DontHideAutomat = false;
                    LoadingScript.Instance.gameObject.SetActive(true); 
                }
                else
                {
                    PopUp.Instance.Show("Locked", "This Car Is Locked. Unlock Level " + (_carIndex * 2 + 1) + " To Unlock It.");
                }

                break;			

            case "Settings":

                GarageUIElements.Instance.lavelsView.SetActive(false);
                GarageUIElements.Instance.settingsView.SetActive(true);

                GarageUIElements.Instance.soundsButton.ChangeSprite(GameData.Sounds == 1);
                GarageUIElements.Instance.controlButton.ChangeSprite(GameData.Control == 0);

                break;			

            case "BackFromSettings":

                GarageUIElements.Instance.lavelsView.SetActive(true);
                GarageUIElements.Instance.settingsView.SetActive(false);

                break;			

            case "BackFromCars":

                GarageUIElements.Instance.carView.SetActive(false);
                GarageUIElements.Instance.lavelsView.SetActive(true);


                // The string forms of StopCoroutine and StartCoroutine are paired, so a running
                // camera move is stopped before the reverse one starts.
                StopCoroutine("SetCam");
                StartCoroutine("SetCam", false);
                _carView = false;

                break;			
            
            case "Sounds":

                // The GameData setter also saves the value and updates the MainAudio volume.
                GameData.Sounds = GameData.Sounds == 0 ? 1 : 0;

                GarageUIElements.Instance.soundsButton.ChangeSprite();

                break;			
    
            case "Control":

                GameData.Control = GameData.Control == 0 ? 1 : 0;

                GarageUIElements.Instance.controlButton.ChangeSprite();

                break;			
        }
	}

    public void LevelButtons(int levelIndex)
    {
        // A level above UnlockedLevel only shows a pop-up; the view and the current level stay
        // unchanged.
        if(levelIndex > GameData.UnlockedLevel)
        {
            PopUp.Instance.Show("Locked", "Level " + levelIndex + " is locked");

            return;
        }

        StopCoroutine("SetCam");
        StartCoroutine("SetCam", true);

        _carView = true;

        // GamePlayButtons reads this same index during the race.
        GameManager.Instance.currentLevelIndex = levelIndex;

        GameTools.Log(GameManager.Instance.currentLevelIndex);
        
        GarageUIElements.Instance.lavelsView.SetActive(false);
        GarageUIElements.Instance.carView.SetActive(true);
    }

    public void ScrollCars(int index)
    {
        // Only steps of -1 and 1 wrap. With 4 cars, 3 + 1 = 4 becomes 0 and 0 - 1 = -1 becomes 3;
        // any other step is applied without wrapping.
        _carIndex += index;

        switch(index)
        {
            // Left
            case -1:

                if(_carIndex < 0)
                {
                    _carIndex = cars.Count - 1;
                }

                break;       
            
            // Right
            case 1:

                if(_carIndex > cars.Count - 1)
                {
                    _carIndex = 0;
                }

                break;
        }

        ShowSelectedCar();
    }

    /// <summary>
    /// Activates only the car at _carIndex and hides every other car.
    /// </summary>
    private void ShowSelectedCar(bool setParameters = true)
    {
        for(int i = 0; i < cars.Count; i++)
        {
            if(i != _carIndex)
            {
                cars[i].gameObject.SetActive(false);
            }

            else
            {
                cars[i].gameObject.SetActive(true);
            }
        }

        if(setParameters)
        {
            GarageUIElements.Instance.parameters.Set(cars[_carIndex]);        
		
            // The overlay shows when 2 × index exceeds UnlockedLevel; for example, index 3 with
            // UnlockedLevel 5 gives 6 > 5, so the car is locked.
            GarageUIElements.Instance.carLock.SetActive(_carIndex * 2 > GameData.UnlockedLevel);
            GarageUIElements.Instance.carLockText.text = "Car Unlocks in level " + (_carIndex * 2 + 1);
            
            // Only an unlocked car is saved as PlayerCarIndex, so browsing onto a locked car
            // leaves the saved choice unchanged.
            if(!GarageUIElements.Instance.carLock.activeSelf)
            {
                GameData.PlayerCarIndex = _carIndex;
            }
        }
    }

    /// <summary>
    /// Resets the spin to 180 degrees on Y, then each frame lerps the camera a growing fraction t
    /// of the way to the near or far pose; t rises by 3 × deltaTime, so the move takes about a
    /// third of a second.
    /// </summary>
    IEnumerator SetCam(bool carView)
    {
        float t = Time.deltaTime * 3;

        camParent.rotation = Quaternion.Euler(0, 180, 0);

        while(t <= 1)
        {            
            if(carView)
            {
                camTransform.localPosition = Vector3.Lerp(camTransform.localPosition, nearCam.localPosition, t);
                camTransform.localRotation = Quaternion.Lerp(camTransform.localRotation, nearCam.localRotation, t);
            }
            else
            {
                camTransform.localPosition = Vector3.Lerp(camTransform.localPosition, farCam.localPosition, t);
                camTransform.localRotation = Quaternion.Lerp(camTransform.localRotation, farCam.localRotation, t);
            }

            t += Time.deltaTime * 3;
            yield return null;
        }
    }
}

/// <summary>
/// Serializable so its Image fields can be set in the inspector as part of GarageUIElements; Set
/// copies a car's three stats into bar fills, which Image.fillAmount keeps between 0 and 1.
/// </summary>
[Serializable]
public class CarParameters
{
    public Image acceleration;
    public Image topSpeed;
    public Image handling;

    public void Set(ViewCar car)
    {
        acceleration.fillAmount = car.acceleration;
        topSpeed.fillAmount = car.topSpeed;
        handling.fillAmount = car.handling;
    }
}
