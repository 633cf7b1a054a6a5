/*
 * Shows the controls settings dialog, which opens the handheld, customize and advanced sub-dialogs
 * through the game manager's dialog opener and shows the 3-button layout each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogControls : BaseGameDialog
{
    public DialogControlsHandheld prefabHanheldDialog;
    public DialogCustomizeControlInstruction prefabCustomizeControlInstruction;
    public DialogAdvancedControlSettings prefabAdvancedControlSettings;
    public DialogControllerMapping prefabControllerMapping;
    public GameObject layout3;
    public GameObject layout6;
    public GameObject layoutCombo;
    Toggle mLockDPad;
    Text mMessage;
    bool mIsUIReady = false;

    private void Awake()
    {
        // Falls back to a scene search when the base class has not supplied gameManager, so the
        // Open methods below can use it.
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }
    }

    private void OnEnable()
    {
        // OnClickLockDPad only proceeds once this flag is set on enable.
        mIsUIReady = true;
        SetButtonLayout(3);
    }

    public void OnClickDPad()
    {
        
    }


    public void OnClickLockDPad()
    {
        if (mIsUIReady)
        {
            
        }
    }
    
    public void OpenHandheldControllerInstruction()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabHanheldDialog);
    }

    public void OpenCustomizeControlInstruction()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabCustomizeControlInstruction);
    }

    public void OnButtonCustomizeClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabAdvancedControlSettings);
    }

    private void SetButtonLayout(int layout)
    {
        // Only 3 selects layout3; any other value shows layout6.
        if(layout == 3)
        {
            layout3.SetActive(true);
            layout6.SetActive(false);
        }
        else
        {
            layout3.SetActive(false);
            layout6.SetActive(true);
        }
    }
}
