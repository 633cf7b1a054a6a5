/*
 * Sets the contract of an emulator core: loading a game, frame and micro-step updates, rendering,
 * pause and background changes, input for each pad, save files and states, and reads and writes of
 * ROM and memory values. A subclass must implement every abstract member. The base class only
 * holds the texture that the core draws into and hands it out.
 */
using UnityEngine;

/// <summary>
/// Base of the emulator cores that PhoenixManager drives; SegaGenesis overrides each member.
/// </summary>
public abstract class Emulator
{
    /// <summary>
    /// Set by the subclass; GetCurrentTexture returns it as is, so it is null until the core
    /// assigns it.
    /// </summary>
    protected Texture2D curTexture;

    public abstract void Init();
    public abstract void StartGame(byte[] data, int datasize);
    public abstract void Update();
    public abstract void UpdateInMicro(int delta);
    public abstract void Render();
    public abstract void Destroyed();
    public abstract void OnPause();
    public abstract void OnResume();
    public abstract void OnEnterBackGround();
    public abstract void OnEnterForeGround();
    public abstract void RegisterDelegate();
    public abstract void EnableSound(bool enable);
    public abstract void UpdateInput(GameInputController inputController);
    public abstract void UpdateInputP1(byte[] key);
    public abstract void UpdateInputP2(byte[] key);
    public abstract bool SaveGame(string filePath);
    public abstract void LoadGame(string filePath, int crc);
    public abstract byte[] GetGameState(bool compress = false);
    public abstract void SetGameState(byte[] state, bool decompress = false);
    public abstract void WriteRomAt(uint address, byte value);
    public abstract byte GetRomAt(uint address);
    public abstract int GetValueAt(uint address, bool isShort = true, bool isDecimal = true);
    public abstract void WriteValueAt(uint address, uint value, bool isShort = true);
    public abstract void UpdateSinglePlayer();
    public abstract int GetByteAt(uint address);
    public abstract void WriteByteAt(uint address, uint value);
    public abstract byte[] GetFrameBuffer();
    public abstract void UpdateSoundContext(bool focus);

    public Texture2D GetCurrentTexture()
    {
        return curTexture;
    }
}
