/// <summary>
/// An emulator that keeps recent states and replays their frames.
/// </summary>
public interface IReWindFeature
{
    void SetupGameReWind(int second);
    bool RenderFrameRewindBuffer();
    void LoadGameReWindState();
}
