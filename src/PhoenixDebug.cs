/*
 * Thin wrappers over Unity's Debug logging; the tagged overloads prefix the tag and a colon, so
 * "Net" and "lost" log "Net: lost".
 */
using UnityEngine;

public static class PhoenixDebug
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void Log(string tag, string message)
    {
        Debug.Log(tag + ": " + message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    public static void LogError(string tag, string message)
    {
        Debug.LogError(tag + ": " + message);
    }
}
