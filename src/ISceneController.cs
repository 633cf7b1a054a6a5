/// <summary>
/// Knows the scene that is open now.
/// </summary>
public interface ISceneController
{
    GameScene CurrentGameScene { get; set; }
}
