using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Fades a preview's child materials in and out by scaling each one's _Color alpha between 0 and
/// its starting value.
/// </summary>
public class CRBookMarkerPreview : MonoBehaviour
{
    /// <summary>
    /// The animation speed
    /// </summary>
    public float AnimationSpeed = 2;

    /// <summary>
    /// The list of quad materials
    /// </summary>
    private List<Material> materialList;

    /// <summary>
    /// The list of alpha values
    /// </summary>
    private List<float> defaultAlphaValueList;

    /// <summary>
    /// The alpha value's interpolation term between [0...1].
    /// </summary>
    private float alphaInterpolationTerm;

    /// <summary>
    /// The alpha value's interpolation delta, this value can take a positivr or a negative sign.
    /// </summary>
    private float alphaInterpolationDelta;

    /// <summary>
    /// Indicates that this object is playing now.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return this.alphaInterpolationDelta != 0 ? true : false;
        }
    }

    /// <summary>
    /// Indicates that this object is showed now.
    /// </summary>
    public bool IsShowed
    {
        get
        {
            return this.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Gets the alpha value's interpolation term between [0...1].
    /// </summary>
    public float AlphaInterpolationTerm
    {
        get
        {
            return this.alphaInterpolationTerm;
        }
    }

    /// <summary>
    /// Unity built in method
    /// </summary>
    private void Awake()
    {
        // Only materials with a _Color property take part, so the alpha list below matches them
        // index for index.
        this.materialList = this.GetComponentsInChildren<Renderer>()
                                .Select(x => x.material)
                                .ToList()
                                .FindAll(x => x.HasProperty("_Color"));

        this.defaultAlphaValueList = this.materialList.Select(x => x.GetColor("_Color").a).ToList();

        // Starts hidden at zero alpha; Show activates and fades in.
        this.gameObject.SetActive(false);
        foreach (var material in this.materialList)
        {
            var color = material.GetColor("_Color");
            color.a = 0;
            material.SetColor("_Color", color);
        }
    }

    /// <summary>
    /// Unity built in method
    /// </summary>
    private void Update()
    {
        if (this.alphaInterpolationDelta != 0)
        {
            this.alphaInterpolationTerm += (this.alphaInterpolationDelta * Time.deltaTime);
            if (this.alphaInterpolationTerm > 1)
            {
                this.alphaInterpolationTerm = 1;
                this.alphaInterpolationDelta = 0;
            }
            else if (this.alphaInterpolationTerm < 0)
            {
                this.alphaInterpolationTerm = 0;
                this.alphaInterpolationDelta = 0;
                // Fully faded out objects are deactivated, which also stops Update.
                this.gameObject.SetActive(false);
            }

            foreach (var material in this.materialList)
            {
                var color = material.GetColor("_Color");
                color.a = Mathf.Lerp(0, this.defaultAlphaValueList[this.materialList.IndexOf(material)],
                                     this.alphaInterpolationTerm);
                material.SetColor("_Color", color);
            }
        }
    }

    /// <summary>
    /// Shows this gameObject.
    /// </summary>
    public void Show(CRMarkerPreviewItem markerPreviewItem)
    {
        this.gameObject.SetActive(true);
        this.alphaInterpolationDelta = this.AnimationSpeed;
        // Expects a child named "Preview"; its texture is swapped to the tapped item's picture.
        this.transform.FindChild("Preview").GetComponent<Renderer>()
                      .material.SetTexture("_MainTex", markerPreviewItem.PreviewTexture);
    }

    /// <summary>
    /// Hides this gameObject.
    /// </summary>
    public void Hide()
    {
        this.alphaInterpolationDelta = -this.AnimationSpeed;
    }
}
