// Stand-in for the banner ad service: no ad is shown; each request goes to the log.
using UnityEngine;

public class AdmobAd
{
    static readonly AdmobAd _instance = new AdmobAd();

    public static AdmobAd Instance() => _instance;

    public void ShowBannerAd() => Debug.Log("Ad: banner requested");
}
