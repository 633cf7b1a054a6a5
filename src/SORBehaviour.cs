/*
 * Adds ad behaviour for one emulated title by polling and patching its emulated memory through
 * _PhoenixManager. Two coroutines read a state value at addressState once per second. One shows an
 * interstitial each time that value enters 0x1A. The other writes 0 to a fixed address the first
 * time it reads 0x12. Reward buttons check the state and a cap, remember the target address and
 * its current value in the fields below, and ask the player to watch an ad. ShowRewardVideo then
 * hooks one Add method as the reward callback, and that method writes the stored value plus the
 * bonus back.
 */
using UnityEngine;
using System.Collections;
using MyClasses;

public class SORBehaviour : InGameAdsBehaviour
{
    /// <summary>
    /// Pending reward targets. Each address, current value and amount trio is filled by its
    /// ShowRewardVideotoGet method and read by the matching Add method once the ad pays out, so
    /// only one pending reward of each kind is kept.
    /// </summary>
    uint _addressLife;
    int _currentLife;
    int _numLife;

    uint _addressSA;
    int _currentSA;
    int _numSA;

    uint _addressC;
    int _currentC;
    int _numC;

    /// <summary>
    /// A round value equal to this blocks the special-attack reward.
    /// </summary>
    readonly int lastRound = 7;
    readonly uint addressRound = 0xFFFF02;
    readonly uint addressState = 0xFFFF00;

    protected override void LoadConfigs()
    {
        // Keys 0 and 1 are the button positions that OnButtonClick switches on, and each value
        // pairs a localization key with a resource path.
        ConfigsButtons = "{\"0\":\"_DIALOG_REWARDS_MC,UI/Reward_MC\",\"1\":\"_DIALOG_REWARDS_MSA,UI/Reward_MSA\"}";
    }

    public override IEnumerator ShowInterstitialAdsOnEndLevel()
    {
        yield return new WaitForSeconds(3F);
        while (true)
        {
            if (_PhoenixManager != null)
            {
                // _IsAlreadyShowAdsForThisLevel latches after one ad and is cleared only when the
                // state leaves 0x1A, so staying in that state for many seconds still gives a
                // single ad.
                if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 0x1A)
                {
                    if (!_IsAlreadyShowAdsForThisLevel)
                    {
                        _shouldShowAds = true;
                    }
                }
                else
                {
                    _IsAlreadyShowAdsForThisLevel = false;
                }

                // This also consumes a _shouldShowAds set outside this loop, whatever the current
                // state is.
                if (_shouldShowAds)
                {
                    ShowInterstitialAds();
                    _shouldShowAds = false;
                    _IsAlreadyShowAdsForThisLevel = true;
                }
            }

            yield return new WaitForSeconds(1F);
        }
    }

    public override IEnumerator SetEasyLevelOnLaunchGame()
    {
        yield return new WaitForSeconds(3F);
        bool shouldStop = false;

        while (!shouldStop)
        {

            if (_PhoenixManager != null && _PhoenixManager.GetValueAtAddress(addressState, true, false) == 0x12)
            {
                _PhoenixManager.SetValueAtAddress(0xffffc6, 0x00, true);
                // Stopping here makes the write happen once; the loop still waits one more second
                // before the coroutine ends.
                shouldStop = true;
            }

            yield return new WaitForSeconds(1F);
        }
    }

    #region GET MORE REWARDS

    public override void OnButtonClick(int pos)
    {
        if (_PhoenixManager != null)
        {
            // Rewards are offered only while the state reads 0x16; any other state shows the
            // action-phase-required message instead.
            if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 0x16)
            {
                switch (pos)
                {
                    case 0:
                        // Grants 1 per ad with a cap of 5. The cap is checked against the value
                        // before the bonus, so a current value of 4 can still reach 5, while a
                        // value of 5 is refused.
                        ShowRewardVideotoGetMoreContinue(0xffff1a, 1, 5);
                        break;
                    case 1:
                        ShowRewardVideotoGetMoreSpecialAttack(0xffff21, 1, 5);
                        break;
                    default:
                        Debug.LogError("WrongPos");
                        break;
                }
            }
            else
            {
                gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_MORE_LIVES_ACTION_PHASE_REQUIRED"));
            }
        }
    }

    public void ShowRewardVideotoGetMoreLife(uint addressState, int stagenum, uint addressLife, int numlife, int caplife)
    {
        int curLife = _PhoenixManager.GetValueAtAddress(addressLife, true, false);
        // Example: with curLife 2, caplife 5 and numlife 1, this stores 2 and 1, and after the ad
        // AddLife writes 3.
        if (curLife < caplife)
        {
            _addressLife = addressLife;
            _currentLife = curLife;
            _numLife = numlife;
            AskForAdWatchConfirmation("Life");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"));
        }
    }

    public void ShowRewardVideotoGetMoreContinue(uint addressC, int numc, int capc)
    {
        int curC = _PhoenixManager.GetValueAtAddress(addressC, true, false);
        if (curC < capc)
        {
            _addressC = addressC;
            _currentC = curC;
            _numC = numc;
            AskForAdWatchConfirmation("Continues");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"));
        }
    }

    public void ShowRewardVideotoGetMoreSpecialAttack(uint addressSA, int numsa, int capsa)
    {
        // Checked before the cap, so the final round refuses the reward even when the count is
        // below capsa.
        if (_PhoenixManager.GetValueAtAddress(addressRound, true, false) == lastRound)
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_DISABLE_SA"));
            return;
        }
        // Read as a single byte, matching the SetByteAtAddress in AddSpecialAttack, unlike the
        // value reads used for lives and continues.
        int curSA = _PhoenixManager.GetByteAtAddress(addressSA);
        if (curSA < capsa)
        {
            _addressSA = addressSA;
            _currentSA = curSA;
            _numSA = numsa;
            AskForAdWatchConfirmation("Special Attack");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"));
        }
    }

    void AddSpecialAttack(string data = null)
    {
        // Clearing the callback first means one rewarded ad grants this bonus once;
        // ShowRewardVideo must hook it again for the next one.
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        // Writes the snapshot taken at request time plus the bonus rather than a fresh read, so
        // any change the game made while the ad played is overwritten.
        _PhoenixManager.SetByteAtAddress(_addressSA, (uint)_currentSA + (uint)_numSA);
        // The save is marked cheat-enabled whenever a reward is applied.
        GameSave.Instance.CheatEnabled = true;
        string title = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        // The address is read back so that the dialog shows the value actually stored.
        string content = string.Format(MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MSA_DONE"), _PhoenixManager.GetByteAtAddress(_addressSA));
        gameManager.CreateConfirmationDialog(data, title, content);
    }

    void AddContinue(string data = null)
    {
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        // Same sequence as AddSpecialAttack, but using the value write and read with the same
        // flags as the continue request.
        _PhoenixManager.SetValueAtAddress(_addressC, (uint)_currentC + (uint)_numC, true);
        GameSave.Instance.CheatEnabled = true;
        string title = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string content = string.Format(MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MC_DONE"), _PhoenixManager.GetValueAtAddress(_addressC, true, false));
        gameManager.CreateConfirmationDialog(data, title, content);
    }

    void AddLife(string data = null)
    {
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        _PhoenixManager.SetValueAtAddress(_addressLife, (uint)_currentLife + (uint)_numLife, true);
        GameSave.Instance.CheatEnabled = true;
        string title = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string content = string.Format(MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_REWARDED"), _PhoenixManager.GetValueAtAddress(_addressLife, true, false));
        gameManager.CreateConfirmationDialog(data, title, content);
    }

    void ShowRewardVideo(string data = null)
    {
        // When offline, the no-internet dialog is given this method and the same data, so the
        // player can retry.
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetDialog(data, ShowRewardVideo);
            return;
        }
        // These strings must match the ones passed to AskForAdWatchConfirmation; any other string
        // leaves the reward callback as it was.
        if (data.Equals("Life"))
        {
            _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddLife;
        }
        else if (data.Equals("Continues"))
        {
            _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddContinue;
        }
        else if (data.Equals("Special Attack"))
        {
            _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddSpecialAttack;
        }
        _AdsManager.skipShowingAdOnResume = true;
        _AdsManager.ShowRewardedVideoButtonClicked();
    }

    void AskForAdWatchConfirmation(string data = null)
    {
        string title = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_TITLE");
        string content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        string yesStr = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
        string noStr = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
        // Only the body text depends on the reward kind; "Life" keeps the default content loaded
        // above.
        if (data.Equals("Life"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        }
        else if (data.Equals("Continues"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MC_CONTENT");
        }
        else if (data.Equals("Special Attack"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MSA_CONTENT");
        }
        // Yes calls ShowRewardVideo with the same data string, and No has no callback.
        gameManager.CreateYesNoDialog(data, title, content, yesStr, noStr, ShowRewardVideo, null, true);
    }

    #endregion
}
