using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Always hides its object at Start, on every platform.
/// </summary>
public class ShowOnIOS : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Deactivating the object stops further Update calls on this component.
		this.gameObject.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
