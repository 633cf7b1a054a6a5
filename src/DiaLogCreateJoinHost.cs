/*
 * Runs the create-or-join dialog for multiplayer sessions in two modes: local, through the native
 * jEnesisDX calls declared at the top, and online, through PhoenixSDK and MultiplayerManager.
 * OnOpen reads its data string to choose one of four setups, records hostType and multiplayerType,
 * and adds the matching handler to confirmAction, which OnConfirmButtonClicked later invokes. A
 * local host's room code is its start number written in base 36; a joiner's code is decoded back
 * to that number and passed as the host argument to CreateClientJenesis. Update polls the native
 * layer for a local host and gates the confirm button for joiners. Closing through the
 * OnCloseClicked override tears the session down, so paths that must keep the connection call
 * base.OnCloseClicked instead.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using CaldeZa;
using proto.msg_system;
using System.Runtime.InteropServices;
using MyClasses;
using Zenject;

public class DiaLogCreateJoinHost : BaseGameDialog
{
    /// <summary>
    /// Native entry points into the jEnesisDX library; they act on one shared native client/server
    /// session that is created, polled, switched into multiplayer emulation and destroyed by the
    /// methods below.
    /// </summary>
    [DllImport("jEnesisDX")]
    extern static private uint CreateServerJenesis(string host, uint port);

    [DllImport("jEnesisDX")]
    extern static private bool IsClientConnectedJenesis();

    [DllImport("jEnesisDX")]
    private extern static bool CreateClientJenesis(uint host, uint port);

    [DllImport("jEnesisDX")]
    extern static private void DestroyedClientServerJenesis();
    
    [DllImport("jEnesisDX")]
    extern static private void WaitingForClientConnectedJenesis();

    [DllImport("jEnesisDX")]
    extern static private bool IsClientConnectedtoServerJenesis();

    [DllImport("jEnesisDX")]
    extern static private void ForcedOnlineThreadUpdateJenesis(bool enable);

    [DllImport("jEnesisDX")]
    private extern static void SetEmulatorForMultiPlayerJenesis();

    /// <summary>
    /// Injected by Zenject; Start looks the SDK up in the scene if injection left it null.
    /// </summary>
    [Inject]
    private PhoenixSDK Sdk;

    [SerializeField]
    GameObject ObCreateHost;

    [SerializeField]
    GameObject ObJoinHost;

    /// <summary>
    /// Shows the code a host hands to the other player; inputRoomCode holds the code a joiner
    /// types.
    /// </summary>
    public Text generatedRoomCode;
    public InputField inputRoomCode;
    [SerializeField]
    Button btnConfirm;
    [SerializeField]
    GameObject ObbtnClose;
    /// <summary>
    /// Cached in Start; Update swaps its material between mtr (disabled look) and null (normal
    /// look).
    /// </summary>
    Image btnConfirmImg;
    [SerializeField]
    GameObject ObLoading;
    [SerializeField]
    Material mtr;

    /// <summary>
    /// Both start as NONE and are set by OnOpen; Update and DestroyedClientServer branch on them,
    /// and Update sets hostType back to NONE once a local client connects so the polling stops.
    /// </summary>
    private DialogHostType hostType = DialogHostType.NONE;
    private DialogMultiplayerType multiplayerType = DialogMultiplayerType.NONE;

    /// <summary>
    /// Digit alphabet for room codes: a character's index is its digit value, so '0'–'9' are 0–9
    /// and 'a'–'z' are 10–35.
    /// </summary>
    private const string CharList = "0123456789abcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// OnOpen adds one handler per mode with +=; OnConfirmButtonClicked calls every handler
    /// attached to it.
    /// </summary>
    public Action<string> confirmAction;
    public string confirmData;

    void Start()
    {
        btnConfirmImg = btnConfirm.GetComponent<Image>();
        if (Sdk == null)
        {
            Sdk = FindObjectOfType<PhoenixSDK>();
        }
    }

    public override void OnOpen(string data)
    {
        base.OnOpen(data);
        // "LocalJoin" and "OnlineJoin" must match exactly, while the host modes are recognised by
        // "LocalHost:" or "OnlineHost:" followed by a value.
        if (data == "LocalJoin")
        {
            hostType = DialogHostType.CLIENT;
            multiplayerType = DialogMultiplayerType.LOCAL;
            inputRoomCode.text = string.Empty;
            ObCreateHost.SetActive(false);
            ObJoinHost.SetActive(true);
            confirmAction += OnLocalJoinHostClicked;

            ObbtnClose.SetActive(true);
            // The label is the child object named "Text" under the confirm button; renaming that
            // child breaks this lookup.
            GameObject text = btnConfirm.gameObject.transform.Find("Text").gameObject;
            text.GetComponent<Text>().text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
        }
        else if (data == "OnlineJoin")
        {
            hostType = DialogHostType.CLIENT;
            multiplayerType = DialogMultiplayerType.ONLINE;
            inputRoomCode.text = string.Empty;
            ObCreateHost.SetActive(false);
            ObJoinHost.SetActive(true);
            confirmAction += OnOnlineJoinHostClicked;

            ObbtnClose.SetActive(true);
            GameObject text = btnConfirm.gameObject.transform.Find("Text").gameObject;
            text.GetComponent<Text>().text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
        }
        else if (data.Contains("LocalHost:"))
        {
            hostType = DialogHostType.HOST;
            multiplayerType = DialogMultiplayerType.LOCAL;
            // Substring(10) strips the 10-character "LocalHost:" prefix; the rest must parse as a
            // uint, e.g. "LocalHost:1295" becomes 1295, shown as the code "zz".
            string start_data = data.Substring(10);
            {
                generatedRoomCode.text = EncodeBase36(uint.Parse(start_data));
                ObCreateHost.SetActive(true);
                ObJoinHost.SetActive(false);
                // For a local host the OK button simply closes the dialog, and through the
                // override that also destroys the native server.
                confirmAction += OnCloseClicked;
                closeAction = DestroyedClientServer;

                // The close button is hidden, so OK is the host's way out of the dialog.
                ObbtnClose.SetActive(false);
                GameObject text = btnConfirm.gameObject.transform.Find("Text").gameObject;
                text.GetComponent<Text>().text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
            }
        }
        else if (data.Contains("OnlineHost:"))
        {
            hostType = DialogHostType.HOST;
            multiplayerType = DialogMultiplayerType.ONLINE;
            // Substring(11) strips the 11-character "OnlineHost:" prefix; the remainder is shown
            // unchanged as the room code.
            string start_data = data.Substring(11);
            {
                generatedRoomCode.text = start_data;
                ObCreateHost.SetActive(true);
                ObJoinHost.SetActive(false);
                confirmAction += OnInviteClick;
                closeAction = DestroyedClientServer;

                // The online host waits for MultiplayerManager events; OnMultiEvent starts the
                // game once the machine reports ST_READY.
                MultiplayerManager.Instance.addListeners(OnMultiEvent,
                         MultiEvent.CONNECTING,
                         MultiEvent.CONNECTION_SUCCESS,
                         MultiEvent.CONNECTION_FAILED,
                         MultiEvent.CONNECTION_LOST,
                         MultiEvent.LOGIN_FAILED,
                         MultiEvent.STATUS_CHANGED);

                ObbtnClose.SetActive(true);
                GameObject text = btnConfirm.gameObject.transform.Find("Text").gameObject;
                text.GetComponent<Text>().text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_INVITE");
            }
        }

        // The loading indicator is hidden on every open, whatever mode was chosen.
        ObLoading.SetActive(false);
    }

    /// <summary>
    /// Runs every frame: the local host polls the native layer until a client connects, and the
    /// joiner keeps the confirm button's state in step with the input.
    /// </summary>
    void Update()
    {
        switch (hostType)
        {
            case DialogHostType.HOST:
                // Only the local host polls here; the online host is driven entirely by
                // OnMultiEvent.
                if (multiplayerType != DialogMultiplayerType.LOCAL)
                    break;
                WaitingForClientConnectedJenesis();
                if (IsClientConnectedJenesis())
                {
                    // hostType is cleared first so later frames stop polling and the game is not
                    // started a second time.
                    hostType = DialogHostType.NONE;
                    // Calls the base close directly, bypassing the override, so the native server
                    // stays alive for the game that starts next.
                    base.OnCloseClicked(string.Empty);
                    SetEmulatorForMultiPlayerJenesis();

                    gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Local;
                    gameManager.MainMenuScene.StartPhoenix(null);
                }
                break;
            case DialogHostType.CLIENT:
                if (multiplayerType == DialogMultiplayerType.LOCAL)
                {
                    // A local code needs at least 4 characters before OK is enabled, while an
                    // online code only needs to be non-empty.
                    if (inputRoomCode.text.Length < 4)
                    {
                        btnConfirmImg.material = mtr;
                        btnConfirm.interactable = false;
                    }
                    else
                    {
                        btnConfirmImg.material = null;
                        btnConfirm.interactable = true;
                    }
                }
                else
                {
                    if (inputRoomCode.text.Length == 0)
                    {
                        btnConfirmImg.material = mtr;
                        btnConfirm.interactable = false;
                    }
                    else
                    {
                        btnConfirmImg.material = null;
                        btnConfirm.interactable = true;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sends the typed code to the SDK's FindMachineRequest along with the game code and client
    /// version. On success it subscribes to connection events and hands the result to
    /// MultiplayerManager; on failure it closes the dialog and shows an error.
    /// </summary>
    private void OnOnlineJoinHostClicked(string data)
    {
        if (inputRoomCode.text == string.Empty)
            return;
        ObLoading.SetActive(true);

        Sdk.FindMachineRequest(GameConfigs.GameCode, GameConfigs.GameClientVersion.ToString(), inputRoomCode.text,
            (result) =>
            {
                // Listeners are added before the lobby result is passed on, so OnMultiEvent is
                // already subscribed when connection events follow.
                MultiplayerManager.Instance.addListeners(OnMultiEvent,
                                                          MultiEvent.CONNECTING,
                                                          MultiEvent.CONNECTION_SUCCESS,
                                                          MultiEvent.CONNECTION_FAILED,
                                                          MultiEvent.CONNECTION_LOST,
                                                          MultiEvent.LOGIN_FAILED,
                                                          MultiEvent.STATUS_CHANGED);
                MultiplayerManager.Instance.onLoobyResult(result);
            },(code, errmsg) =>
            {
                string errmsg_key = "_MESSAGE_MULTI_SERVER_ERROR";
                // errmsg is used as a localization key; when it is null the generic server-error
                // key is used instead.
                if (errmsg != null)
                    errmsg_key = errmsg;
                // The override also removes the event listener and disconnects, because
                // multiplayerType is ONLINE here.
                OnCloseClicked(string.Empty);
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(errmsg_key));
                ObLoading.SetActive(false);
            });
    }

    private void OnLocalJoinHostClicked(string data)
    {
        if (inputRoomCode.text == string.Empty)
            return;

        ObLoading.SetActive(true);
        // The connection attempt runs as a coroutine so it can wait half a second without blocking
        // the frame.
        StartCoroutine(FindServer());
    }

    /// <summary>
    /// Writes digits into a 32-slot buffer from the end, least significant first, then copies out
    /// only the used tail. The do/while loop means 0 becomes "0". For example, 1295 gives 1295 % 36
    /// = 35 ('z'), then 35 % 36 = 35 ('z'), so the result is "zz".
    /// </summary>
    public static string EncodeBase36(uint value)
    {
        var i = 32u;
        var buffer = new char[i];
        var targetBase = (uint)CharList.Length;

        do
        {
            buffer[--i] = CharList[(int)(value % targetBase)];
            value /= targetBase;
        }
        while (value > 0);

        char[] result = new char[32 - i];
        Array.Copy(buffer, i, result, 0, 32 - i);
        return new string(result);
    }

    /// <summary>
    /// Lowercases the input and reverses it so that position 0 is the least significant digit, then
    /// sums each digit value times 36^pos. For example, "ZZ" becomes "zz", giving 35·1 + 35·36 =
    /// 1295. An empty string yields 0.
    /// </summary>
    public static uint DecodeBase36(string input)
    {
        var reversed = input.ToLower().ToCharArray();
        Array.Reverse(reversed);
        var reversedStr = new string(reversed);
        uint result = 0;
        var pos = 0;

        foreach (var c in reversedStr)
        {
            result += (uint)(CharList.IndexOf(c) * (long)Math.Pow(36, pos));
            pos++;
        }
        return result;
    }

    private IEnumerator FindServer()
    {
        // A decoded value of 0 (for example from the code "0") is never tried and falls through to
        // the init-failure message.
        uint host = DecodeBase36(inputRoomCode.text);

        bool success = false;
        if (host != 0)
            success = CreateClientJenesis(host, GameConfigs.Port);
        if (success)
        {
            // Emulation mode and forced network updates are switched on before the wait, so the
            // native layer can progress the connection during it.
            SetEmulatorForMultiPlayerJenesis();
            ForcedOnlineThreadUpdateJenesis(true);

            // There is a single half-second wait; a connection not reported by then is treated as
            // a wrong code and destroyed.
            yield return new WaitForSeconds(0.5f);
            if (IsClientConnectedtoServerJenesis())
            {
                ForcedOnlineThreadUpdateJenesis(false);
                // Like the host path in Update, this uses the base close so the new native
                // connection is not torn down.
                base.OnCloseClicked(string.Empty);
                gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Local;
                gameManager.MainMenuScene.StartPhoenix(null);
            }
            else
            {
                ForcedOnlineThreadUpdateJenesis(false);
                DestroyedClientServerJenesis();
                gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_CREATEJOIN_CONTENT_WRONG_CODE"), false);
            }
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_CREATEJOIN_CONTENT_INIT_FAIL"), false);
        }
        // Reached on every branch, so the loading indicator is always hidden when the attempt
        // ends.
        ObLoading.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Tears down whichever session this dialog set up: LOCAL destroys the native client/server,
    /// and any other type, including NONE, removes the event listener and disconnects
    /// MultiplayerManager.
    /// </summary>
    public void DestroyedClientServer(string data)
    {
        if (multiplayerType == DialogMultiplayerType.LOCAL)
        {
            DestroyedClientServerJenesis();
        }
        else
        {
            MultiplayerManager.Instance.removeListener(OnMultiEvent);
            MultiplayerManager.Instance.Disconnect(false);
        }
    }

    /// <summary>
    /// Builds an invite link for the shown room code, then starts an Android ACTION_SEND intent
    /// with that link as plain text through the current Unity activity. It relies on the Android
    /// Java bridge classes.
    /// </summary>
    private void OnInviteClick(string data)
    {
        string inviteLink = Sdk.GenerateLinkInviteToJoinRoom(generatedRoomCode.text);
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), inviteLink);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }

    /// <summary>
    /// Every close through this override tears the session down first; error paths and the local
    /// host's OK button rely on that.
    /// </summary>
    public override void OnCloseClicked(string data)
    {
        DestroyedClientServer(string.Empty);
        base.OnCloseClicked(data);
    }

    public void OnConfirmButtonClicked(string data)
    {
        // The button's data is stored before the handlers run, and the handlers also receive it as
        // their argument.
        confirmData = data;
        if (confirmAction != null)
        {
            confirmAction(data);
        }
    }

    /// <summary>
    /// Drives the online flow. CONNECTING shows the loader and CONNECTION_SUCCESS sends the login.
    /// CONNECTION_FAILED, CONNECTION_LOST and LOGIN_FAILED close the dialog, which also
    /// disconnects, and show a message. STATUS_CHANGED starts the online game once the machine is
    /// ready.
    /// </summary>
    public void OnMultiEvent(MultiEvent e, System.Object data)
    {
        switch (e)
        {
            case MultiEvent.CONNECTING:
                {
                    ObLoading.SetActive(true);
                }
                break;
            case MultiEvent.CONNECTION_SUCCESS:
                {
                    MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
                }
                break;
            case MultiEvent.CONNECTION_FAILED:
                {
                    OnCloseClicked(string.Empty);
                    gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_FAILED"));
                    ObLoading.SetActive(false);
                }
                break;
            case MultiEvent.CONNECTION_LOST:
                {
                    OnCloseClicked(string.Empty);
                    gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_LOST"));
                    ObLoading.SetActive(false);
                }
                break;
            case MultiEvent.LOGIN_FAILED:
                {
                    OnCloseClicked(string.Empty);
                    ObLoading.SetActive(false);
                    string errmsg_key = "_MESSAGE_MULTI_SERVER_ERROR";
                    // For a failed login, the event data is converted to a string and used as the
                    // localization key of the error shown.
                    if (data != null)
                        errmsg_key = data.ToString();
                    gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(errmsg_key));
                }
                break;
            case MultiEvent.STATUS_CHANGED:
                {
                    // STATUS_CHANGED data is cast straight to MachineStatus, so any other payload
                    // type throws here.
                    MachineStatus machineStatus = (MachineStatus)data;
                    if (machineStatus.status == MachineStatusCode.ST_READY)
                    {
                        gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
                        // The listener is removed before the game starts so later events no longer
                        // reach this dialog; the dialog itself is not closed on this path.
                        MultiplayerManager.Instance.removeListener(OnMultiEvent);
                        gameManager.MainMenuScene.StartPhoenix(null);
                    }
                }
                break;
        }
    }

    enum DialogHostType
    {
        CLIENT,
        HOST,
        NONE
    }

    enum DialogMultiplayerType
    {
        ONLINE,
        LOCAL,
        NONE
    }
}
