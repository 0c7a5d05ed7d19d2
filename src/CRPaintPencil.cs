/*
 * A tray pencil whose active state is its position. It counts as active when it is shifted right
 * of its Awake position by half its x scale, and its color is read from its material.
 */
using UnityEngine;

public class CRPaintPencil : MonoBehaviour
{
    private Vector3 defaultPosition;
    public bool IsFirst;
    public bool IsDefault;

    void Awake()
    {
        defaultPosition = transform.localPosition;
    }

    public Color Color
    {
        get { return GetComponent<Renderer>().material.GetColor("_Color"); }
    }

    public bool IsActive
    {
        get { return transform.localPosition.x > defaultPosition.x; }
        set { transform.localPosition = value ? new Vector3(defaultPosition.x + transform.localScale.x * 0.5f, defaultPosition.y, defaultPosition.z) : defaultPosition; }
    }
}
