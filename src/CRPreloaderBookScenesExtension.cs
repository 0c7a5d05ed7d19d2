/*
 * A helper that survives scene loads. When asked, it checks every frame until the game or paint
 * scene's key objects exist, then raises OnInitializationComplete. Each Delay method starts its
 * own coroutine, so calling one twice raises the callback twice.
 */
using UnityEngine;
using System.Collections;

public class CRPreloaderBookScenesExtension : MonoBehaviour
{
    public System.Action OnInitializationComplete;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void DelayPreloaderForGameInitializationComplete()
    {
        StartCoroutine("DelayForGame");
    }

    public void DelayPreloaderForPaintInitializationComplete()
    {
        StartCoroutine("DelayForPaint");
    }

    /// <summary>
    /// Polls once per frame until both the main menu and a marker model exist, then fires the
    /// callback once.
    /// </summary>
    private IEnumerator DelayForGame()
    {
        bool isComplete = false;

        while (!isComplete)
        {
            CRMainMenu mainMenu = FindObjectOfType<CRMainMenu>();
            CRMarkerModel markerModel = FindObjectOfType<CRMarkerModel>();

            if (mainMenu != null && markerModel != null)
            {
                isComplete = true;

                if (OnInitializationComplete != null)
                {
                    OnInitializationComplete();
                }
            }

            // The coroutine still yields one frame after completing, then leaves the loop.
            yield return null;
        }
    }

    /// <summary>
    /// Polls the same way as DelayForGame, but waits for the paint interface instead of a marker
    /// model.
    /// </summary>
    private IEnumerator DelayForPaint()
    {
        bool isComplete = false;

        while (!isComplete)
        {
            CRMainMenu mainMenu = FindObjectOfType<CRMainMenu>();
            CRPaintInterface paintInterface = FindObjectOfType<CRPaintInterface>();

            if (mainMenu != null && paintInterface != null)
            {
                isComplete = true;

                if (OnInitializationComplete != null)
                {
                    OnInitializationComplete();
                }
            }

            yield return null;
        }
    }
}
