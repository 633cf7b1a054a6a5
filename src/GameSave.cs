using System.IO;
using UnityEngine;

/// <summary>
/// The save file to load when the next game starts, the cheat flag and the battery RAM file.
/// </summary>
public class GameSave
{
    private static GameSave instance;

    public string CurFilePath;
    public bool CheatEnabled;

    public static GameSave Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameSave();
            }
            return instance;
        }
    }

    public string GetBramSlotPath()
    {
        return Path.Combine(Application.persistentDataPath, "slot.bram");
    }
}
