using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// Base of every scene: it keeps the dialogs opened in it and closes the top one that allows it
/// on the back key.
/// </summary>
public class GameScene : MonoBehaviour
{
    [Inject]
    protected GameManager gameManager;
    [Inject]
    protected ISceneController sceneController;
    [Inject]
    private AdsManager adsManager;

    public List<BaseGameDialog> dialogs = new List<BaseGameDialog>();

    protected virtual void Awake()
    {
        sceneController.CurrentGameScene = this;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BaseGameDialog top = dialogs.FindLast(d => d.CanBeClosedByPhysicalBackBtn);
            if (top != null)
            {
                top.OnCloseClicked(string.Empty);
            }
        }
    }

    /// <summary>
    /// Closes the caller, then every other dialog that can be closed indirectly.
    /// </summary>
    public void CloseAllDialog(BaseGameDialog caller, string data)
    {
        caller.OnCloseClicked(data);
        foreach (BaseGameDialog dialog in dialogs.ToArray())
        {
            if (dialog.CanBeClosedIndirectly)
            {
                dialog.OnCloseClicked(data);
            }
        }
    }

    public void UpdateAds(bool enable)
    {
        adsManager.UpdateAds(enable);
    }
}
