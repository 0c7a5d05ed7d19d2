/*
 * Holds inspector-set text style and a touch tolerance on an object kept across scene loads.
 */
using UnityEngine;

public class CRLocalSettings : MonoBehaviour 
{
    public Font TextFont = null;
    public Color TextColor = Color.white;
    public float TextSize = 25f;
    public float SceneTouchEpsilon = 0.03f;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
