using System.Diagnostics;
using System.Threading;

/// <summary>
/// The updater thread's loop in online play: each frame from the server sets both players' keys
/// and runs one emulator frame, once the console is Playing.
/// </summary>
public class PhoenixUpdateMultiPlayer : PhoenixManager.PhoenixUpdater
{
    private PhoenixManager phoenixManager;
    private MultiplayerManager multiplayerManager;
    private Emulator emulator;

    public PhoenixUpdateMultiPlayer(PhoenixManager phoenixManager, MultiplayerManager multiplayerManager, Emulator emulator)
    {
        this.phoenixManager = phoenixManager;
        this.multiplayerManager = multiplayerManager;
        this.emulator = emulator;
    }

    public override void Update()
    {
        Stopwatch clock = Stopwatch.StartNew();
        long second = 1000;
        int frames = 0;
        while (!threadShouldStop)
        {
            byte[][] keys = phoenixManager.State == PhoenixManager.ConsoleState.Playing ? multiplayerManager.NextFrame() : null;
            if (keys != null)
            {
                emulator.UpdateInputP1(keys[0]);
                emulator.UpdateInputP2(keys[1]);
                emulator.Update();
                frames++;
            }
            else
            {
                Thread.Sleep(1);
            }
            if (clock.ElapsedMilliseconds >= second)
            {
                fpsMessage = "FPS: " + frames;
                frames = 0;
                second += 1000;
            }
        }
    }
}
