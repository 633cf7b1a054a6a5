/*
 * Builds one reward button under rewardButtons for each entry of the JSON in ConfigsButtons, then
 * finds the emulator, game and ads managers and starts the two ad coroutines. Subclasses fill
 * ConfigsButtons in LoadConfigs and override the coroutines and OnButtonClick. The base versions
 * do nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Fabric.Internal.ThirdParty.MiniJSON;
using MyClasses;

/// <summary>
/// Base of a game's in-game ads. ConfigsButtons maps each reward button's position to
/// "localization key,sprite path"; a subclass decides from the game's memory when ads show and
/// what each reward does.
/// </summary>
public class InGameAdsBehaviour : MonoBehaviour
{
    public GameObject rewardButtons;

    protected string ConfigsButtons;
    protected PhoenixManager _PhoenixManager;
    protected GameManager gameManager;
    protected AdsManager _AdsManager;
    protected bool _IsAlreadyShowAdsForThisLevel;
    protected bool _shouldShowAds;

    void Start()
    {
        // Must run before parsing, since ConfigsButtons stays null unless a subclass sets it here.
        LoadConfigs();
        IDictionary buttons = (IDictionary)Json.Deserialize(ConfigsButtons);
        foreach (DictionaryEntry entry in buttons)
        {
            // An entry "2": "_KEY,Sprites/star" gives a button named Reward2 with the sprite
            // loaded from Resources at Sprites/star and the localized text of _KEY.
            int pos = int.Parse((string)entry.Key);
            string[] config = ((string)entry.Value).Split(',');
            GameObject go = new GameObject("Reward" + pos);
            go.transform.parent = rewardButtons.transform;
            go.AddComponent<Image>().sprite = Resources.Load<Sprite>(config[1]);
            // The click passes this entry's own position, since pos is a new variable on each
            // pass.
            go.AddComponent<Button>().onClick.AddListener(() => OnButtonClick(pos));
            GameObject text = new GameObject("Text");
            text.transform.parent = go.transform;
            text.AddComponent<Text>().text = MyLocalizationManager.LoadKey(config[0]);
        }

        // Looked up after the buttons exist and before the coroutines start, which may use them.
        _PhoenixManager = FindObjectOfType<PhoenixManager>();
        gameManager = FindObjectOfType<GameManager>();
        _AdsManager = FindObjectOfType<AdsManager>();
        StartCoroutine(ShowInterstitialAdsOnEndLevel());
        StartCoroutine(SetEasyLevelOnLaunchGame());
    }

    protected virtual void LoadConfigs()
    {
    }

    public virtual IEnumerator ShowInterstitialAdsOnEndLevel()
    {
        yield break;
    }

    public virtual IEnumerator SetEasyLevelOnLaunchGame()
    {
        yield break;
    }

    public virtual void OnButtonClick(int pos)
    {
    }

    public void ShowInterstitialAds()
    {
        _AdsManager.ShowInterstitial();
    }
}
