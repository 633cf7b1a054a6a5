/*
 * Checks the menus and dialogs from launch onward. The age gate and GDPR legal prompt decide
 * consent, and GameManager creates the yes/no, confirmation and no-internet dialogs. Other tests
 * cover credits, the controls dialogs with their button recognition, localized text and the back
 * key. Each test begins with Game.Start in a new data folder and calls the handlers that buttons
 * would call. It steps frames where a timer or key is involved and finds the resulting dialogs
 * with Game.Find.
 */
using MyClasses;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Returns the last GameManager found, whose Create methods return the dialogs tested below.
    /// </summary>
    static GameManager Manager()
    {
        return Game.Find<GameManager>();
    }

    [Fact]
    public void AgeGateFirstRunStoresAgeAndOpensMainMenu()
    {
        // Without consent, launching opens the age gate.
        Game.Start(consent: false);
        DialogAgeGate gate = Game.Find<DialogAgeGate>();
        // An empty field, 0 and 00 all leave OK disabled and grey; ClearValueFromInputField(null)
        // empties the field between tries.
        foreach (string input in new[] { "", "0", "00" })
        {
            gate.ClearValueFromInputField(null);
            foreach (char digit in input)
            {
                gate.AddValueToInputField(digit.ToString());
            }
            Game.Step();
            Assert.False(gate.okButton.interactable);
            Assert.Same(MyAssetManager.Get2DGrayScale(), gate.okButtonImage.material);
        }
        gate.ClearValueFromInputField(null);
        // Typing 1, 2 and 3 is read back below as age 12, so the third digit is not taken.
        gate.AddValueToInputField("1");
        gate.AddValueToInputField("2");
        gate.AddValueToInputField("3");
        Game.Step();
        Assert.True(gate.okButton.interactable);
        gate.SubmitAge();
        // Submitting loads the main menu and leaves push notifications off.
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.False(PushNotificationManager.IsNotificationEnabled);
        PushNotificationManager.IsNotificationEnabled = true;

        // DestroyAll saves PlayerPrefs into the same data folder, so a new SceneOpener acts as a
        // relaunch. It goes straight to the main menu with the stored age.
        PlayerLoop.DestroyAll();
        new GameObject().AddComponent<SceneOpener>();
        Game.Step();
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(12, AccountManager.Instance.UserAge);
    }

    [Fact]
    public void GdprLegalPromptCannotBeDismissedAndAcceptOpensMenu()
    {
        Game.Start(consent: false);
        // This is set after launch, so only the age submission below runs in the GDPR region.
        GameConfigs.IsInGDPRRegion = true;
        DialogAgeGate gate = Game.Find<DialogAgeGate>();
        gate.AddValueToInputField("3");
        gate.AddValueToInputField("0");
        gate.SubmitAge();
        // Neither the back key, held for one frame, nor closing all dialogs removes the legal
        // prompt, and consent stays off until Accept.
        Input.SetKey(KeyCode.Escape, true);
        Game.Step();
        Input.SetKey(KeyCode.Escape, false);
        Manager().CreateYesNoDialog("", "", "", "", "", null, null, true).OnCloseAllDialog();
        DialogGDPRLegalPrompt prompt = Game.Find<DialogGDPRLegalPrompt>();
        Assert.NotNull(prompt);
        Assert.False(GameConfigs.ConsentAccepted);
        prompt.OnAcceptClicked();
        Assert.True(GameConfigs.ConsentAccepted);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Fact]
    public void ChangeAgeResetsConsent()
    {
        Game.Start();
        AccountManager.Instance.UserAge = 30;
        Game.Find<MainMenuScene>().OnChangeAgeClicked();
        DialogAgeGate gate = Game.Find<DialogAgeGate>();
        Assert.Equal("30", gate.ageInput.text);
        // Resubmitting the same age, 30, clears consent and turns ads off.
        gate.SubmitAge();
        Assert.False(GameConfigs.ConsentAccepted);
        Assert.False(Game.Find<AdsManager>().adsEnabled);

        Game.Play();
        // In the GDPR region, changing age from the play scene shows a notice with no OK button
        // that the back key does not close.
        GameConfigs.IsInGDPRRegion = true;
        Game.Find<PlayGameScene>().OnChangeAgeClicked();
        Game.Find<DialogAgeGate>().AddValueToInputField("4");
        Game.Find<DialogAgeGate>().SubmitAge();
        DialogConfirmation notice = Game.Find<DialogConfirmation>();
        Assert.False(notice.btnOK.activeSelf);
        Input.SetKey(KeyCode.Escape, true);
        Game.Step();
        Input.SetKey(KeyCode.Escape, false);
        Assert.NotNull(Game.Find<DialogConfirmation>());
    }

    [Fact]
    public void YesNoDialogClosesThenRunsActionAndPicksColours()
    {
        Game.Start();
        // The colour names in the data pick the button sprites, and the same string is handed to
        // whichever callback runs.
        string data = "{\"positiveColor\":\"Blue\",\"negativeColor\":\"Red\"}", got = null;
        // The yes callback records the data only if no Dialog2Buttons remains, which shows the
        // dialog is closed before the action runs.
        Dialog2Buttons dialog = Manager().CreateYesNoDialog(data, "T", "C", "Y", "N",
            d => got = Game.Find<Dialog2Buttons>() == null ? d : null, d => got = "no " + d, false);
        Assert.Equal(new[] { "T", "C", "Y", "N" }, new[] { dialog.txtTitle, dialog.txtContent, dialog.txtButtonNamePositive, dialog.txtButtonNameNegative }.Select(t => t.text));
        // With false as the last argument, the close button is hidden.
        Assert.False(dialog.btnClose.activeSelf);
        Assert.Equal("UI/ButtonBlue", dialog.bgPositiveButton.sprite.name);
        Assert.Equal("UI/ButtonRed", dialog.bgNegativeButton.sprite.name);
        dialog.OnButtonYesClicked();
        Assert.Equal(data, got);

        // An unknown colour or malformed JSON leaves the positive sprite unset, but the no
        // callback still gets the raw string.
        foreach (string bad in new[] { "{\"positiveColor\":\"Pink\"}", "{oops" })
        {
            dialog = Manager().CreateYesNoDialog(bad, "", "", "", "", null, d => got = "no " + d, true);
            Assert.Null(dialog.bgPositiveButton.sprite);
            dialog.OnButtonNoClicked();
            Assert.Equal("no " + bad, got);
        }

        // Two dialogs are open, and OnCloseAllDialog on the second closes both.
        Manager().CreateYesNoDialog("", "", "", "", "", null, null, true);
        Manager().CreateYesNoDialog("", "", "", "", "", null, null, true).OnCloseAllDialog();
        Assert.Null(Game.Find<Dialog2Buttons>());
    }

    [Fact]
    public void ConfirmationDialogsCloseThenConfirm()
    {
        Game.Start();
        // The data no_ok_button hides the OK button.
        Assert.False(Manager().CreateConfirmationDialog("no_ok_button", "T", "C").btnOK.activeSelf);
        // This overload with an empty title shows no header but keeps OK.
        DialogConfirmation plain = Manager().CreateConfirmationDialog("", "content", false);
        Assert.False(plain.header.activeSelf);
        Assert.True(plain.btnOK.activeSelf);
        Assert.Equal("content", plain.txtContent.text);
        string got = null;
        // Clicking passes the data to the retry action and takes the dialog out of the main menu's
        // dialog list.
        DialogConfirmation offline = Manager().CreateNoInternetDialog("again", d => got = d);
        offline.OnButtonClicked();
        Assert.Equal("again", got);
        Assert.DoesNotContain(offline, Game.Find<MainMenuScene>().dialogs);
    }

    [Fact]
    public void CreditsFillTheLocalizedFormat()
    {
        Game.Start();
        Game.Find<MainMenuScene>().OnCreditsClicked();
        string credits = Game.Find<DialogCredit>().contentText.text;
        // Each credits entry is a coloured heading, a newline, then its localized value; the first
        // and last entries are checked.
        Assert.StartsWith("<color=#3FA3F8>Publisher</color>\nPublisher", credits);
        Assert.EndsWith("<color=#3FA3F8>QA team</color>\nQuality assurance", credits);
    }

    static DialogButtonRecognition OpenRecognition()
    {
        Game.Find<MainMenuScene>().OnControlsClicked();
        Game.Find<DialogControls>().OpenHandheldControllerInstruction();
        Game.Find<DialogControlsHandheld>().OnCustomizeButtonClicked();
        return Game.Find<DialogButtonRecognition>();
    }

    [Fact]
    public void ControlsOpenTheirDialogs()
    {
        Game.Start();
        Game.Find<MainMenuScene>().OnControlsClicked();
        DialogControls controls = Game.Find<DialogControls>();
        Assert.True(controls.layout3.activeSelf);
        Assert.False(controls.layout6.activeSelf);
        controls.OpenCustomizeControlInstruction();
        controls.OnButtonCustomizeClicked();
        Assert.NotNull(Game.Find<DialogCustomizeControlInstruction>());
        Assert.NotNull(Game.Find<DialogAdvancedControlSettings>());
        Assert.NotNull(OpenRecognition());
        Assert.NotNull(Game.Find<DialogControllerMapping>());
    }

    [Fact]
    public void ButtonRecognitionEnablesMappingThenShowsDone()
    {
        Game.Start();
        // The state name is cleared so the later assertion can show that recognition set it.
        ControlNavigationHandler.Instance.CurrentStateName = null;
        DialogButtonRecognition recognition = OpenRecognition();
        Assert.False(GameInputController.Instance.isEnableUpdate);
        // After 0.6 s of game time, input updates are on but navigation has not moved; by 1.1 s
        // the navigation state is the dialog's name.
        Game.Step(1, 0.6f);
        Assert.True(GameInputController.Instance.isEnableUpdate);
        Assert.Null(ControlNavigationHandler.Instance.CurrentStateName);
        Game.Step(1, 0.5f);
        Assert.Equal(recognition.name, ControlNavigationHandler.Instance.CurrentStateName);
        string got = null;
        // Cancelling passes "cancel" to the action and closes the dialog; FinishedLoading closes a
        // new one as well.
        recognition.loadingCancelAction = d => got = d;
        recognition.OnButtonClicked();
        Assert.Equal("cancel", got);
        Assert.Null(Game.Find<DialogButtonRecognition>());
        OpenRecognition().FinishedLoading(null);
        Assert.Null(Game.Find<DialogButtonRecognition>());
    }

    [Fact]
    public void LocalizedTextAndLogo()
    {
        Game.Start();
        Assert.Equal("Main menu", Game.Find<LocalizedText>().GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("UI/Logo", Game.Find<MyImageLoader>().image.sprite.name);
        StringWriter log = new StringWriter();
        // The stub's Debug writes to standard error, so this captures the logged errors.
        Console.SetError(log);
        // A LocalizedText with no Text component and one with no key each log an error naming
        // their object.
        new GameObject("label").AddComponent<LocalizedText>().LocalizeText("_DIALOG_BUTTON_OK");
        new GameObject("empty").AddComponent<LocalizedText>();
        Assert.Contains("Couldn't find Text component on GameObject named 'label'", log.ToString());
        Assert.Contains("Please set the KeyValue that should be used for this Text (empty)", log.ToString());
    }

    [Fact]
    public void BackKeyClosesTopDialog()
    {
        Game.Start();
        Game.Find<MainMenuScene>().OnCreditsClicked();
        Game.Find<MainMenuScene>().OnControlsClicked();
        // Escape is down for exactly one Update and released afterwards, so one back press closes
        // only the newest dialog, Controls, and Credits stays open.
        Input.SetKey(KeyCode.Escape, true);
        Game.Step();
        Input.SetKey(KeyCode.Escape, false);
        Assert.Null(Game.Find<DialogControls>());
        Assert.NotNull(Game.Find<DialogCredit>());
    }
}
