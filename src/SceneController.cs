/*
 * Implements ISceneController with one read-write slot holding the current GameScene.
 */
using UnityEngine;

public class SceneController : MonoBehaviour, ISceneController
{
    public GameScene CurrentGameScene { get; set; }
}
