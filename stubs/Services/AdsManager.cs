// Stand-in for the ad service (no ad network here): a rewarded video plays nothing and counts as
// watched, an interstitial is only printed.
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public Action<string> onActionRewardedVideoReceivedRewardEvent;
    public bool skipShowingAdOnResume;
    public bool adsEnabled = true;

    public void UpdateAds(bool enable)
    {
        adsEnabled = enable;
    }

    public void ShowRewardedVideoButtonClicked()
    {
        if (onActionRewardedVideoReceivedRewardEvent != null)
        {
            onActionRewardedVideoReceivedRewardEvent(string.Empty);
        }
    }

    public void ShowInterstitial()
    {
        Console.WriteLine("ad: interstitial shown");
    }
}
