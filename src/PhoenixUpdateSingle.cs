/*
 * Runs until threadShouldStop is set, timing each tick against an absolute stopwatch deadline, so
 * a late tick shortens the next wait instead of adding drift.
 */
using System.Diagnostics;
using System.Threading;

/// <summary>
/// The updater thread's loop: about 60 emulator frames a second while the console is Playing.
/// </summary>
public class PhoenixUpdateSingle : PhoenixManager.PhoenixUpdater
{
    private PhoenixManager phoenixManager;
    private Emulator emulator;

    public PhoenixUpdateSingle(PhoenixManager phoenixManager, Emulator emulator)
    {
        this.phoenixManager = phoenixManager;
        this.emulator = emulator;
    }

    public override void Update()
    {
        Stopwatch clock = Stopwatch.StartNew();
        long ticks = 0;
        int frames = 0;
        while (!threadShouldStop)
        {
            if (phoenixManager.State == PhoenixManager.ConsoleState.Playing)
            {
                emulator.Update();
                frames++;
            }
            // Every 60 ticks fpsMessage gets the frames actually run; ticks while not Playing
            // count toward 60 but not toward frames.
            if (++ticks % 60 == 0)
            {
                fpsMessage = "FPS: " + frames;
                frames = 0;
            }
            // Tick n falls due at n*1000/60 ms, e.g. tick 3 at 50 ms; when already past, the loop
            // runs on without sleeping.
            long wait = ticks * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int)wait);
            }
        }
    }
}
