/*
 * Turns dragging a thumb along a track into a value from 0 to 1. Awake finds the Track and Thumb
 * children and converts the track's two ends to screen x limits once. Update starts a drag when a
 * press hits the thumb's collider, moves the thumb to the clamped pointer x and reports it through
 * OnScroll, then stops on release or when the pointer drifts too far, with OnBeginScroll and
 * OnEndScroll around the drag. AssignThumbToValue places the thumb from a value without raising
 * any event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Horizontal scroll component.
/// </summary>
public class CRHorizontalScroll : MonoBehaviour
{
	public Camera RenderCamera;
	/// <summary>
	/// The drag ends once the pointer is farther than this from the thumb's screen point.
	/// </summary>
	public int KeepTouchPixelDistance = 100;
	
	public Action OnBeginScroll;
	public Action OnEndScroll;
	public Action<float> OnScroll;

	private GameObject trackObject;
	private CRButton thumbObject;

	/// <summary>
	/// Is component active.
	/// </summary>
	private bool isEnabled = false;
	private bool isKeep = false;

	private float rightThumbRestriction;
	private float leftThumbRestriction;


	/// <summary>
	/// Unity method.
	/// </summary>
	private void Awake()
	{
		// Children are matched by name substring, and a later match replaces an earlier one.
		foreach (Transform child in transform)
		{
			if (child.name.Contains("Track"))
			{
				trackObject = child.gameObject;
			}
			else if (child.name.Contains("Thumb"))
			{
				thumbObject = child.GetComponent<CRButton>();
			}
		}

		if (RenderCamera == null)
		{
			RenderCamera = Camera.main;
		}

		// The track's width is taken as its localScale.x; both limits are computed once, so moving
		// the track or changing resolution later is not reflected.
		leftThumbRestriction = RenderCamera.WorldToScreenPoint(new Vector3(trackObject.transform.position.x - trackObject.transform.localScale.x * 0.5f, trackObject.transform.position.y, trackObject.transform.position.z)).x;
		rightThumbRestriction = RenderCamera.WorldToScreenPoint(new Vector3(trackObject.transform.position.x + trackObject.transform.localScale.x * 0.5f, trackObject.transform.position.y, trackObject.transform.position.z)).x;
	}

	/// <summary>
	/// Unity method.
	/// </summary>
	private void Update()
	{
		RaycastHit hit;
		// The hit must be the thumb's own collider, not one on a child.
		if (Input.GetMouseButtonDown(0) && 
			Physics.Raycast(RenderCamera.ScreenPointToRay(Input.mousePosition), out hit, RenderCamera.farClipPlane - RenderCamera.nearClipPlane) &&
			hit.collider == thumbObject.GetComponent<Collider>())
		{
			thumbObject.SetState(1f);
			isKeep = true;
			if (OnBeginScroll != null)
			{
				OnBeginScroll();
			}
		}

		if (isKeep)
		{
			if (Input.GetMouseButtonUp(0))
			{
				thumbObject.SetState(0f);
				isKeep = false;
			}
			else if (Input.GetMouseButton(0))
			{
				// Only x changes; the thumb keeps its screen y and camera depth.
				Vector3 thumbPosition = RenderCamera.WorldToScreenPoint(thumbObject.transform.position);
				thumbPosition.x = Mathf.Clamp(Input.mousePosition.x, leftThumbRestriction, rightThumbRestriction);
				thumbObject.transform.position = RenderCamera.ScreenToWorldPoint(thumbPosition);
				if (OnScroll != null)
				{
					// The right end reports 0 and the left end 1: with limits 100 and 300, x 150
					// gives 1 - 50/200 = 0.75.
					OnScroll(1f - (thumbPosition.x - leftThumbRestriction) / (rightThumbRestriction - leftThumbRestriction));
				}

				if (Vector3.Distance(thumbPosition, Input.mousePosition) > KeepTouchPixelDistance)
				{
					thumbObject.SetState(0f);
					isKeep = false;
				}
			}

			// Fires on the frame the drag ends, whether by release or by drift.
			if (!isKeep && OnEndScroll != null)
			{
				OnEndScroll();
			}
		}
	}
	
	/// <summary>
	/// Slider active state.
	/// </summary>
	public bool IsActive
	{
		// Only active child objects are reached, and the getter returns the last value set.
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
	/// Assign thumb point to target value.
	/// </summary>
	/// <param name="value">Target value.</param>
	public void AssignThumbToValue(float value)
	{
		// Mathf.Lerp clamps value to 0–1, so out-of-range values park the thumb at a track end.
		Vector3 thumbPosition = RenderCamera.WorldToScreenPoint(thumbObject.transform.position);
		// Uses the reversed mapping of OnScroll, so value 0 puts the thumb at the right end, which
		// OnScroll reports as 0.
		thumbPosition.x = Mathf.Lerp(rightThumbRestriction, leftThumbRestriction, value);
		thumbObject.transform.position = RenderCamera.ScreenToWorldPoint(thumbPosition);
	}
}
