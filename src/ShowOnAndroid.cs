/*
 * A component whose empty Start and Update callbacks do nothing.
 */
using UnityEngine;

public class ShowOnAndroid : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	}
}
