/*
 * Fades the "_Fade" value of the materials on this object's renderers up toward 1 or down toward 0
 * over time. Show and Hide only set a signed velocity. Update then moves currentFade, clamps it to
 * 0–1, writes it to every material that has the property, and calls the matching completion
 * callback when it reaches an end.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

// Скрипт для создания эффекта плавного сбавления/прибавления яркости материала во времени
public class CRNoiseFade : MonoBehaviour
{
    public float StartFadeValue = 1f;
    public float FadeVelocity = 0.5f;

    public Action OnShowComplete;
    public Action OnHideComplete;

    List<Renderer> rendererList;

    float currentFadeVelocity;

    /// <summary>
    /// Starts at StartFadeValue, so the first Show or Hide fades from the value set in Awake.
    /// </summary>
    float currentFade;

    void Awake()
    {
        currentFade = StartFadeValue;

        // Passing true includes renderers on inactive children, so they match when they are
        // activated later.
        rendererList = GetComponentsInChildren<Renderer>(true).ToList();

        if (GetComponent<Renderer>() != null)
            rendererList.Add(GetComponent<Renderer>());

        foreach (Renderer r in rendererList)
        {
            foreach (Material m in r.materials) 
            {
                if (m.HasProperty("_Fade"))
                {
                    m.SetFloat("_Fade", StartFadeValue);
                }
            }    
        }
    }

	void Update ()
    {
        if (currentFadeVelocity != 0)
        {
            // With a FadeVelocity of 0.5, a full fade from 0 to 1 takes 2 seconds.
            currentFade += currentFadeVelocity * Time.deltaTime;
            currentFade = Mathf.Clamp01(currentFade);

            foreach (Renderer r in rendererList)
            {
                foreach (Material m in r.materials)
                {
                    if (m.HasProperty("_Fade"))
                    {
                        m.SetFloat("_Fade", currentFade);
                    }
                }
            }

            // Movement stops at an end only when that end's callback is assigned. Without a
            // callback, the value stays clamped there and is written again every frame.
            if (currentFade == 1f && OnShowComplete != null)
            {
                currentFadeVelocity = 0f;
                OnShowComplete();
            }

            if (currentFade == 0f && OnHideComplete != null)
            {
                currentFadeVelocity = 0f;
                OnHideComplete();
            }
                
        }
	}

    public void Show()
    {
        // The fade continues from the current value, so calling Show in the middle of a Hide
        // reverses it smoothly.
        currentFadeVelocity = FadeVelocity;
    }

    public void Hide()
    {
        currentFadeVelocity = -FadeVelocity;
    }
}
