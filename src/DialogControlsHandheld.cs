/*
 * Shows the handheld controls instructions, with a back button and a button that opens the
 * controller-mapping dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogControlsHandheld : BaseGameDialog
{
    public DialogControllerMapping prefabControllerMapping;
    public GameObject secondLine;

    private void OnEnable()
    {
        // The second row is hidden each time the dialog is enabled.
        secondLine.SetActive(false);
    }

    public override void OnOpen(string data)
    {
        base.OnOpen(data);
    }

    public void OnBtnBackClicked()
    {
        OnCloseClicked("true");
    }

    private void SetButtonLayout(int layout)
    {
        // Only layout 6 shows the second row; every other value hides it.
        if (layout == 6)
        {
            secondLine.SetActive(true);
        }
        else
        {
            secondLine.SetActive(false);
        }
    }

    public void OnCustomizeButtonClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabControllerMapping);
    }
}
