using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the program as the host does, in a new data folder, and steps its player loop.
static class Game
{
    public static void Start(bool consent = true)
    {
        PlayerLoop.DestroyAll();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameConfigs.IsInGDPRRegion = false;
        GameConfigs.ConsentAccepted = consent;
        new GameObject("SceneOpener").AddComponent<SceneOpener>();
        Step(2);
    }

    public static PhoenixManager Play()
    {
        Start();
        Find<MainMenuScene>().OnPlayClicked();
        Step();
        return Find<PhoenixManager>();
    }

    public static void Step(int frames = 1, float seconds = 0.02f)
    {
        for (int i = 0; i < frames; i++)
        {
            PlayerLoop.Update(seconds);
        }
    }

    public static T Find<T>() where T : class
    {
        return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault();
    }

    public static byte[] Screen()
    {
        return ((Texture2D)Find<PhoenixManager>().mainTexture.texture).GetRawTextureData().ToArray();
    }

    // The strip's cell for button b of pad p (shared/DESIGN.md): 24 cells of 13 pixels.
    public static bool Lit(int pad, int b)
    {
        return Screen()[(pad * 12 + b) * 13 * 3] == 255;
    }
}
