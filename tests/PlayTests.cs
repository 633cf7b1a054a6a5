/*
 * Tests the single-player game stack in-process through the Game helper, from startup to play.
 * Game.Play starts a session that most tests drive, with Game.Step and Game.Screen to advance and
 * capture frames. They check startup and service composition, input reaching the emulator, pause,
 * battery RAM, save states, rewind, high scores, cheats, button layouts and texture copying.
 */
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void StartComposesGameCoreAndOpensFirstScene()
    {
        Game.Start(consent: false);
        Assert.Equal("AgeGate", Application.loadedLevelName);
        Assert.NotNull(Game.Find<DialogAgeGate>());
        GameObject core = Game.Find<GameManager>().gameObject;
        MonoBehaviour[] services = core.GetComponents<MonoBehaviour>();
        Assert.Equal(15, services.Length);
        // Each component on the core object must be the only MonoBehaviour of its type anywhere,
        // so no service is duplicated.
        Assert.All(services, s => Assert.Single(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(), o => o.GetType() == s.GetType()));
        // Without consent the startup stops at the age gate and player input stays disabled.
        Assert.False(Game.Find<GameInputController>().enabled);

        // A second Start with the default consent moves on to the main menu.
        Game.Start();
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Fact]
    public void PlayRunsFramesAndHeldKeyReachesEmulator()
    {
        PhoenixManager phoenix = Game.Play();
        Assert.Equal(GameManager.PlayingMode.Single, Game.Find<GameManager>().ModePlay);
        Assert.Equal(PhoenixManager.ConsoleState.Playing, phoenix.State);
        Assert.True(Game.Find<GameInputController>().enabled);
        byte[] first = Game.Screen();
        // Waits just over a second before stepping; the FPS label is checked below.
        Thread.Sleep(1100);
        Input.SetKey(KeyCode.Z, true);
        Game.Step(2);
        Input.SetKey(KeyCode.Z, false);
        // Only the bytes after the first 320 * 8 * 3 are compared, so a change must appear beyond
        // that leading part of the frame.
        Assert.NotEqual(first.Skip(320 * 8 * 3), Game.Screen().Skip(320 * 8 * 3));
        Assert.StartsWith("FPS: ", phoenix.txtFPS.text);
        // Holding Z lights cell 4 of pad 0 but not the neighbouring cell 5.
        Assert.True(Game.Lit(0, 4));
        Assert.False(Game.Lit(0, 5));
    }

    [Fact]
    public void PauseStopsFramesAndKeepsBatteryRam()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.PauseGame();
        Assert.True(phoenix.IsPauseGame());
        Game.Step();
        byte[] paused = Game.Screen();
        // Real time passes between the two steps, yet a paused game must produce an identical
        // frame.
        Thread.Sleep(100);
        Game.Step();
        Assert.Equal(paused, Game.Screen());
        phoenix.ResumeGame();
        // Focus loss, background and foreground, and an audio interruption after resuming must all
        // leave the game running.
        PlayerLoop.SendMessageToAll("OnApplicationFocus", false);
        phoenix.OnEnterBackGround();
        phoenix.OnEnterForeGround();
        phoenix.AudioSessionInterruptionBegan(string.Empty);
        phoenix.AudioSessionInterruptionEnd(string.Empty);
        Assert.False(phoenix.IsPauseGame());
        Thread.Sleep(100);
        Game.Step();
        Assert.NotEqual(paused, Game.Screen());

        string bram = GameSave.Instance.GetBramSlotPath();
        byte[] stored = File.ReadAllBytes(bram);
        // Marks the stored battery RAM so the value can be found again after a restart from the
        // main menu.
        stored[0] = 0x5A;
        File.WriteAllBytes(bram, stored);
        Game.Find<SceneOpener>().OpenScene("MainMenu");
        Game.Find<MainMenuScene>().OnPlayClicked();
        Game.Step();
        string state = Path.Combine(Application.persistentDataPath, "state");
        Game.Find<PhoenixManager>().SaveGame(state, null);
        // The marked byte appears at offset 0x10000 of a saved state, showing the battery RAM file
        // was loaded into the new session.
        Assert.Equal(0x5A, File.ReadAllBytes(state)[0x10000]);
    }

    [Fact]
    public void SaveLoadAndStartPhoenixRestoreState()
    {
        PhoenixManager phoenix = Game.Play();
        string file = Path.Combine(Application.persistentDataPath, "slot1");
        phoenix.SetValueAtAddress(0xFF0010, 0xBEEF, true);
        bool saved = false;
        // The callback receives the save result; the assert relies on it having run before
        // SaveGame returns.
        phoenix.SaveGame(file, success => saved = success);
        Assert.True(saved);
        phoenix.SetValueAtAddress(0xFF0010, 0, true);
        phoenix.LoadGame(file);
        Assert.Equal(0xBEEF, phoenix.GetValueAtAddress(0xFF0010, true, false));

        // A new SegaGenesis instance reads and writes the same emulator state that PhoenixManager
        // uses.
        SegaGenesis genesis = new SegaGenesis();
        byte[] compressed = genesis.GetGameState(true);
        // A compressed state must be non-empty and at most half of the raw state size.
        Assert.InRange(compressed.Length, 1, SegaGenesis.JENESIS_STATE_SIZE / 2);
        phoenix.SetValueAtAddress(0xFF0010, 0, true);
        genesis.SetGameState(compressed, true);
        Assert.Equal(0xBEEF, phoenix.GetValueAtAddress(0xFF0010, true, false));

        Game.Find<SceneOpener>().OpenScene("MainMenu");
        Game.Find<MainMenuScene>().StartPhoenix(file);
        Game.Step();
        Assert.Equal(0xBEEF, Game.Find<PhoenixManager>().GetValueAtAddress(0xFF0010, true, false));
        // Starting from a save file restores its memory but leaves no current file path set.
        Assert.Null(GameSave.Instance.CurFilePath);
    }

    [Fact]
    public void RewindReplaysNewestFirstThenRestoresOldest()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetByteAtAddress(0xFF0000, 1);
        Thread.Sleep(1500);
        phoenix.SetByteAtAddress(0xFF0000, 2);
        Thread.Sleep(1000);
        phoenix.SetByteAtAddress(0xFF0000, 3);
        phoenix.PauseGame();
        // The three writes are spread over about 2.5 seconds so that rewind has several snapshots
        // to replay.
        phoenix.PlayReWindVideo();
        Game.Step();
        byte[] newest = Game.Screen();
        Game.Step();
        Assert.NotEqual(newest, Game.Screen());
        Game.Step();
        // After the replayed frames the console is playing again, restored to the oldest snapshot,
        // where the byte was 1.
        Assert.Equal(PhoenixManager.ConsoleState.Playing, phoenix.State);
        Assert.Equal(1, phoenix.GetByteAtAddress(0xFF0000));
    }

    [Fact]
    public void HighScoreReadsBcdWhilePlayingOrPausing()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetValueAtAddress(GameConfigs.hiScoreAddress[0], 0x1234, GameConfigs.isShort);
        // The score is stored as BCD, so the hex value 0x1234 reads back as the decimal 1234.
        Assert.Equal(1234, phoenix.GetLocalGenesisHighScore());
        phoenix.PauseGame();
        Assert.Equal(1234, phoenix.GetLocalGenesisHighScore());
        Game.Find<SceneOpener>().OpenScene("MainMenu");
        // Once the game scene is left, the high score reads as 0.
        Assert.Equal(0, phoenix.GetLocalGenesisHighScore());
    }

    [Fact]
    public void QuickCheatWritesRomAndRevertsAfter30Seconds()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetByteAtAddress(0xFF0020, 0x7F);
        Assert.Equal(0x7F, phoenix.GetByteAtAddress(0xFF0020));
        SegaGenesis genesis = new SegaGenesis();
        byte low = genesis.GetRomAt(0x300), high = genesis.GetRomAt(0x301);
        // The value 1A2B is written with its low byte 0x2B at 0x300 and its high byte 0x1A at
        // 0x301.
        phoenix.ApplyQuickCheat("300", "1A2B");
        Assert.Equal(0x2B, genesis.GetRomAt(0x300));
        Assert.Equal(0x1A, genesis.GetRomAt(0x301));
        // After Step(1, 29) the patch is still present; a further Step(1, 2) restores both
        // original bytes.
        Game.Step(1, 29);
        Assert.Equal(0x2B, genesis.GetRomAt(0x300));
        Game.Step(1, 2);
        Assert.Equal(low, genesis.GetRomAt(0x300));
        Assert.Equal(high, genesis.GetRomAt(0x301));
    }

    [Fact]
    public void SixButtonLayoutLetsXReachEmulator()
    {
        PhoenixManager phoenix = Game.Play();
        Input.SetKey(KeyCode.A, true);
        Game.Step(2);
        // With the default three-button layout, A does not light cell 8 of pad 0.
        Assert.False(Game.Lit(0, 8));
        phoenix.SetButtonLayout(6);
        Game.Step();
        Assert.True(Game.Lit(0, 8));
        // Returning to three buttons while A is still held must clear cell 8 again.
        phoenix.SetButtonLayout(3);
        Game.Step();
        Input.SetKey(KeyCode.A, false);
        Assert.False(Game.Lit(0, 8));
    }

    [Fact]
    public void VideoOutputHandlerCopiesRowsToTextureBottom()
    {
        VideoOutputHandler video = new VideoOutputHandler();
        video.Link(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, 3, 3);
        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        video.UpdateTexture(texture);
        int[] pixels = new int[16];
        // RGBA32 stores 4 bytes per pixel, so 64 bytes hold all 16 pixels as ints.
        Buffer.BlockCopy(texture.GetRawTextureData(), 0, pixels, 0, 64);
        // The 3 by 3 source fills texture rows 1 to 3 and columns 0 to 2; row 0 and column 3 stay
        // zero.
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 2, 3, 0, 4, 5, 6, 0, 7, 8, 9, 0 }, pixels);
        video.Resize(5, 1);
        // Resize(5, 1) yields a buffer of 32 entries.
        Assert.Equal(8 * 4, video.BUFFER.Length);
    }
}
