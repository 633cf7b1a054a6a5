/*
 * Tests two-player sessions by running separate Host processes as host and client through Player,
 * for both local and server-based online play. A third test drives the join dialog in-process. The
 * end-to-end tests check room codes, errors for bad or missing rooms, and matching screens while
 * both players hold keys. They also check what each side shows when the other leaves or the server
 * stops.
 */
using System.Diagnostics;
using Xunit;

public class TwoPlayerTests
{
    static string Code(string shown)
    {
        // Takes the text after ": " on the first printed line that mentions generatedRoomCode;
        // First throws if no such line exists.
        return shown.Split('\n').First(l => l.Contains("generatedRoomCode")).Split(": ")[1];
    }

    // The host holds A (player 1), the client B (player 2): both screens light the same cells.
    static void BothScreensShowBothKeys(Player host, Player client)
    {
        host.Run("key Z down");
        client.Run("key X down", "wait 0.5");
        byte[] strip = host.Strip();
        Assert.Equal(strip, client.Strip());
        // Samples every 39th byte over 24 cells and expects exactly cells 4 and 17 to be fully
        // lit.
        Assert.Equal(new[] { 4, 17 }, Enumerable.Range(0, 24).Where(cell => strip[cell * 39] == 255));
    }

    [Fact]
    public void LocalHostAndJoinPlayTogether()
    {
        using Player host = new Player(), client = new Player();
        string code = Code(host.Run("tap MainMenuScene.OnLocalHostClicked"));
        Assert.Equal(DiaLogCreateJoinHost.EncodeBase36(0x7F000001), code);
        string join = "tap DiaLogCreateJoinHost.OnConfirmButtonClicked";
        // An unknown code makes the local join fail with a setup error instead of entering the
        // game.
        Assert.Contains("could not be set up", client.Run("tap MainMenuScene.OnLocalJoinClicked", "set DiaLogCreateJoinHost.inputRoomCode.text zzzz", join, "wait 1"));
        Assert.Contains("scene: Game", client.Run("tap DialogConfirmation.OnButtonClicked", "set DiaLogCreateJoinHost.inputRoomCode.text " + code, join, "wait 1"));
        // Run with no commands only prints the state, confirming the host entered the game too.
        Assert.Contains("scene: Game", host.Run());

        BothScreensShowBothKeys(host, client);

        Assert.Contains("connection to the host was lost", client.Run("tap PhoenixManager.SendQuitMessage", "wait 1"));
        // After the client quits, the host still shows its room code until the client answers the
        // dialog.
        Assert.Contains("Room code: " + code, host.Run());
        client.Run("tap Dialog2Buttons.OnButtonYesClicked", "wait 1");
        Assert.DoesNotContain("Room code", host.Run());
        Assert.Contains("scene: MainMenu", client.Run("tap PlayGameScene.OnQuitClicked"));
        // Once the client returns to the main menu, the host shows the same room code again.
        Assert.Contains("Room code: " + code, host.Run("wait 1"));
        Assert.Contains("scene: MainMenu", host.Run("tap PlayGameScene.OnQuitClicked"));

        // Closing the host dialog ends hosting, so a later join with the old code fails.
        host.Run("tap MainMenuScene.OnLocalHostClicked", "tap DiaLogCreateJoinHost.OnCloseClicked x");
        Assert.Contains("could not be set up", client.Run("tap MainMenuScene.OnLocalJoinClicked", "set DiaLogCreateJoinHost.inputRoomCode.text " + code, join, "wait 1"));
    }

    [Fact]
    public void OnlineHostAndJoinPlayThroughServer()
    {
        Process server = Process.Start(new ProcessStartInfo("dotnet", "OnlineServer.dll") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory });
        try
        {
            // Reads the server's first output line before starting players, so they connect only
            // after it has printed.
            server.StandardOutput.ReadLine();
            using Player host = new Player(), client = new Player();
            string join = "tap DiaLogCreateJoinHost.OnConfirmButtonClicked";
            // Confirming with an empty code shows no confirmation dialog.
            Assert.DoesNotContain("DialogConfirmation", client.Run("tap MainMenuScene.OnOnlineJoinClicked", join, "wait 0.3"));
            Assert.Contains("No room was found", client.Run("set DiaLogCreateJoinHost.inputRoomCode.text nosuch", join, "wait 0.5"));
            string shown = host.Run("tap MainMenuScene.OnOnlineHostClicked", "wait 0.5", join);
            string code = Code(shown);
            // Hosting also produces a share intent whose join link carries the room code.
            Assert.Contains("startActivity: ACTION_SEND text/plain phoenix://join?room=" + code, shown);
            Assert.Contains("scene: Game", client.Run("tap MainMenuScene.OnOnlineJoinClicked", "set DiaLogCreateJoinHost.inputRoomCode.text " + code, join, "wait 1"));
            Assert.Contains("scene: Game", host.Run());

            BothScreensShowBothKeys(host, client);

            client.Dispose();
            // With the client process gone, the host's frame counter drops to 0.
            Assert.Contains("FPS: 0", host.Run("wait 2.5"));
            host.Run("tap PlayGameScene.OnQuitClicked", "tap MainMenuScene.OnOnlineHostClicked", "wait 0.5");
            server.Kill();
            server.WaitForExit();
            // Stopping the server while the host waits reports a lost connection; a new attempt
            // then reports that the server cannot be reached.
            Assert.Contains("The connection was lost.", host.Run("wait 0.5"));
            Assert.Contains("The server could not be reached.", host.Run("tap DialogConfirmation.OnButtonClicked", "tap MainMenuScene.OnOnlineHostClicked", "wait 0.5"));
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void LocalJoinNeedsFourCharacters()
    {
        Game.Start();
        Game.Find<MainMenuScene>().OnLocalJoinClicked();
        DiaLogCreateJoinHost dialog = Game.Find<DiaLogCreateJoinHost>();
        UnityEngine.UI.Button confirm = dialog.transform.Find("btnConfirm").GetComponent<UnityEngine.UI.Button>();
        dialog.inputRoomCode.text = "abc";
        // A step is needed before the button state reflects the new text; three characters keep
        // confirm disabled and four enable it.
        Game.Step();
        Assert.False(confirm.interactable);
        dialog.inputRoomCode.text = "abcd";
        Game.Step();
        Assert.True(confirm.interactable);
    }
}
