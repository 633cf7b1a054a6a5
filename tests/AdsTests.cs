/*
 * Drives the ad and reward features end to end. Each test starts a game with Game.Play and writes
 * values into PhoenixManager's memory at the addresses below. It then presses reward buttons,
 * answers the dialogs they open, and checks the shown text and the memory afterwards. Frames and
 * time are advanced with Game.Step.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests
{
    /// <summary>
    /// Addresses read and written through PhoenixManager; SpecialAttacks is handled with the byte
    /// calls, the others with the value calls.
    /// </summary>
    const uint State = 0xFFFF00, Round = 0xFFFF02, Continues = 0xFFFF1A, SpecialAttacks = 0xFFFF21;

    /// <summary>
    /// Presses reward button pos (child Reward0, Reward1, ...) by invoking its onClick listeners,
    /// as a tap would.
    /// </summary>
    static void Click(int pos)
    {
        Game.Find<SORBehaviour>().rewardButtons.transform.Find("Reward" + pos).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Reads the text of the last DialogConfirmation found, which is the message the click just
    /// produced.
    /// </summary>
    static string Shown()
    {
        return Game.Find<DialogConfirmation>().txtContent.text;
    }

    [Fact]
    public void InterstitialOncePerLevelEnd()
    {
        PhoenixManager phoenix = Game.Play();
        StringWriter output = new StringWriter();
        // Standard output is captured so the printed "interstitial shown" lines can be counted.
        Console.SetOut(output);
        phoenix.SetValueAtAddress(State, 0x1A, true);
        Game.Step(1, 3.1f);
        Game.Step(2, 1);
        phoenix.SetValueAtAddress(State, 0x16, true);
        Game.Step(1, 1);
        phoenix.SetValueAtAddress(State, 0x1A, true);
        Game.Step(1, 1);
        // Two are expected. State stays 0x1A over the first three frames yet gives one
        // interstitial, and going to 0x16 and back to 0x1A gives the second.
        Assert.Equal(2, output.ToString().Split("interstitial shown").Length - 1);
    }

    [Fact]
    public void EasyLevelWrittenOnceOnLaunch()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetValueAtAddress(0xFFFFC6, 0x0505, true);
        Game.Step(1, 3.1f);
        Assert.Equal(0x0505, phoenix.GetValueAtAddress(0xFFFFC6, true, false));
        // The value written before launch survives the first 3.1 seconds. A frame after State
        // becomes 0x12 the address reads 0, and a second write then survives two more frames, so
        // the clearing happens once.
        phoenix.SetValueAtAddress(State, 0x12, true);
        Game.Step(1, 1);
        Assert.Equal(0, phoenix.GetValueAtAddress(0xFFFFC6, true, false));
        phoenix.SetValueAtAddress(0xFFFFC6, 0x0505, true);
        Game.Step(2, 1);
        Assert.Equal(0x0505, phoenix.GetValueAtAddress(0xFFFFC6, true, false));
    }

    [Fact]
    public void MoreContinuesAfterRewardedVideoUpToFive()
    {
        PhoenixManager phoenix = Game.Play();
        Transform button = Game.Find<SORBehaviour>().rewardButtons.transform.Find("Reward0");
        Assert.Equal("More continues", button.Find("Text").GetComponent<Text>().text);
        Assert.Equal("UI/Reward_MC", button.GetComponent<Image>().sprite.name);
        // With State not yet set, the click only shows the refusal message.
        Click(0);
        Assert.Equal("Rewards are available only while playing a stage.", Shown());
        phoenix.SetValueAtAddress(State, 0x16, true);
        phoenix.SetValueAtAddress(Continues, 4, true);
        // Starting from 4 continues, one accepted reward gives 5, and the next click reports the
        // limit.
        Click(0);
        Game.Find<Dialog2Buttons>().OnButtonYesClicked();
        Assert.Equal(5, phoenix.GetValueAtAddress(Continues, true, false));
        Assert.Equal("You now have 5 continues.", Shown());
        Click(0);
        Assert.Equal("You have reached the limit.", Shown());
    }

    [Fact]
    public void MoreSpecialAttacksRefusedInLastRound()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetValueAtAddress(State, 0x16, true);
        // Round 7 refuses the reward outright; at round 1 the counter goes from 4 to 5 and then
        // hits the limit.
        phoenix.SetValueAtAddress(Round, 7, true);
        Click(1);
        Assert.Equal("Special attacks can't be added in the last round.", Shown());
        phoenix.SetValueAtAddress(Round, 1, true);
        phoenix.SetByteAtAddress(SpecialAttacks, 4);
        Click(1);
        Game.Find<Dialog2Buttons>().OnButtonYesClicked();
        Assert.Equal(5, phoenix.GetByteAtAddress(SpecialAttacks));
        Assert.Equal("You now have 5 special attacks.", Shown());
        Click(1);
        Assert.Equal("You have reached the limit.", Shown());
    }

    [Fact]
    public void OfflineRewardRetriesFromNoInternetDialog()
    {
        PhoenixManager phoenix = Game.Play();
        phoenix.SetValueAtAddress(State, 0x16, true);
        // The stub's reachability is a static field; Game.Start sets it back online for every
        // test.
        Application.internetReachability = NetworkReachability.NotReachable;
        Click(0);
        Game.Find<Dialog2Buttons>().OnButtonYesClicked();
        Assert.Equal("Check your internet connection and try again.", Shown());
        Assert.Equal(0, phoenix.GetValueAtAddress(Continues, true, false));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // The no-internet dialog's button retries the same reward, and once online it grants the
        // continue without another yes.
        Game.Find<DialogConfirmation>().OnButtonClicked();
        Assert.Equal(1, phoenix.GetValueAtAddress(Continues, true, false));
    }
}
