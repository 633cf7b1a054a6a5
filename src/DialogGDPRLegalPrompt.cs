using UnityEngine;

/// <summary>
/// The legal prompt shown on the first run in the GDPR region.
/// </summary>
public class DialogGDPRLegalPrompt : BaseGameDialog
{
    public void OnAcceptClicked()
    {
        GameConfigs.ConsentAccepted = true;
        FindObjectOfType<PushNotificationManager>().RegisterForNotification();
        FindObjectOfType<SceneOpener>().OpenScene("MainMenu");
    }
}
