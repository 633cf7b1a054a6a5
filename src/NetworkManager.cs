/*
 * Reports whether any network is reachable, through a static Instance that the most recently
 * awoken NetworkManager sets.
 */
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Instance;

    void Awake()
    {
        Instance = this;
    }

    public bool IsConnect
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }
}
