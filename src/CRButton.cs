/*
 * Plays a press animation by driving the _StatePhase float on the button's materials from 0.5 down
 * to 0, then invokes OnTouchAnimationComplete. DoTouchAnimation starts it and plays a sound,
 * Update advances it, SetState writes a phase directly, and IsActive switches colliders and
 * renderers.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Button class
/// </summary>
public class CRButton : MonoBehaviour
{
	private bool isEnabled = true;

	public float TouchAnimationVelocity = 2f;
	/// <summary>
	/// An assigned handler stays in place and runs each time an animation ends, not just once.
	/// </summary>
	public Action<CRButton> OnTouchAnimationComplete;

	private List<Material> buttonMaterialList;
	private float currentStatePhase = 0f;
	private float currentTouchAnimationDelta = 0f;
	private CRSoundManager soundManager;

	/// <summary>
	/// Unity method
	/// </summary>
	private void Awake()
	{
		// Reading Renderer.material gives each renderer its own material instance, so phase
		// changes affect only this button; materials without _StatePhase are skipped.
		buttonMaterialList = GetComponentsInChildren<Renderer>(true).Select(x => x.material).ToList().FindAll(x => x.HasProperty("_StatePhase"));
		if (GetComponent<Renderer>() != null && GetComponent<Renderer>().material.HasProperty("_StatePhase"))
		{
			buttonMaterialList.Add(GetComponent<Renderer>().material);
		}

		soundManager = FindObjectOfType<CRSoundManager>();
	}

	/// <summary>
	/// Unity method
	/// </summary>
	private void Update()
	{
		if (currentTouchAnimationDelta != 0)
		{
			// Example: velocity 2 takes 0.5 to 0 in 0.25 s; a velocity of 0 never starts the
			// animation, so the callback never fires.
			currentStatePhase -= currentTouchAnimationDelta * Time.deltaTime;
			if (currentStatePhase < 0)
			{
				currentStatePhase = 0;
				currentTouchAnimationDelta = 0;

				if (OnTouchAnimationComplete != null)
				{
					OnTouchAnimationComplete(this);
				}
			}

			buttonMaterialList.ForEach(x => x.SetFloat("_StatePhase", currentStatePhase));
		}
	}

	/// <summary>
	/// Turns on/off all colliders and renderers in current GO with child
	/// </summary>
	public bool IsActive
	{
		// Only active child objects are reached, and the getter returns the last value set, not
		// the components' state.
		set
		{
			isEnabled = value;

			if (GetComponent<Collider>() != null)
			{
				GetComponent<Collider>().enabled = isEnabled;
			}

			List<Collider> colliderList = GetComponentsInChildren<Collider>().ToList();
			colliderList.ForEach(x => x.enabled = isEnabled);

			if (GetComponent<Renderer>() != null)
			{
				GetComponent<Renderer>().enabled = isEnabled;
			}

			List<Renderer> rendererList = GetComponentsInChildren<Renderer>().ToList();
			rendererList.ForEach(x => x.enabled = isEnabled);
		}

		get
		{
			return isEnabled;
		}
	}

	/// <summary>
	/// Do touch animation.
	/// </summary>
	public void DoTouchAnimation()
	{
		currentTouchAnimationDelta = TouchAnimationVelocity;
		currentStatePhase = 0.5f;
		buttonMaterialList.ForEach(x => x.SetFloat("_StatePhase", 0.5f));
		soundManager.PlayButtonTouch();
	}

	/// <summary>
	/// Set button state.
	/// </summary>
	/// <param name="phase">State phase in uv.</param>
	public void SetState(float phase)
	{
		// currentStatePhase is left alone, so a running animation overwrites this phase on its
		// next frame.
		buttonMaterialList.ForEach(x => x.SetFloat("_StatePhase", phase));
	}
}
