/*
 * Collects the user's age from a two-digit keypad and applies it. Update refreshes the OK and
 * delete buttons every frame from the typed text. SubmitAge stores the age in AccountManager and
 * disables push notifications for an underage user. In the "AgeGate" scene it then opens the GDPR
 * legal prompt or accepts consent and moves to MainMenu. From the play or main-menu scene it marks
 * the age as changed and resets consent, then either shows a notice that cannot be dismissed (GDPR
 * region) or refreshes ads.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MyClasses;
using System;

public class DialogAgeGate : BaseGameDialog
{
    public Text ageInput;
    public Button okButton;
    public Image okButtonImage;
    public Button deleteButton;
    public Image deleteButtonImage;
    public BaseGameDialog prefabDialogLegalPrompt;
    public BaseGameDialog prefabDialogGDPRMoreInfo;

    private void OnEnable()
    {
        Debug.LogError("UserAge = " + AccountManager.Instance.UserAge);

        // The stored age is prefilled only in the MainMenu and Game scenes; a value of -1 means
        // there is no stored age.
        if (Application.loadedLevelName == "MainMenu"
            || Application.loadedLevelName == "Game")
        {
            if (AccountManager.Instance.UserAge != -1)
            {
                ageInput.text = AccountManager.Instance.UserAge.ToString();
            }
        }
    }

    private void Update()
    {
        _RefreshButtonStatus();
    }

    public void UpdateOKButtonStatus()
    {
        // Entries of "0" and "00" keep OK disabled; an empty entry is handled by
        // _RefreshButtonStatus before this is reached.
        if(!string.IsNullOrEmpty(ageInput.text) && ageInput.text.Trim() != "0" && ageInput.text.Trim() != "00")
        {            
            okButton.interactable = true;
            okButtonImage.material = null;
        }
        else
        {
            okButton.interactable = false;   
        }
    }

    public void AddValueToInputField(string value)
    {
        // Input is capped at two characters, e.g. "4" then "2" gives "42" and a third press is
        // ignored, though the select sound still plays.
        if (ageInput.text.Length < 2)
        {
            ageInput.text += value;
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
    }

    public void ClearValueFromInputField(string value)
    {
        ageInput.text = string.Empty;

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CANCEL);
        }
    }

    public void SubmitAge(string data = "")
    {
        AccountManager.Instance.UserAge = Int32.Parse(ageInput.text);

        if (AccountManager.Instance.IsUnderAge)
        {
            PushNotificationManager.IsNotificationEnabled = false;            
        }

        AgeGatePolicy.IsValidAge(AccountManager.Instance.UserAge);
      
        // The "AgeGate" scene is the first-run path, which must end in consent handling before
        // MainMenu opens.
        if (Application.loadedLevelName.Equals("AgeGate"))
        {
            GameConfigs.AgeChanged = true;

            if (GameConfigs.IsInGDPRRegion)
            {
                var dialogLegalPrompt = (DialogGDPRLegalPrompt)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogLegalPrompt);
                // Both close routes are disabled so the user cannot get past the legal prompt
                // without answering it.
                dialogLegalPrompt.CanBeClosedByPhysicalBackBtn = false;
                dialogLegalPrompt.CanBeClosedIndirectly = false;
            }
            else
            {
                GameConfigs.ConsentAccepted = true;
                FindObjectOfType<PushNotificationManager>().RegisterForNotification();
                FindObjectOfType<SceneOpener>().OpenScene("MainMenu");
            }
        }
        else if(sceneController.CurrentGameScene == gameManager.PlayGameScene
            || sceneController.CurrentGameScene == gameManager.MainMenuScene)
        {
            GameConfigs.AgeChanged = true;
            // Changing the age in-game withdraws any earlier consent, and PlayerPrefs.Save writes
            // pending preferences to disk immediately.
            GameConfigs.ConsentAccepted = false;

            PlayerPrefs.Save();

            if (GameConfigs.IsInGDPRRegion)
            {
                var txtTitle = MyLocalizationManager.LoadKey("_SETTINGS_CHANGE_AGE");
                var txtContent = MyLocalizationManager.LoadKey("_GDPR_AGE_CHANGED");

                // "no_ok_button" is the flag DialogConfirmation.OnLoaded checks to hide its OK
                // button; together with the two close flags below, this leaves the notice open.
                var dialogConfirm = gameManager.CreateConfirmationDialog("no_ok_button", txtTitle, txtContent);
                dialogConfirm.CanBeClosedByPhysicalBackBtn = false;
                dialogConfirm.CanBeClosedIndirectly = false;
            }
            else
            {
                if (gameSceneComponent != null)
                {
                    gameSceneComponent.UpdateAds(false);
                }
            }
        }

        if (gameManager.SOUND_ENABLE)
            AudioController.PlaySfx(SFX_ID.CLOSE);
        // The dialog closes on every path, after any follow-up dialog or scene change has been
        // requested.
        OnCloseClicked(string.Empty);
    }

    /// <summary>
    /// An empty entry grays out and disables both buttons; otherwise delete is enabled and OK
    /// follows UpdateOKButtonStatus.
    /// </summary>
    private void _RefreshButtonStatus()
    {
        if (ageInput.text != string.Empty)
        {
            UpdateOKButtonStatus();
            deleteButtonImage.material = null;
            deleteButton.interactable = true;
        }
        else
        {
            okButtonImage.material = MyAssetManager.Get2DGrayScale();
            okButton.interactable = false;

            deleteButtonImage.material = MyAssetManager.Get2DGrayScale();
            deleteButton.interactable = false;
        }
    }
}
