/*
 * Awake builds everything once, on an object kept across scene loads: an inactive GameCore holding
 * the services, blank inactive prefab objects wired to one another, and a container that
 * PhoenixInstaller fills. OpenScene then pairs Unity's LoadScene with a hand-built, inactive scene
 * object whose components depend on the scene name. The container injects that object before it is
 * activated, so the new components wake with their injected fields already set. Start picks the
 * first scene from the stored consent flag.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The program's start. It composes the gameCore prefab, runs PhoenixInstaller, and opens each
/// scene by creating its objects through the container. The scene and prefab files are not part
/// of this program, so the scenes' objects and the dialogs' prefabs are made here.
/// </summary>
public class SceneOpener : MonoBehaviour
{
    private DiContainer container;
    private DialogAgeGate prefabDialogAgeGate;
    private DialogCredit prefabDialogCredit;
    private DialogControls prefabDialogControls;
    private DiaLogCreateJoinHost prefabDialogCreateJoinHost;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        GameObject gameCore = new GameObject("GameCore");
        // GameCore stays inactive here so that adding the services below does not wake any of
        // them.
        gameCore.SetActive(false);
        gameCore.transform.parent = transform;
        foreach (Type type in new[] { typeof(NetworkManager), typeof(AccountManager), typeof(GameManager), typeof(SceneController),
            typeof(AudioController), typeof(AdsManager), typeof(AnalyticsManager), typeof(GameInputController), typeof(CaldeZa.PhoenixSDK),
            typeof(SaveManager), typeof(CloudSaveManager), typeof(FacebookManager), typeof(WebviewManager), typeof(IAPManager),
            typeof(PushNotificationManager) })
        {
            gameCore.AddComponent(type);
        }
        // Prefab<T> gives bare objects, so the fields a prefab file would carry are set by hand,
        // such as the three background sprites of the two-button dialog.
        GameManager gameManager = gameCore.GetComponent<GameManager>();
        gameManager.prefabDialogConfirmation = Prefab<DialogConfirmation>();
        gameManager.prefabDialog2Buttons = Prefab<Dialog2Buttons>();
        gameManager.prefabDialog2Buttons.backgroundSprites = new[] { Resources.Load<Sprite>("UI/ButtonRed"),
            Resources.Load<Sprite>("UI/ButtonGreen"), Resources.Load<Sprite>("UI/ButtonBlue") };

        // Nested dialogs point at other generated prefabs; the handheld dialog reuses the controls
        // dialog's mapping prefab instead of getting its own.
        prefabDialogAgeGate = Prefab<DialogAgeGate>();
        prefabDialogAgeGate.prefabDialogLegalPrompt = Prefab<DialogGDPRLegalPrompt>();
        prefabDialogCredit = Prefab<DialogCredit>();
        prefabDialogCreateJoinHost = Prefab<DiaLogCreateJoinHost>();
        prefabDialogControls = Prefab<DialogControls>();
        prefabDialogControls.prefabControllerMapping = Prefab<DialogControllerMapping>();
        prefabDialogControls.prefabControllerMapping.prefabButtonRecognition = Prefab<DialogButtonRecognition>();
        prefabDialogControls.prefabHanheldDialog = Prefab<DialogControlsHandheld>();
        prefabDialogControls.prefabHanheldDialog.prefabControllerMapping = prefabDialogControls.prefabControllerMapping;
        prefabDialogControls.prefabCustomizeControlInstruction = Prefab<DialogCustomizeControlInstruction>();
        prefabDialogControls.prefabAdvancedControlSettings = Prefab<DialogAdvancedControlSettings>();

        // Order matters: gameCore is assigned and the container injected into the installer before
        // InstallBindings runs, so binding finds both in place.
        PhoenixInstaller installer = gameObject.AddComponent<PhoenixInstaller>();
        installer.gameCore = gameCore;
        container = new DiContainer();
        container.DefaultParent = transform;
        container.Inject(installer);
        installer.InstallBindings();
    }

    void Start()
    {
        // Players who have not accepted consent start in AgeGate, where OpenScene opens the
        // age-gate dialog.
        OpenScene(GameConfigs.ConsentAccepted ? "MainMenu" : "AgeGate");
    }

    public void OpenScene(string name)
    {
        SceneManager.LoadScene(name);
        GameObject scene = new GameObject(name);
        scene.SetActive(false);
        // Any other name, AgeGate included, gets only a bare GameScene.
        if (name == "MainMenu")
        {
            MainMenuScene menu = scene.AddComponent<MainMenuScene>();
            menu.prefabDialogAgeGate = prefabDialogAgeGate;
            menu.prefabDialogCredit = prefabDialogCredit;
            menu.prefabDialogControls = prefabDialogControls;
            menu.prefabDialogCreateJoinHost = prefabDialogCreateJoinHost;
            MyImageLoader logo = scene.AddComponent<MyImageLoader>();
            logo.key = "_MAIN_MENU_LOGO";
            scene.AddComponent<MainMenuLogoLocalizer>().mainMenuLogo = logo;
            GameObject title = new GameObject("Title");
            title.transform.parent = scene.transform;
            title.AddComponent<Text>();
            title.AddComponent<LocalizedText>().keyValue = "_MAIN_MENU_TITLE";
        }
        else if (name == "Game")
        {
            // PlayGameScene and PhoenixManager share one object, because PlayGameScene reaches
            // PhoenixManager through GetComponent.
            scene.AddComponent<PlayGameScene>().prefabDialogAgeGate = prefabDialogAgeGate;
            scene.AddComponent<PhoenixManager>();
            scene.AddComponent<SORBehaviour>();
        }
        else
        {
            scene.AddComponent<GameScene>();
        }
        container.InjectGameObject(scene);
        scene.SetActive(true);
        if (name == "AgeGate")
        {
            // AgeGate has no content of its own, so the age-gate dialog is opened only after the
            // scene object is active.
            container.Resolve<GameManager>().DIALOG_OPENER.OpenDialog(prefabDialogAgeGate);
        }
    }

    /// <summary>
    /// Makes a template: a named, inactive object under this kept object, so it survives scene
    /// loads and its component never wakes.
    /// </summary>
    private T Prefab<T>() where T : Component
    {
        GameObject prefab = new GameObject(typeof(T).Name);
        prefab.SetActive(false);
        prefab.transform.parent = transform;
        return prefab.AddComponent<T>();
    }
}
