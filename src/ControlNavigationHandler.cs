using UnityEngine;

/// <summary>
/// Remembers which object controller navigation is on, by its name.
/// </summary>
public class ControlNavigationHandler
{
    public static readonly ControlNavigationHandler Instance = new ControlNavigationHandler();

    public string CurrentStateName;

    public void SetNewStateName(GameObject state)
    {
        CurrentStateName = state.name;
    }
}
