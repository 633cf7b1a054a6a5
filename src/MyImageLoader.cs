using UnityEngine;
using UnityEngine.UI;
using MyClasses;

/// <summary>
/// Shows the sprite whose Resources path the localized key names.
/// </summary>
public class MyImageLoader : MonoBehaviour
{
    public Image image;
    public string key;

    public void Refresh()
    {
        image.sprite = Resources.Load<Sprite>(MyLocalizationManager.LoadKey(key));
    }
}
