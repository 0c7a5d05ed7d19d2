/*
 * Scene list and loading mode read by CRPreloader; it survives scene loads.
 */
using UnityEngine;

public class CRPreloaderSceneSettings : MonoBehaviour
{
    public string[] SceneNames;
    public bool IsAdditiveLoading;
    
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
