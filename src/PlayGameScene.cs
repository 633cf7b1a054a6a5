using MyClasses;

/// <summary>
/// The Game scene: the dialogs that the native library opens and closes in two-player play, the
/// age gate and quitting.
/// </summary>
public class PlayGameScene : GameScene
{
    public DialogAgeGate prefabDialogAgeGate;
    private DialogConfirmation waitingDialog;

    protected override void Awake()
    {
        base.Awake();
        gameManager.PlayGameScene = this;
    }

    /// <summary>
    /// No OK: the dialog stays until the peer is back.
    /// </summary>
    public void ShowWaitingDialog(string str)
    {
        CloseWaitingDialog(str);
        waitingDialog = gameManager.CreateConfirmationDialog("no_ok_button", MyLocalizationManager.LoadKey("_DIALOG_WAITING_TITLE"),
            MyLocalizationManager.LoadKey("_DIALOG_WAITING_CONTENT"));
    }

    public void CloseWaitingDialog(string str)
    {
        if (waitingDialog != null)
        {
            waitingDialog.OnCloseClicked(BaseGameDialog.NO_SFX);
            waitingDialog = null;
        }
    }

    /// <summary>
    /// str is the server's address, shown as the room code.
    /// </summary>
    public void ShowWaitingDialogWithCode(string str)
    {
        ShowWaitingDialog(str);
        waitingDialog.txtContent.text = string.Format(MyLocalizationManager.LoadKey("_DIALOG_WAITING_CODE"),
            DiaLogCreateJoinHost.EncodeBase36(uint.Parse(str)));
    }

    public void ShowWaitingDialogWithRetry(string str)
    {
        CloseWaitingDialog(str);
        gameManager.CreateYesNoDialog(str, MyLocalizationManager.LoadKey("_DIALOG_WAITING_TITLE"), MyLocalizationManager.LoadKey("_DIALOG_RETRY_CONTENT"),
            MyLocalizationManager.LoadKey("_DIALOG_BUTTON_RETRY"), MyLocalizationManager.LoadKey("_DIALOG_BUTTON_QUIT"),
            (data) => GetComponent<PhoenixManager>().ClientReconnect(), (data) => OnQuitClicked(), false);
    }

    public void ShowWrongRomNameDialog(string str)
    {
        DialogConfirmation dialog = gameManager.CreateConfirmationDialog(str, MyLocalizationManager.LoadKey("_DIALOG_WRONG_ROM_TITLE"),
            MyLocalizationManager.LoadKey("_DIALOG_WRONG_ROM_CONTENT"));
        dialog.confirmAction = (data) => OnQuitClicked();
    }

    public void OnChangeAgeClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogAgeGate);
    }

    public void OnQuitClicked()
    {
        GetComponent<PhoenixManager>().SendQuitMessage();
        FindObjectOfType<SceneOpener>().OpenScene("MainMenu");
    }
}
