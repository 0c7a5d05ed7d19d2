/*
 * Sets the _ProgressLevel material float on each child renderer every frame, rising 0.25 per
 * second.
 */
using UnityEngine;

public class TestBar : MonoBehaviour 
{
	float progressLevel = 0.3f;
	Renderer[] renderers;
	void Awake ()
	{
		renderers = GetComponentsInChildren<Renderer> ();	
	}
	
	void Update () 
	{		
		foreach ( Renderer r in renderers )
		{
			r.material.SetFloat("_ProgressLevel", progressLevel);
		}
		progressLevel += 0.25f * Time.deltaTime;
		
		// Wraps to 0 past 1, so each cycle lasts four seconds.
		if ( progressLevel > 1.0f )
			progressLevel = 0.0f;
	}
}
