/*
 * Wraps a native emulator core from the jEnesisDX library behind the Emulator base class and the
 * six-button, rewind and local-multiplayer interfaces, using P/Invoke. Init must run first,
 * because it starts the core and allocates the shared frame buffer and texture that Render and
 * RenderFrameRewindBuffer refill. StartGame and LoadGame load the Bram after the game, and OnPause
 * saves it. Save states travel as fixed-size byte arrays, optionally LZ4-compressed. The native
 * code calls back into static methods that open waiting and error dialogs on the current
 * PlayGameScene.
 */
using AOT;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SegaGenesis : Emulator, ISixButtonControll, IReWindFeature, ILocalMultiplayerFeature
{
    /// <summary>
    /// Bytes per pixel in the RGB24 texture: 320 x 240 pixels x 3 gives a 230,400-byte frame.
    /// </summary>
    public const int TEXTURE_PIXEL_SIZE = 0x3;
    public const int EMULATOR_WIDTH = 0x140;
    public const int EMULATOR_HEIGHT = 0xF0;
    /// <summary>
    /// Byte length of one uncompressed state (140,620); GetGameState and SetGameState size all of
    /// their buffers from it.
    /// </summary>
    public const int JENESIS_STATE_SIZE = 0x2254C;

    /// <summary>
    /// A shared frame buffer that native calls fill in place; GetFrameBuffer hands out this same
    /// array.
    /// </summary>
    private byte[] _BUFFER;

    #region Dll Functions

    /// <summary>
    /// Every import below binds to the same native library by name, so names and parameter types
    /// must match its exports.
    /// </summary>
    [DllImport("jEnesisDX")]
    static extern void EnableSixButtonControllJenesis(bool enable);
    [DllImport("jEnesisDX")]
    static extern void InitJenesis();
    [DllImport("jEnesisDX")]
    static extern bool StartGameJenesis(byte[] data, int datasize);
    [DllImport("jEnesisDX")]
    static extern void UpdateJenesis();
    [DllImport("jEnesisDX")]
    static extern void UpdateInMicroJenesis(int deltatime);
    [DllImport("jEnesisDX")]
    static extern void UpdateSinglePlayJenesis();
    [DllImport("jEnesisDX")]
    static extern void GetFrameBufferJenesis(byte[] buffer, int width, int height);
    [DllImport("jEnesisDX")]
    static extern void GetFirstPixelJenesis(byte[] buffer);
    [DllImport("jEnesisDX")]
    static extern void UpdateInputJenesis(byte[] player1, byte[] player2);
    [DllImport("jEnesisDX")]
    static extern void UpdateInputP1Jenesis(byte[] player);
    [DllImport("jEnesisDX")]
    static extern void UpdateInputP2Jenesis(byte[] player);
    [DllImport("jEnesisDX")]
    static extern void GetStateJenesis(byte[] state);
    [DllImport("jEnesisDX")]
    static extern void SetStateJenesis(byte[] state);
    [DllImport("jEnesisDX")]
    static extern bool SaveGameJenesis(string filepath);
    [DllImport("jEnesisDX")]
    static extern bool LoadGameJenesis(string filepath, int crc);
    [DllImport("jEnesisDX")]
    static extern void SetBramSavePath(string filepath);
    [DllImport("jEnesisDX")]
    static extern void LoadBram();
    [DllImport("jEnesisDX")]
    static extern void SaveBram();
    [DllImport("jEnesisDX")]
    static extern int LZ4Compress(byte[] source, byte[] dest, int sourceSize, int maxDestSize);
    [DllImport("jEnesisDX")]
    static extern int LZ4DeCompress(byte[] source, byte[] dest, int decompressedSize, int maxDecompressedSize);
    [DllImport("jEnesisDX")]
    static extern void ShutDownJenesis();
    [DllImport("jEnesisDX")]
    static extern void WriteRomAtJenesis(uint address, byte value);
    [DllImport("jEnesisDX")]
    static extern byte GetRomAtJenesis(uint address);
    [DllImport("jEnesisDX")]
    static extern byte GetByteAtJenesis(uint address);
    [DllImport("jEnesisDX")]
    static extern void WriteByteAtJenesis(uint address, uint value);
    [DllImport("jEnesisDX")]
    static extern int GetValueAtJenesis(uint address, bool isShort, bool isDecimal);
    [DllImport("jEnesisDX")]
    static extern void WriteValueAtJenesis(uint address, uint value, bool isShort);
    [DllImport("jEnesisDX")]
    static extern void EnableSoundJenesis(bool enable);
    [DllImport("jEnesisDX")]
    static extern void OnPauseJenesis();
    [DllImport("jEnesisDX")]
    static extern void OnResumeJenesis();
    [DllImport("jEnesisDX")]
    static extern void OnEnterBackGroundJenesis();
    [DllImport("jEnesisDX")]
    static extern void OnEnterForeGroundJenesis();
    [DllImport("jEnesisDX")]
    static extern bool GetFrameRewindBufferJenesis(byte[] buffer, int width, int height);
    [DllImport("jEnesisDX")]
    static extern void LoadGameReWindStateJenesis();
    [DllImport("jEnesisDX")]
    static extern void SetupGameReWindStateJenesis(int second);
    [DllImport("jEnesisDX")]
    static extern void UpdateContext(bool focusStatus);
    /// <summary>
    /// These setters take a native-callable function type and a managed callback; RegisterDelegate
    /// supplies them through DelegateHandler.
    /// </summary>
    [DllImport("jEnesisDX")]
    static extern void SetShowWaitingDialogFunc(DelegateHandler.InputStringDelegate fnc, DelegateHandler.InputManagedStringDelegate cb);
    [DllImport("jEnesisDX")]
    static extern void SetCloseWaitingDialogFunc(DelegateHandler.InputStringDelegate fnc, DelegateHandler.InputManagedStringDelegate cb);
    [DllImport("jEnesisDX")]
    static extern void SetShowWaitingDialogWithCodeFunc(DelegateHandler.InputStringDelegate fnc, DelegateHandler.InputManagedStringDelegate cb);
    [DllImport("jEnesisDX")]
    static extern void SetShowWaitingDialogWithRetryFunc(DelegateHandler.InputStringDelegate fnc, DelegateHandler.InputManagedStringDelegate cb);
    [DllImport("jEnesisDX")]
    static extern void SetShowWrongRomNameDialogFunc(DelegateHandler.InputStringDelegate fnc, DelegateHandler.InputManagedStringDelegate cb);
    [DllImport("jEnesisDX")]
    static extern void SendQuitMessageToOther();
    [DllImport("jEnesisDX")]
    static extern bool IsInMultiplayerModeJenesis();
    [DllImport("jEnesisDX")]
    static extern void ClientReConnectJenesis();

    #endregion

    #region Callback

    /// <summary>
    /// MonoPInvokeCallback lets AOT builds such as IL2CPP generate a native entry point for this
    /// static method so the core can call it. Instance methods can't be passed this way.
    /// </summary>
    [MonoPInvokeCallback(typeof(DelegateHandler.InputStringDelegate))]
    static void ShowWaitingDialog(string str)
    {
        // Looks up the scene on every call; when no PlayGameScene is loaded, the message is
        // dropped. The four callbacks below follow the same pattern.
        PlayGameScene playGameScene = UnityEngine.Object.FindObjectOfType<PlayGameScene>();
        if (playGameScene != null)
        {
            playGameScene.ShowWaitingDialog(str);
        }
    }

    [MonoPInvokeCallback(typeof(DelegateHandler.InputStringDelegate))]
    static void CloseWaitingDialog(string str)
    {
        PlayGameScene playGameScene = UnityEngine.Object.FindObjectOfType<PlayGameScene>();
        if (playGameScene != null)
        {
            playGameScene.CloseWaitingDialog(str);
        }
    }

    [MonoPInvokeCallback(typeof(DelegateHandler.InputStringDelegate))]
    static void ShowWaitingDialogWithCode(string str)
    {
        PlayGameScene playGameScene = UnityEngine.Object.FindObjectOfType<PlayGameScene>();
        if (playGameScene != null)
        {
            playGameScene.ShowWaitingDialogWithCode(str);
        }
    }

    [MonoPInvokeCallback(typeof(DelegateHandler.InputStringDelegate))]
    static void ShowWaitingDialogWithRetry(string str)
    {
        PlayGameScene playGameScene = UnityEngine.Object.FindObjectOfType<PlayGameScene>();
        if (playGameScene != null)
        {
            playGameScene.ShowWaitingDialogWithRetry(str);
        }
    }

    [MonoPInvokeCallback(typeof(DelegateHandler.InputStringDelegate))]
    static void ShowWrongRomNameDialog(string str)
    {
        PlayGameScene playGameScene = UnityEngine.Object.FindObjectOfType<PlayGameScene>();
        if (playGameScene != null)
        {
            playGameScene.ShowWrongRomNameDialog(str);
        }
    }

    #endregion

    public override void Init()
    {
        // This must precede every other native call here, since the core is started by it.
        InitJenesis();
        // The exact raw size of the RGB24 texture that LoadRawTextureData fills.
        _BUFFER = new byte[EMULATOR_WIDTH * EMULATOR_HEIGHT * TEXTURE_PIXEL_SIZE];
        // Mip-maps are off, so the texture's raw data is the single level that _BUFFER covers
        // exactly.
        curTexture = new Texture2D(EMULATOR_WIDTH, EMULATOR_HEIGHT, TextureFormat.RGB24, false);
    }

    public void EmulatorSetBramSavePath(string filePath)
    {
        SetBramSavePath(filePath);
    }

    public override void StartGame(byte[] data, int datasize)
    {
        StartGameJenesis(data, datasize);
        Debug.LogErrorFormat("LoadBram - datasize = {0}", datasize);
        // The Bram load follows the game start; LoadGame repeats the same step after a state file.
        LoadBram();
    }

    public override void Update()
    {
        UpdateJenesis();
    }

    public override void UpdateInMicro(int delta)
    {
        UpdateInMicroJenesis(delta);
    }

    public override void Render()
    {
        // Fills _BUFFER in place with one 320x240 RGB24 frame. Apply is needed before the GPU sees
        // the new pixels.
        GetFrameBufferJenesis(_BUFFER, EMULATOR_WIDTH, EMULATOR_HEIGHT);
        curTexture.LoadRawTextureData(_BUFFER);
        curTexture.Apply();
    }

    public override void Destroyed()
    {
        ShutDownJenesis();
    }

    public override void OnPause()
    {
        OnPauseJenesis();
        Debug.LogErrorFormat("SaveBram");
        // Each pause also writes the Bram out through SaveBram.
        SaveBram();
    }

    public override void OnResume()
    {
        OnResumeJenesis();
    }

    public override void OnEnterBackGround()
    {
        OnEnterBackGroundJenesis();
    }

    public override void OnEnterForeGround()
    {
        OnEnterForeGroundJenesis();
    }

    public override void RegisterDelegate()
    {
        // Hands each native setter its managed callback; the static callbacks above can fire only
        // after this has run.
        DelegateHandler.Instance.AddCallBack(SetShowWaitingDialogFunc, ShowWaitingDialog);
        DelegateHandler.Instance.AddCallBack(SetCloseWaitingDialogFunc, CloseWaitingDialog);
        DelegateHandler.Instance.AddCallBack(SetShowWaitingDialogWithCodeFunc, ShowWaitingDialogWithCode);
        DelegateHandler.Instance.AddCallBack(SetShowWaitingDialogWithRetryFunc, ShowWaitingDialogWithRetry);
        DelegateHandler.Instance.AddCallBack(SetShowWrongRomNameDialogFunc, ShowWrongRomNameDialog);
    }

    public override void EnableSound(bool enable)
    {
        EnableSoundJenesis(enable);
    }

    public override void UpdateInput(GameInputController inputController)
    {
        // Sends both players' key arrays in one call, so PlayerKeys needs at least two entries.
        UpdateInputJenesis(inputController.PlayerKeys[0], inputController.PlayerKeys[1]);
    }

    public override void UpdateInputP1(byte[] key)
    {
        UpdateInputP1Jenesis(key);
    }

    public override void UpdateInputP2(byte[] key)
    {
        UpdateInputP2Jenesis(key);
    }

    public override bool SaveGame(string filePath)
    {
        return SaveGameJenesis(filePath);
    }

    public override void LoadGame(string filePath, int crc)
    {
        LoadGameJenesis(filePath, crc);
        Debug.LogErrorFormat("LoadGame = {0} - crc = {1}", filePath, crc);
        LoadBram();
    }

    /// <summary>
    /// Without compression this returns the full 140,620-byte state. With compression, the LZ4
    /// output goes into a scratch buffer of the same size and is then trimmed to the returned
    /// length; for example, a 30,000-byte result becomes a 30,000-byte array. A return of 0 or less
    /// gives null.
    /// </summary>
    public override byte[] GetGameState(bool compress = false)
    {
        byte[] state = new byte[JENESIS_STATE_SIZE];
        GetStateJenesis(state);

        if (compress)
        {
            byte[] temp = new byte[JENESIS_STATE_SIZE];
            int ret = LZ4Compress(state, temp, JENESIS_STATE_SIZE, JENESIS_STATE_SIZE);
            if (ret > 0)
            {
                byte[] compressed = new byte[ret];
                Buffer.BlockCopy(temp, 0, compressed, 0, ret);
                return compressed;
            }
            return null;
        }

        return state;
    }

    public override void SetGameState(byte[] state, bool decompress = false)
    {
        if (decompress)
        {
            // The compressed length and the 140,620-byte limit are passed to the decompressor
            // before the result goes to the core. Uncompressed input goes straight through, so it
            // must already be a full state.
            byte[] decompressed = new byte[JENESIS_STATE_SIZE];
            LZ4DeCompress(state, decompressed, state.Length, JENESIS_STATE_SIZE);
            SetStateJenesis(decompressed);
        }
        else
        {
            SetStateJenesis(state);
        }
    }

    public override void WriteRomAt(uint address, byte value)
    {
        WriteRomAtJenesis(address, value);
    }

    public override byte GetRomAt(uint address)
    {
        return GetRomAtJenesis(address);
    }

    public override int GetValueAt(uint address, bool isShort = true, bool isDecimal = true)
    {
        // isShort and isDecimal default to true here, and the native core decides how they shape
        // the read.
        return GetValueAtJenesis(address, isShort, isDecimal);
    }

    public override void WriteValueAt(uint address, uint value, bool isShort = true)
    {
        WriteValueAtJenesis(address, value, isShort);
    }

    public override void UpdateSinglePlayer()
    {
        UpdateSinglePlayJenesis();
    }

    public override int GetByteAt(uint address)
    {
        return GetByteAtJenesis(address);
    }

    public override void WriteByteAt(uint address, uint value)
    {
        WriteByteAtJenesis(address, value);
    }

    public override byte[] GetFrameBuffer()
    {
        // Returns the live buffer, not a copy, so its contents change on the next Render or
        // RenderFrameRewindBuffer.
        return _BUFFER;
    }

    public override void UpdateSoundContext(bool focus)
    {
        UpdateContext(focus);
    }

    public void EnableSixButtonControll(bool enable)
    {
        EnableSixButtonControllJenesis(enable);
    }

    public void SetupGameReWind(int second)
    {
        SetupGameReWindStateJenesis(second);
    }

    public bool RenderFrameRewindBuffer()
    {
        // The texture is uploaded only when the core reports a rewind frame; on false, the texture
        // keeps its previous image.
        if (GetFrameRewindBufferJenesis(_BUFFER, EMULATOR_WIDTH, EMULATOR_HEIGHT))
        {
            curTexture.LoadRawTextureData(_BUFFER);
            curTexture.Apply();
            return true;
        }
        return false;
    }

    public void LoadGameReWindState()
    {
        LoadGameReWindStateJenesis();
    }

    public void SendQuitMessage()
    {
        SendQuitMessageToOther();
    }

    public bool IsInMultiplayerMode()
    {
       return IsInMultiplayerModeJenesis();
    }

    public void ClientReconnect()
    {
        ClientReConnectJenesis();
    }
}
