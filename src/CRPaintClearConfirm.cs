/*
 * Fades a confirmation panel with ok and cancel buttons in and out by scaling the alpha of each
 * child material that has _Color between zero and the alpha it had at Awake. Show activates the
 * object and starts a fade-in; Hide starts a fade-out that deactivates the object once alpha
 * reaches zero.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class CRPaintClearConfirm : MonoBehaviour
{
	public float AnimationSpeed = 2.0f;

	List<Material> materialList;
	List<float> defaultAlphaValueList;
	float alphaInterpolationTerm;
	float alphaInterpolationDelta;
	CRButton okButton;
	CRButton cancelButton;

	void Awake()
	{
		okButton = transform.FindChild("OkButton").GetComponent<CRButton>();
		cancelButton = transform.FindChild("CancelButton").GetComponent<CRButton>();
		// The two lists are parallel by index; alphas are recorded before being zeroed, so the
		// first Show fades in from transparent.
		materialList = GetComponentsInChildren<Renderer>().Select(x => x.material).ToList().FindAll(x => x.HasProperty("_Color"));
		defaultAlphaValueList = materialList.Select(x => x.GetColor("_Color").a).ToList();

		// Starts hidden; Update does not run until Show reactivates the object.
		gameObject.SetActive(false);

		foreach (var mat in materialList)
		{
			var color = mat.GetColor("_Color");
			color.a = 0.0f;
			mat.SetColor("_Color", color);
		}
	}
	
	void Update ()
	{
		if(alphaInterpolationDelta != 0.0f)
		{
			// The rate is per second: with AnimationSpeed 2 a full fade takes 0.5 s.
			alphaInterpolationTerm += alphaInterpolationDelta * Time.deltaTime;
			if(alphaInterpolationTerm > 1.0f)
			{
				alphaInterpolationTerm = 1.0f;
				alphaInterpolationDelta = 0.0f;
			}
			else if(alphaInterpolationTerm < 0.0f)
			{
				alphaInterpolationTerm = 0.0f;
				alphaInterpolationDelta = 0.0f;
				gameObject.SetActive(false);
			}
			
			foreach (var mat in materialList)
			{
				var color = mat.GetColor("_Color");
				// IndexOf finds the matching default alpha in the parallel list.
				color.a = Mathf.Lerp(0.0f, defaultAlphaValueList[materialList.IndexOf(mat)], alphaInterpolationTerm);
				mat.SetColor("_Color", color);
			}
		}
	}

	public bool IsShowed
	{
		get { return gameObject.activeSelf; }
	}

	public CRButton OkButton
	{
		get { return okButton; }
	}

	public CRButton CancelButton
	{
		get { return cancelButton; }
	}

	public void Show()
	{
		gameObject.SetActive(true);
		alphaInterpolationDelta = AnimationSpeed;
	}

	public void Hide()
	{
		// The object stays active until the fade-out reaches zero in Update.
		alphaInterpolationDelta = -AnimationSpeed;
	}
}
