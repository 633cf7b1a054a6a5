using System.Runtime.InteropServices;
using CaldeZa;
using MyClasses;
using Zenject;

/// <summary>
/// The main menu: one handler a button, and StartPhoenix, which opens the Game scene.
/// </summary>
public class MainMenuScene : GameScene
{
    [DllImport("jEnesisDX")]
    extern static private uint CreateServerJenesis(string host, uint port);

    [Inject]
    private PhoenixSDK Sdk;

    public DialogAgeGate prefabDialogAgeGate;
    public DialogCredit prefabDialogCredit;
    public DialogControls prefabDialogControls;
    public DiaLogCreateJoinHost prefabDialogCreateJoinHost;

    protected override void Awake()
    {
        base.Awake();
        gameManager.MainMenuScene = this;
    }

    /// <summary>
    /// The game loads filePath, when given, once it starts.
    /// </summary>
    public void StartPhoenix(string filePath)
    {
        GameSave.Instance.CurFilePath = filePath;
        FindObjectOfType<SceneOpener>().OpenScene("Game");
    }

    public void OnPlayClicked()
    {
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix(null);
    }

    /// <summary>
    /// The room code is the server's address, which the dialog shows in base 36.
    /// </summary>
    public void OnLocalHostClicked()
    {
        uint address = CreateServerJenesis(GameConfigs.LocalAddress, GameConfigs.Port);
        if (address == 0)
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_CREATEJOIN_CONTENT_INIT_FAIL"), false);
            return;
        }
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogCreateJoinHost, "LocalHost:" + address);
    }

    public void OnLocalJoinClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogCreateJoinHost, "LocalJoin");
    }

    /// <summary>
    /// An empty code asks the lobby for a new room.
    /// </summary>
    public void OnOnlineHostClicked()
    {
        Sdk.FindMachineRequest(GameConfigs.GameCode, GameConfigs.GameClientVersion.ToString(), string.Empty,
            (machine) =>
            {
                gameManager.DIALOG_OPENER.OpenDialog(prefabDialogCreateJoinHost, "OnlineHost:" + machine.code);
                MultiplayerManager.Instance.onLoobyResult(machine);
            }, (code, errmsg) =>
            {
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey("_MESSAGE_MULTI_SERVER_ERROR"));
            });
    }

    public void OnOnlineJoinClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogCreateJoinHost, "OnlineJoin");
    }

    public void OnCreditsClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogCredit);
    }

    public void OnControlsClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogControls);
    }

    public void OnChangeAgeClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogAgeGate);
    }
}
