/*
 * Declares no members, so attaching it adds a type without any behavior.
 */
using UnityEngine;

public class MoreGamesButtonIdentifier : MonoBehaviour {
}
