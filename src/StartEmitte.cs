/*
 * Clicking this object's collider starts whichever ParticleSystem Object.FindObjectOfType returns.
 */
using UnityEngine;

public class StartEmitte : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	void OnMouseDown() {
		ParticleSystem particleEmitter = Object.FindObjectOfType<ParticleSystem>();
		particleEmitter.Play();
	}
}
