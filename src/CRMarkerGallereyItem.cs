/*
 * Wraps one gallery tile: it finds its paint and run buttons by child name, hides the run button,
 * and shows the current painted texture on the paint button.
 */
using UnityEngine;

public class CRMarkerGallereyItem : MonoBehaviour
{
    CRButton paintButton;
    CRButton runButton;

    Texture2D paintedMarkerTexture;

    public Texture2D OriginalMarkerTexture;

    void Awake()
    {
        paintButton = transform.FindChild("MarkerGallereyItemPaintButton").GetComponent<CRButton>();
        runButton = transform.FindChild("MarkerGallereyItemRunButton").GetComponent<CRButton>();

        runButton.gameObject.SetActive(false);
    }

    public Texture2D PaintedMarkerTexture
    {
        get 
        { 
            return paintedMarkerTexture; 
        }
        set
        {
            // The setter also pushes the texture into the paint button's "_IdleStateMap", so the
            // tile updates as soon as the value is assigned.
            paintedMarkerTexture = value;
            paintButton.GetComponent<Renderer>().material.SetTexture("_IdleStateMap", paintedMarkerTexture);
        }
    }
}
