/*
 * Shows a dialog with two buttons. OnLoaded keeps the raw data string for the callbacks and, when
 * that string is JSON with "positiveColor" or "negativeColor", recolors the matching button
 * background. Each button plays its own sound, closes the dialog with NO_SFX and then passes the
 * saved data to its action. OnCloseAllDialog closes either every dialog or only this one, then
 * calls closeAction with the same data.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Fabric.Internal.ThirdParty.MiniJSON;

public class Dialog2Buttons : BaseGameDialog
{
    /// <summary>
    /// The enum order is the index into backgroundSprites: Red 0, Green 1, Blue 2.
    /// </summary>
    public enum BackgroundColor
    {
        Red,
        Green,
        Blue
    }
    public Text txtTitle;
    public Text txtContent;
    public Text txtButtonNamePositive;
    public Text txtButtonNameNegative;
    public Image bgPositiveButton;
    public Image bgNegativeButton;
    public Sprite[] backgroundSprites;
    public Action<string> positiveAction;
    public Action<string> negativeAction;
    public GameObject btnClose;
    private string dataString;

    /// <summary>
    /// When true, the close button closes all dialogs in the current scene; when false, it closes
    /// only this one, with the cancel sound.
    /// </summary>
    public bool forceCloseAllDialogsWhenClose = true;

    public override void OnLoaded(string data)
    {
        dataString = data;

        // Any failure while parsing, such as bad JSON, a non-string value or an unknown color
        // name, is caught and the buttons keep their current sprites.
        try
        {
            if (!string.IsNullOrEmpty(data))
            {
                var request = (IDictionary)Json.Deserialize(data);

                if (request != null)
                {
                    if (request.Contains("positiveColor"))
                    {
                        // Enum.Parse here is case-sensitive, so the value must be spelled exactly
                        // like a member, e.g. "Green".
                        var color = (BackgroundColor)Enum.Parse(typeof(BackgroundColor), (string)request["positiveColor"]);
                        UpdateBackground(bgPositiveButton, color);
                    }

                    if (request.Contains("negativeColor"))
                    {
                        var color = (BackgroundColor)Enum.Parse(typeof(BackgroundColor), (string)request["negativeColor"]);
                        UpdateBackground(bgNegativeButton, color);
                    }
                }
            }
        }
        catch (Exception)
        {

        }
    }

    public void OnButtonYesClicked()
    {
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
        // The dialog closes before the callback runs, and the callback receives the string given
        // to OnLoaded, not any button data.
        OnCloseClicked(NO_SFX, BUTTON_ACTION_POSITIVE);
        if (positiveAction != null)
            positiveAction(dataString);
    }

    public void OnButtonNoClicked()
    {
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CANCEL);
        }
        OnCloseClicked(NO_SFX, BUTTON_ACTION_NEGATIVE);
        if (negativeAction != null)
            negativeAction(dataString);
    }

    public void ActiveCloseButton(bool isActive)
    {
        btnClose.SetActive(isActive);
    }

    public void OnCloseAllDialog()
    {
        if (forceCloseAllDialogsWhenClose)
        {
            sceneController.CurrentGameScene.CloseAllDialog(this, string.Empty);
        }
        else
        {
            if (gameManager.SOUND_ENABLE)
            {
                AudioController.PlaySfx(SFX_ID.CANCEL);
            }
            OnCloseClicked(NO_SFX);
        }

        if (closeAction != null)
            closeAction(dataString);
    }

    private void UpdateBackground(Image image, BackgroundColor color)
    {
        // With no sprites assigned, the background is left untouched.
        if (backgroundSprites == null || backgroundSprites.Length == 0)
        {
            return;
        }

        int index = (int)color;

        // An index past the end falls back to sprite 0; e.g. Blue (2) with only two sprites shows
        // sprite 0.
        if (index >= backgroundSprites.Length)
        {
            index = 0;
        }

        image.sprite = backgroundSprites[index];
    }
}
