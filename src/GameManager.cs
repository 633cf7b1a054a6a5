/*
 * Keeps the play mode and the open menu and game scenes, and builds the confirmation and yes/no
 * dialogs from their prefabs through DIALOG_OPENER. Each Create method opens the dialog first, so
 * OnOpen and OnLoaded have already run when the texts and callbacks are filled in. The no-internet
 * dialog builds on the confirmation dialog.
 */
using System;
using UnityEngine;
using Zenject;
using MyClasses;

/// <summary>
/// Game-wide state on the gameCore: the play mode, the current scenes and the dialog makers.
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum PlayingMode
    {
        None,
        Single,
        Multiplayer_Local,
        Multiplayer_Online
    }

    [Inject]
    private DiContainer container;

    public bool SOUND_ENABLE = true;
    public PlayingMode ModePlay;
    public MainMenuScene MainMenuScene;
    public PlayGameScene PlayGameScene;
    public DialogOpener DIALOG_OPENER;
    public DialogConfirmation prefabDialogConfirmation;
    public Dialog2Buttons prefabDialog2Buttons;

    void Awake()
    {
        // Needs the injected container by the time Awake runs, since every dialog this manager
        // opens is injected through it.
        DIALOG_OPENER = new DialogOpener(container);
    }

    public DialogConfirmation CreateConfirmationDialog(string data, string title, string content)
    {
        DialogConfirmation dialog = DIALOG_OPENER.OpenDialog(prefabDialogConfirmation, data);
        dialog.txtTitle.text = title;
        dialog.txtContent.text = content;
        // The confirm button always reads the localized OK text, whatever the caller passes.
        dialog.txtPositiveButton.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
        return dialog;
    }

    public DialogConfirmation CreateConfirmationDialog(string data, string content, bool showHeader)
    {
        // Uses an empty title, then shows or hides the header as asked.
        DialogConfirmation dialog = CreateConfirmationDialog(data, string.Empty, content);
        dialog.SetHeaderVisibility(showHeader);
        return dialog;
    }

    public Dialog2Buttons CreateYesNoDialog(string data, string title, string content, string yes, string no,
        Action<string> positive, Action<string> negative, bool showClose)
    {
        Dialog2Buttons dialog = DIALOG_OPENER.OpenDialog(prefabDialog2Buttons, data);
        dialog.txtTitle.text = title;
        dialog.txtContent.text = content;
        dialog.txtButtonNamePositive.text = yes;
        dialog.txtButtonNameNegative.text = no;
        dialog.positiveAction = positive;
        dialog.negativeAction = negative;
        dialog.ActiveCloseButton(showClose);
        return dialog;
    }

    /// <summary>
    /// OK runs retry with the same data.
    /// </summary>
    public DialogConfirmation CreateNoInternetDialog(string data, Action<string> retry)
    {
        DialogConfirmation dialog = CreateConfirmationDialog(data, MyLocalizationManager.LoadKey("_DIALOG_NO_INTERNET_TITLE"),
            MyLocalizationManager.LoadKey("_DIALOG_NO_INTERNET_CONTENT"));
        // The OK button gets the retry callback, with the same data that opened the dialog.
        dialog.confirmAction = retry;
        dialog.confirmData = data;
        return dialog;
    }
}
