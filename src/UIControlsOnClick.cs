using UnityEngine;

public class UIControlsOnClick : Element { // Destroys a chosen GameObject when clicked
	public GameObject ObjectToDestroy;
	
	void OnClick() {
	  // A null or already destroyed target leads to no action.
	  Object.Destroy(ObjectToDestroy);
	}

	void Start() {
		this.Events.RegisterEventHandler<UIClickEvent>((e) => {OnClick();});
	}
}
