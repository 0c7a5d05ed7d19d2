/*
 * A full-screen fade that uses its own plane and camera. Fade raises the plane's alpha from 0 to
 * FadePeak and fires OnFadeGetHigh. The alpha then drops back to 0, both objects are hidden and
 * OnFadeGetLow fires. fadeState is 0 when idle, 1 while rising and 2 while falling.
 */
using UnityEngine;

public class CRScreenFadeEffect : MonoBehaviour
{
    private GameObject plane;
    private Renderer planeRenderer;
    private GameObject camera;
    private int fadeState = 0;
    public float FadeSpeed = 1f;
    public float FadePeak = 2f; // should be greater than 1 to achieve total black screen effect
    public System.Action OnFadeGetHigh;
    public System.Action OnFadeGetLow;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        plane = transform.FindChild("Plane").gameObject;
        planeRenderer = plane.GetComponent<Renderer>();
        camera = transform.FindChild("Camera").gameObject;
        // The plane and the camera share layer 25, and the camera renders only that layer, so it
        // draws the plane alone.
        plane.layer = 25;
        camera.GetComponent<Camera>().cullingMask = (1 << 25);
        plane.SetActive(false);
        camera.SetActive(false);
    }

    void Update()
    {
        if (fadeState == 1)
        {
            Color planeColor = planeRenderer.material.GetColor("_Color");
            // With FadeSpeed 1 and FadePeak 2, each direction takes about two seconds.
            planeColor.a += FadeSpeed * Time.deltaTime;

            if (planeColor.a > FadePeak)
            {
                planeColor.a = FadePeak;
                fadeState = 2;

                if (OnFadeGetHigh != null)
                {
                    OnFadeGetHigh();
                }
            }

            planeRenderer.material.SetColor("_Color", planeColor);
        }
        else if (fadeState == 2)
        {
            Color planeColor = planeRenderer.material.GetColor("_Color");
            planeColor.a -= FadeSpeed * Time.deltaTime;

            // Reaching zero ends the fade, switches both objects off and returns to the idle
            // state.
            if (planeColor.a < 0f)
            {
                planeColor.a = 0f;
                fadeState = 0;
                plane.SetActive(false);
                camera.SetActive(false);

                if (OnFadeGetLow != null)
                {
                    OnFadeGetLow();
                }
            }

            planeRenderer.material.SetColor("_Color", planeColor);
        }
    }

    public void Fade()
    {
        fadeState = 1;
        plane.SetActive(true);
        camera.SetActive(true);

        Color planeColor = planeRenderer.material.GetColor("_Color");
        // Alpha restarts at 0 on every call, even in the middle of a fade.
        planeColor.a = 0f;
        planeRenderer.material.SetColor("_Color", planeColor);
    }
}
