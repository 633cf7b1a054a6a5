/*
 * Holds static settings read across the game: the ROM name, the high-score address and how to read
 * it, the network and lobby endpoints, and the region flag.
 */
using UnityEngine;

/// <summary>
/// The game's settings. AgeChanged and ConsentAccepted are kept in PlayerPrefs.
/// </summary>
public static class GameConfigs
{
    public static string selectedRomName = "game";
    /// <summary>
    /// One memory address, read as a short and not as decimal, going by the two flags below.
    /// </summary>
    public static uint[] hiScoreAddress = { 0xFFFF70 };
    public static bool isShort = true;
    public static bool isDecimal = false;

    public static string GameCode = "phoenix";
    public static int GameClientVersion = 1;
    public static uint Port = 7777;
    public static string LocalAddress = "127.0.0.1";
    public static string LobbyAddress = "127.0.0.1";
    public static int LobbyPort = 7780;
    public static string InviteLinkFormat = "phoenix://join?room={0}";

    public static bool IsInGDPRRegion = false;

    public static bool AgeChanged
    {
        // GetInt returns 0 for a missing key, so both flags read false until first set.
        get { return PlayerPrefs.GetInt("AgeChanged") == 1; }
        set { PlayerPrefs.SetInt("AgeChanged", value ? 1 : 0); }
    }

    public static bool ConsentAccepted
    {
        get { return PlayerPrefs.GetInt("ConsentAccepted") == 1; }
        set { PlayerPrefs.SetInt("ConsentAccepted", value ? 1 : 0); }
    }
}
