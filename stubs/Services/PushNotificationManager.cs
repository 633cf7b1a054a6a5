// Stand-in for the push notification service: it only keeps the setting and prints registering.
using System;
using UnityEngine;

public class PushNotificationManager : MonoBehaviour
{
    public static bool IsNotificationEnabled = true;

    public void RegisterForNotification()
    {
        Console.WriteLine("notifications: registered, enabled " + IsNotificationEnabled);
    }
}
