// Stand-in for the game's ad-network wrapper (AdNetwork), which is not rebuilt: shows no ads
// and logs what it is asked.
using UnityEngine;

public class AdNetwork : MonoBehaviour
{
    public static AdNetwork instance;
    public static bool adShown;
    public int adsVariant = 0;

    void Awake() { instance = this; }

    public void ShowBannerAd() { Debug.Log("[AdNetwork] ShowBannerAd"); }
    public void HideBannerAd() { Debug.Log("[AdNetwork] HideBannerAd"); }
    public void RequestBanner() { Debug.Log("[AdNetwork] RequestBanner"); }
    public void CheckForAd() { Debug.Log("[AdNetwork] CheckForAd"); }
}
