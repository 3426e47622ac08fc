// Stand-in for the interstitial ad service: no ad is shown; each request goes to the log.
using UnityEngine;

public class AdMob_Manager
{
    public static readonly AdMob_Manager Instance = new AdMob_Manager();

    public void showInterstitial(bool value) => Debug.Log("Ad: interstitial requested (" + value + ")");
}
