using UnityEngine;

public delegate void SaveStateCompleted(bool success);

/// <summary>
/// Holds the PhoenixManager of the running game, which sets itself here.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public PhoenixManager phoenixManager;
}
