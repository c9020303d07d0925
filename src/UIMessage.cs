/*
 * Full-screen message built from a prefab. Show loads and instantiates the prefab, fills or hides
 * its title and body text and plays the show effect; destroying the object plays the hide effect.
 */
using UnityEngine;
using Playful.Unity.Debug;
using Playful.Unity.Storage;

public class UIMessage : MonoBehaviour 
{
	public GameObject TitleText;
	public GameObject BodyText;

	public string ShowScreenEffect = "peripheral_disconnected_screen_on";
	public string HideScreenEffect = "peripheral_disconnected_screen_off";

	// Use this for initialization
	void Start () 
	{
	}

	void OnDestroy()
	{
		EffectUtil.PlayEffect(this, HideScreenEffect);
	}
	
	/// <summary>
	/// Create a UIMessage screen.
	/// </summary>
	/// <param name="title">Title to show on screen.</param>
	/// <param name="message">Message to show on screen.</param>
	/// <returns>UIMessage screen spawned.</returns>
	public static GameObject Show(string title, string message)
	{
		// Returns null when the prefab is missing. The instance is still returned if it has no
		// UIMessage component, but then no text or effect is applied.
		var prefab = ResourceLoader.Load<GameObject>("Prefabs/UI/UIMessage");
		if ( prefab == null )
		{
			DebugPlayful.LogError("Missing UIMessage Prefab!");
			return null;
		}

		var created = GameObject.Instantiate(prefab);
		if ( created != null )
		{
			UIMessage message_to_create = created.GetComponent<UIMessage>();
			if ( message_to_create != null )
			{
				message_to_create.SetTextAndActivate(message_to_create.TitleText, title);
				message_to_create.SetTextAndActivate(message_to_create.BodyText, message);

				EffectUtil.PlayEffect(message_to_create, message_to_create.ShowScreenEffect);
			}
		}

		return created;
	}

	public void SetTextAndActivate(GameObject textObject, string textString)
	{
		// A null or empty string clears and hides the text object instead of showing blank text;
		// an object without a TextMeshPro is left untouched.
		TMPro.TextMeshPro text = textObject.GetComponent<TMPro.TextMeshPro>();

		if ( !string.IsNullOrEmpty(textString) && text != null )
		{
			text.text = textString;
			text.gameObject.SetActive(true);
		}
		else if ( text != null )
		{
			text.text = string.Empty;
			text.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Closing the screen this way triggers OnDestroy and therefore the hide effect.
	/// </summary>
	public void Destroy()
	{
		GameObject.Destroy(this.gameObject);
	}
}
