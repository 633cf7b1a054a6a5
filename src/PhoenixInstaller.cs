/*
 * Registers the game's shared services with the Zenject container so that other objects can have
 * them injected. Each service is bound as a single instance taken from the gameCore prefab, so
 * that prefab has to carry every one of these components. ISceneController is bound to
 * SceneController, which means callers ask for the interface rather than the class.
 */
using UnityEngine;
using Zenject;

public class PhoenixInstaller : MonoInstaller<PhoenixInstaller>
{
    public GameObject gameCore;
    public override void InstallBindings()
    {
        Container.Bind<NetworkManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AccountManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<GameManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<ISceneController>().To<SceneController>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AudioController>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AdsManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AnalyticsManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<GameInputController>().FromPrefab(gameCore).AsSingle();
        Container.Bind<CaldeZa.PhoenixSDK>().FromPrefab(gameCore).AsSingle();
        Container.Bind<SaveManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<CloudSaveManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<FacebookManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<WebviewManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<IAPManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<PushNotificationManager>().FromPrefab(gameCore).AsSingle();
        // This changes the gameCore object itself, not a resolved binding, so objects built from
        // it afterwards start with GameInputController switched off.
        gameCore.GetComponent<GameInputController>().enabled = false;
    }
}
