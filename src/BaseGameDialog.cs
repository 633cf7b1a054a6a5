/*
 * Gives every dialog the same lifecycle: DialogOpener calls OnOpen, which adds the dialog to the
 * scene that ISceneController reports as current, then OnLoaded, an empty hook for subclasses.
 * OnCloseClicked plays the close sound unless data is NO_SFX or sound is off, removes the dialog
 * from the scene it joined and destroys it. The two-argument overload ignores the button action.
 */
using System;
using UnityEngine;
using Zenject;

/// <summary>
/// Base of every dialog. OnOpen joins the current scene's open dialogs, and closing leaves them
/// and destroys the dialog.
/// </summary>
public class BaseGameDialog : MonoBehaviour
{
    public const string NO_SFX = "NO_SFX";
    public const string BUTTON_ACTION_POSITIVE = "positive";
    public const string BUTTON_ACTION_NEGATIVE = "negative";

    [Inject]
    protected GameManager gameManager;
    [Inject]
    protected ISceneController sceneController;

    public GameScene gameSceneComponent;
    public Action<string> closeAction;
    /// <summary>
    /// GameScene reads these two flags for the Escape key and for CloseAllDialog.
    /// </summary>
    public bool CanBeClosedByPhysicalBackBtn = true;
    public bool CanBeClosedIndirectly = true;

    public virtual void OnOpen(string data)
    {
        gameSceneComponent = sceneController.CurrentGameScene;
        gameSceneComponent.dialogs.Add(this);
    }

    public virtual void OnLoaded(string data)
    {
    }

    public virtual void OnCloseClicked(string data)
    {
        if (data != NO_SFX && gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
        gameSceneComponent.dialogs.Remove(this);
        Destroy(gameObject);
    }

    public void OnCloseClicked(string data, string buttonAction)
    {
        OnCloseClicked(data);
    }
}
