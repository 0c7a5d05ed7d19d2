using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hides its object at Start on every platform but iOS.
/// </summary>
public class ShowOnIOS : MonoBehaviour {

	// Use this for initialization
	void Start () {
#if !UNITY_IOS
		// Deactivating the object stops further Update calls on this component.
		this.gameObject.SetActive (false);
#endif
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
