/*
 * Sets the Text component on the same GameObject from a localization key on Awake; LocalizeText
 * can be called again later with another key.
 */
using UnityEngine;
using MyClasses;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour 
{
   
	public string keyValue;
	private Text text;
	
	public LocalizedText()
    {
    }

    public void Awake()
	{
		LocalizeText(keyValue);
	}
	
	
	public void LocalizeText(string keyValue)
	{
		// An empty key only logs an error and leaves the text unchanged.
		if (string.IsNullOrEmpty(keyValue))
		{
			PhoenixDebug.LogError("Please set the KeyValue that should be used for this Text (" + name + ")");
			return;
		}
		
		// The Text component is looked up once and cached for later calls.
		if (text == null)
		{
			text = gameObject.GetComponent<Text>();
				
			if (text == null)
			{
				PhoenixDebug.LogError("Couldn't find Text component on GameObject named '" + name + "'");
				return;
			}
		}
		
		text.text = MyLocalizationManager.LoadKey(keyValue);
	}
}
