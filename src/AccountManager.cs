using UnityEngine;

/// <summary>
/// The player's age, kept in PlayerPrefs; -1 until one is given.
/// </summary>
public class AccountManager : MonoBehaviour
{
    public static AccountManager Instance;

    void Awake()
    {
        Instance = this;
    }

    public int UserAge
    {
        get { return PlayerPrefs.GetInt("UserAge", -1); }
        set { PlayerPrefs.SetInt("UserAge", value); }
    }

    public bool IsUnderAge
    {
        get { return !AgeGatePolicy.IsValidAge(UserAge); }
    }
}
