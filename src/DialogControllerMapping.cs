/// <summary>
/// Holds the input and opens the button recognition, which reads input again once mapping starts.
/// </summary>
public class DialogControllerMapping : BaseGameDialog
{
    public DialogButtonRecognition prefabButtonRecognition;

    public override void OnLoaded(string data)
    {
        GameInputController.Instance.isEnableUpdate = false;
        gameManager.DIALOG_OPENER.OpenDialog(prefabButtonRecognition, "showbuttondelay=1");
    }
}
