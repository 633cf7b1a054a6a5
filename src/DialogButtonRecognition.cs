/*
 * Shows a dialog while controller buttons are mapped. The done button cancels through
 * loadingCancelAction and then closes, while FinishedLoading closes without calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class DialogButtonRecognition : BaseGameDialog
{
    GameObject mCanvas;

    public Text txtTitle;
    public Text txtButtonDone;
    public Action<string> loadingCancelAction;

    public override void OnLoaded(string data)
    {
        // Data such as "showbuttondelay=N" turns mapping on after 0.5 s and shows the done button
        // after N seconds.
        if (!string.IsNullOrEmpty(data) && data.Contains("showbuttondelay"))
        {
            // The text after '=' is the delay, e.g. "showbuttondelay=3" shows the button after 3
            // s. Invoke uses the method names as strings, so renaming EnableMapping or
            // ShowActiveButton breaks these calls.
            float delayTime = float.Parse(data.Split('=')[1]);
            Invoke("EnableMapping", 0.5f);
            Invoke("ShowActiveButton", delayTime);
        }
    }

    void EnableMapping()
    {
        GameInputController.Instance.isEnableUpdate = true;
    }

    void ShowActiveButton()
    {
        SetActiveButton(true);
    }

    public void SetActiveButton(bool status)
    {
        txtButtonDone.transform.parent.gameObject.SetActive(status);
        // The done button is the parent of txtButtonDone; after it is toggled, this dialog is
        // handed back to ControlNavigationHandler as its current state.
        ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
    }

    public void OnButtonClicked()
    {
        if (loadingCancelAction != null)
        {
            loadingCancelAction("cancel");
        }
        OnCloseClicked("true");
    }

    public void FinishedLoading(string data)
    {
        OnCloseClicked("true");
    }
}
