/*
 * Reads back the texture that this object's material shows under "_IdleStateMap".
 */
using UnityEngine;

public class CRMarkerPreviewItem : MonoBehaviour
{
    public Texture PreviewTexture
    {
        get
        {
            return GetComponent<Renderer>().material.GetTexture("_IdleStateMap");
        }
    }
}
