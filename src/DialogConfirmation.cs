/*
 * Shows a single-button confirmation dialog that closes and then passes confirmData to
 * confirmAction.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class DialogConfirmation : BaseGameDialog
{
    public Text txtTitle;
    public Text txtContent;
    public Text txtPositiveButton;

    public GameObject header;
    public GameObject btnClose;

    public Action<string> confirmAction;
    public string confirmData = string.Empty;

    public GameObject btnOK;

    public override void OnLoaded(string data)
    {
        // data must not be null here, since Contains is called on it directly.
        if (data.Contains("no_ok_button"))
        {
            btnOK.SetActive(false);
        }
    }

    public void ActiveCloseButton(bool isActive)
    {
        btnClose.SetActive(isActive);
    }

    public void OnButtonClicked()
    {
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
        // The dialog closes with NO_SFX, because the select sound was already played above, before
        // the callback runs.
        OnCloseClicked(NO_SFX);
        if (confirmAction != null)
        {
            confirmAction(confirmData);
        }
    }

    public void SetHeaderVisibility(bool shouldShow)
    {
        header.SetActive(shouldShow);
    }
}
