/*
 * Holds the garage scene's panels, buttons, lock overlay and stat bars, and publishes itself as
 * Instance in Awake so GarageButtons can reach them from Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class GarageUIElements : MonoBehaviour 
{
    public CarParameters parameters;

    public GameObject lavelsView;
    public GameObject carView;
    public GameObject settingsView;
    public GameObject carLock;

    public ImgButton soundsButton;
    public ImgButton musicButton;
    public ImgButton controlButton;

    public Text carLockText;

    public static GarageUIElements Instance;

    private void Awake()
    {
        Instance = this;
    }
}
