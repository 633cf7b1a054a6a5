using UnityEngine;

/// <summary>
/// Refreshes the assigned logo image loader once when the menu starts.
/// </summary>
public class MainMenuLogoLocalizer : MonoBehaviour {

    public MyImageLoader mainMenuLogo;

	// Use this for initialization
	void Start () {
		mainMenuLogo.Refresh();
	}
	
}
