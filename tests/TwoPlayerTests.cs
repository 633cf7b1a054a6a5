using Xunit;

public class TwoPlayerTests
{
    [Fact]
    public void LocalHostAndJoinPlayTogether()
    {
        using Player host = new Player(), client = new Player();
        string code = host.Run("tap MainMenuScene.OnLocalHostClicked").Split('\n').First(l => l.Contains("generatedRoomCode")).Split(": ")[1];
        Assert.Equal(DiaLogCreateJoinHost.EncodeBase36(0x7F000001), code);
        string join = "tap DiaLogCreateJoinHost.OnConfirmButtonClicked";
        Assert.Contains("could not be set up", client.Run("tap MainMenuScene.OnLocalJoinClicked", "set DiaLogCreateJoinHost.inputRoomCode.text zzzz", join, "wait 1"));
        Assert.Contains("scene: Game", client.Run("tap DialogConfirmation.OnButtonClicked", "set DiaLogCreateJoinHost.inputRoomCode.text " + code, join, "wait 1"));
        Assert.Contains("scene: Game", host.Run());

        host.Run("key Z down");
        client.Run("key X down", "wait 0.5");
        byte[] strip = host.Strip();
        Assert.Equal(strip, client.Strip());
        Assert.Equal(new[] { 4, 17 }, Enumerable.Range(0, 24).Where(cell => strip[cell * 39] == 255));

        Assert.Contains("connection to the host was lost", client.Run("tap PhoenixManager.SendQuitMessage", "wait 1"));
        Assert.Contains("Room code: " + code, host.Run());
        client.Run("tap Dialog2Buttons.OnButtonYesClicked", "wait 1");
        Assert.DoesNotContain("Room code", host.Run());
        Assert.Contains("scene: MainMenu", client.Run("tap PlayGameScene.OnQuitClicked"));
        Assert.Contains("Room code: " + code, host.Run("wait 1"));
        Assert.Contains("scene: MainMenu", host.Run("tap PlayGameScene.OnQuitClicked"));

        host.Run("tap MainMenuScene.OnLocalHostClicked", "tap DiaLogCreateJoinHost.OnCloseClicked x");
        Assert.Contains("could not be set up", client.Run("tap MainMenuScene.OnLocalJoinClicked", "set DiaLogCreateJoinHost.inputRoomCode.text " + code, join, "wait 1"));
    }

    [Fact]
    public void LocalJoinNeedsFourCharacters()
    {
        Game.Start();
        Game.Find<MainMenuScene>().OnLocalJoinClicked();
        DiaLogCreateJoinHost dialog = Game.Find<DiaLogCreateJoinHost>();
        UnityEngine.UI.Button confirm = dialog.transform.Find("btnConfirm").GetComponent<UnityEngine.UI.Button>();
        dialog.inputRoomCode.text = "abc";
        Game.Step();
        Assert.False(confirm.interactable);
        dialog.inputRoomCode.text = "abcd";
        Game.Step();
        Assert.True(confirm.interactable);
    }
}
