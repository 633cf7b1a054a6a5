/*
 * Fills the credits text each time the dialog is enabled, from a localized template with four
 * colored section titles.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MyClasses;

public class DialogCredit : BaseGameDialog
{
    public Text contentText;

    private void OnEnable()
    {
        // Each title is wrapped in a blue rich-text color tag, and the four titles fill
        // placeholders {0} to {3} of the GetCredits template in this order.
        string publisher = "<color=#3FA3F8>" + MyLocalizationManager.LoadKey("_CREDITS_PUBLISHER") + "</color>";
        string developerTitle = "<color=#3FA3F8>" + MyLocalizationManager.LoadKey("_CREDITS_DEVELOPER") + "</color>";
        string caldezaTitle = "<color=#3FA3F8>" + MyLocalizationManager.LoadKey("_CREDITS_CALDEZA_TEAM") + "</color>";
        string quamevikTitle = "<color=#3FA3F8>" + MyLocalizationManager.LoadKey("_CREDITS_QUAMEVIK_QA") + "</color>";
        contentText.text = string.Format(MyLocalizationManager.GetCredits(), publisher, developerTitle, caldezaTitle, quamevikTitle);
    }

    void Start()
    {
        
    }
}
