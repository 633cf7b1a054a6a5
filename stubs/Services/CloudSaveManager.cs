// Stand-in for a service of the same name that the program binds and never calls.
using UnityEngine;

public class CloudSaveManager : MonoBehaviour
{
}
