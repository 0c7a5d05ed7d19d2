using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// A book entry in the menu: a sliding preview panel of marker thumbnails, a buy button, a download
/// bar and loading of its paint scenes.
/// </summary>
public class CRBook : MonoBehaviour
{
    #region Public properties and variables

    /// <summary>
    /// The scene name of the book's preview.
    /// </summary>
    public string StartSceneName;

    /// <summary>
    /// The scene name of the book's paint.
    /// </summary>
    public string[] ImageTargetSceneNames;

    /// <summary>
    /// The image target's previews.
    /// </summary>
    public Texture2D[] MarkerPreviews;

    public int Id;

    /// <summary>
    /// Indicates that the book has bought.
    /// </summary>
    public bool IsBought;

    /// <summary>
    /// The price text.
    /// </summary>
    public Text PriceText;

    /// <summary>
    /// The factor applied to the hide button's movement along with the panel.
    /// </summary>
    public float HideButtonPositionEpsilon = 1f;

    #endregion
    #region Constants

    public static string ShowButtonName = "ShowButton";
    public static string HideButtonName = "HideButton";
    public static string BuyButtonName = "BuyButton";

    #endregion

    #region Private properties and variables

    /// <summary>
    /// The local settings
    /// </summary>
    private CRLocalSettings localSettings;

    /// <summary>
    /// The text style
    /// </summary>
    private GUIStyle style;

    /// <summary>
    /// The image target preview list
    /// </summary>
    private List<Transform> markerPreviewList;

    /// <summary>
    /// The show button
    /// </summary>
    private CRButton showButton;

    /// <summary>
    /// The hide button
    /// </summary>
    private CRButton hideButton;

    /// <summary>
    /// The buy button
    /// </summary>
    private CRButton buyButton;

    /// <summary>
    /// The panel that is containing the image targets' previews
    /// </summary>
    private Transform panel;

    /// <summary>
    /// The progress bar showes a buy progress
    /// </summary>
    private Transform progressBar;

    /// <summary>
    /// The book default top position
    /// </summary>
    private float bookDefaultTopPosition;

    /// <summary>
    /// The panel hided top position
    /// </summary>
    private float panelHidedTopPosition;

    /// <summary>
    /// The panel showed top position
    /// </summary>
    private float panelShowedTopPosition;

    /// <summary>
    /// The panel position interpolation term
    /// </summary>
    private float panelPositionInterpolationTerm;

    /// <summary>
    /// The panel position interpolation delta
    /// </summary>
    private float panelPositionInterpolationDelta;

    /// <summary>
    /// Represents the rotation around Z axe for hide button.
    /// </summary>
    private Quaternion hideButtonRotation;

    /// <summary>
    /// Represents the default top position of hide button.
    /// </summary>
    private float hideButtonDefaultTopPosition;

    #endregion

    #region Calculated properties

    /// <summary>
    /// Gets or sets the text's alpha value.
    /// </summary>
    public float TextAlpha 
    {
        get
        {
            return this.style.normal.textColor.a;
        }

        set
        {
            var color = this.style.normal.textColor;
            color.a = value;

            this.style.normal.textColor = color;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Unity built in method
    /// </summary>
    private void Awake()
    {
        this.localSettings = GameObject.FindObjectOfType<CRLocalSettings>();
        this.style = new GUIStyle();
        this.style.font = this.localSettings.TextFont;
        this.style.fixedWidth = 0;
        this.style.alignment = TextAnchor.MiddleCenter;

        var color = this.localSettings.TextColor;
        color.a = 0.0f;
        this.style.normal.textColor = color;

        // Buttons are matched by name substring among all children, including inactive ones; the
        // hide and buy buttons must exist, as they are used right below.
        var buttonList = this.GetComponentsInChildren<CRButton>(true).ToList();
        foreach (var button in buttonList)
        {
            if (button.name.Contains(CRBook.ShowButtonName))
            {
                this.showButton = button;
            }
            if (button.name.Contains(CRBook.HideButtonName))
            {
                this.hideButton = button;
            }
            if (button.name.Contains(CRBook.BuyButtonName))
            {
                this.buyButton = button;
            }
        }
        // The hide button's start height; its position later follows the panel's movement.
        this.hideButtonDefaultTopPosition = this.hideButton.transform.localPosition.y;
        this.hideButtonRotation = Quaternion.identity;

        this.buyButton.gameObject.SetActive(!this.IsBought);

        this.panel = this.transform.FindChild("Panel");
        this.panelHidedTopPosition = this.panel.localPosition.y;
        // The panel opens downward by its own height scale; with y 0 and scale 0.8 the shown
        // position is -0.8.
        this.panelShowedTopPosition = this.panelHidedTopPosition - this.panel.localScale.y;
        // _OpenPosition is the same 0 to 1 term as the slide, so the shader reveals the panel in
        // step with it.
        this.panel.GetComponent<Renderer>().material.SetFloat("_OpenPosition", 0);
        this.panel.gameObject.SetActive(false);

        this.progressBar = this.transform.FindChild("ProgressBar");
        this.progressBar.gameObject.SetActive(false);

        this.markerPreviewList = new List<Transform>();
        this.InitPreviews();
    }

    /// <summary>
    /// Unity built in method
    /// </summary>
    private void Update()
    {
        // A nonzero delta means the panel is sliding; 4 per second opens or closes it in a quarter
        // second.
        if (this.panelPositionInterpolationDelta != 0)
        {
            this.panelPositionInterpolationTerm += (this.panelPositionInterpolationDelta * Time.deltaTime);
            if (this.panelPositionInterpolationTerm > 1)
            {
                this.panelPositionInterpolationTerm = 1;
                this.panelPositionInterpolationDelta = 0;
                foreach (Transform childTransform in this.panel.transform)
                {
                    // Preview renderers come on only after the panel is fully open, so they do not
                    // show outside the panel while it slides.
                    childTransform.GetComponent<Renderer>().enabled = true;
                }
            }
            else if(this.panelPositionInterpolationTerm < 0)
            {
                this.panelPositionInterpolationTerm = 0;
                this.panelPositionInterpolationDelta = 0;
                // The panel is deactivated only after it has fully closed.
                this.panel.gameObject.SetActive(false);
            }
            this.panel.GetComponent<Renderer>().material.SetFloat("_OpenPosition", this.panelPositionInterpolationTerm);

            var position = this.panel.transform.localPosition;
            position.y = Mathf.Lerp(this.panelHidedTopPosition, this.panelShowedTopPosition, this.panelPositionInterpolationTerm);
            this.panel.transform.localPosition = position;

            var delta = (position.y - this.panelHidedTopPosition);

            var hideButtonPosition = this.hideButton.transform.localPosition;
            var hideButtonPositionY = hideButtonPosition.y;
            // The hide button moves by the panel offset times HideButtonPositionEpsilon; at 1 it
            // moves exactly with the panel.
            hideButtonPosition.y = this.hideButtonDefaultTopPosition + delta * this.HideButtonPositionEpsilon;
            this.hideButton.transform.localPosition = hideButtonPosition;
            // This now holds only this frame's movement of the button, used to shift the other
            // books.
            hideButtonPositionY = hideButtonPosition.y - hideButtonPositionY;

            // The hide button turns from 0 to 180 degrees around Z as the panel opens.
            this.hideButtonRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 180.0f * this.panelPositionInterpolationTerm));
            this.hideButton.transform.localRotation = this.hideButtonRotation;

            // Siblings placed lower than this book move by the same step, so the list opens a gap
            // for the panel and closes it again.
            foreach (Transform childTransform in this.transform.parent)
            {
                if (childTransform.localPosition.y < this.transform.localPosition.y && childTransform != this.transform)
                {
                    childTransform.Translate(0, hideButtonPositionY, 0);
                }
            }
        }
    }

    /// <summary>
    /// Gets a Value indicates that the book's previews are showed.
    /// </summary>
    public bool PreviewIsShowed
    {
        get
        {
            // The button's Z angle is above 0 from the first frame of opening until it fully
            // closes again.
            return (this.hideButton.transform.localRotation.eulerAngles.z > 0);
        }
    }
    
    /// <summary>
    /// Shows the image target's preview
    /// </summary>
    public void ShowPreview()
    {
        this.panel.gameObject.SetActive(true);
        this.panelPositionInterpolationDelta = 4;
    }

    /// <summary>
    /// Hides the image target's preview
    /// </summary>
    public void HidePreview()
    {
        // Previews are hidden right away, before the panel starts sliding closed.
        this.panelPositionInterpolationDelta = -4;
        foreach (Transform childTransform in this.panel.transform)
        {
            childTransform.GetComponent<Renderer>().enabled = false;
        }
    }

    /// <summary>
    /// Initializes this image target's previewa.
    /// </summary>
    public void InitPreviews()
    {
        var rowLength = CRUtils.GetRowLengthForMarkerPreviews(this.MarkerPreviews.Length);
        float previewLocalScale = 0.325f;

        this.markerPreviewList.Clear();

        foreach (var texture2d in this.MarkerPreviews)
        {
            // A picture stored in application data replaces the bundled texture when one exists
            // under the same name.
            var texture = CRUtils.LoadImageFromApplicationData(texture2d.name);
            var quad = (GameObject)Instantiate(Resources.Load("_prefab/CRMarkerPreviewItem"));
            quad.name = "MarkerPreview_" + texture2d.name;
            quad.GetComponent<Renderer>().material.SetTexture("_IdleStateMap", texture != null ? texture : texture2d);
            quad.GetComponent<Renderer>().enabled = false;
            // Parented before scaling, so the local scale set below is relative to the panel
            // rather than to world space.
            quad.transform.parent = this.panel.transform;
            quad.transform.localScale = new Vector3(previewLocalScale, previewLocalScale, 1.0f);
            quad.transform.localPosition = new Vector3(0, 0, -0.05f);

            this.markerPreviewList.Add(quad.transform);
        }

        // Spacing is derived from the thumbnail scale: 0.325 × 0.725 ≈ 0.236 and 0.325 × 1.2 =
        // 0.39.
        CRUtils.PositionMarkerPreviews(this.markerPreviewList, rowLength, previewLocalScale * 0.725f, previewLocalScale * 1.2f, 0.0f, 0.028f);
    }

    /// <summary>
    /// Gets the index of an item among #markerPreviewList.
    /// </summary>
    public int GetMarkerPreviewIndex(CRMarkerPreviewItem previewItem)
    {
        // Returns -1 when the item is not one of this book's previews.
        return this.markerPreviewList.IndexOf(previewItem.transform);
    }

    /// <summary>
    /// Sets the download percent.
    /// </summary>
    public void SetDownloadProgress(float progress)
    {
        // The bar shows only for progress strictly between 0 and 1; 0 or 1 and above hide it.
        if (!this.progressBar.gameObject.activeSelf && progress > 0 && progress < 1)
        {
            this.progressBar.gameObject.SetActive(true);
        }
        else if (this.progressBar.gameObject.activeSelf)
        {
            if (!(progress > 0 && progress < 1))
            {
                this.progressBar.gameObject.SetActive(false);
            }
        }

        this.progressBar.GetComponent<Renderer>().material.SetFloat("_ProgressLevel", progress);
    }

    /// <summary>
    /// Sets the value that indicates that the book has bought.
    /// </summary>
    public void SetIsBought(bool value)
    {
        this.IsBought = value;
        this.buyButton.gameObject.SetActive(!value);
    }

    /// <summary>
    /// Loads the book scene.
    /// </summary>
    public void LoadPaint(CRPreloader preloader, CRPreloaderSceneSettings preloaderSceneSettings, 
        int markerIndex = -1)
    {
        // "Paint" is loaded after the book's own scenes, all additive, so they stack on the
        // current scene.
        var sceneNameList = this.ImageTargetSceneNames.ToList();
        sceneNameList.Add("Paint");
        preloaderSceneSettings.SceneNames = sceneNameList.ToArray();
        preloaderSceneSettings.IsAdditiveLoading = true;

        GameObject.FindObjectOfType<CRMainMenu>().IsVisible = false;
        var soundManager = GameObject.FindObjectOfType<CRSoundManager>();

        soundManager.PlayLoadingAmbient();
        
        preloader.Play();
        preloader.LoadScenes();
        // Order of the steps: the preloader time runs out, then the paint setup completes, then a
        // fade; at the fade peak the book is passed to the paint interface.
        preloader.OnDurationTimeLeftCallback = delegate
        {
            var preloaderBookScenesExtension = GameObject.FindObjectOfType<CRPreloaderBookScenesExtension>();
            preloaderBookScenesExtension.OnInitializationComplete = delegate
            {
                var screenFadeEffect = GameObject.FindObjectOfType<CRScreenFadeEffect>();
                screenFadeEffect.OnFadeGetHigh = delegate
                {
                    soundManager.PlayPaintAmbient();
                    preloader.Stop();

                    GameObject.FindObjectOfType<CRMainMenu>().IsVisible = true;

                    var paint = GameObject.FindObjectOfType<CRPaintInterface>();
                    paint.AssignBook(this);
                    // A marker index opens that marker directly; -1 shows the whole marker gallery
                    // instead.
                    if (markerIndex >= 0)
                    {
                        paint.HideMarkerGallerey();
                        paint.AssignGallereyItem(GameObject.FindObjectOfType<CRMarkerGallerey>().GetItem(markerIndex));
                    }
                    else
                    {
                        paint.ShowMarkerGallerey(null);
                    }
                };
                screenFadeEffect.Fade(); 
            };
            // Called after the callback is set, so completion reaches the handler assigned above.
            preloaderBookScenesExtension.DelayPreloaderForPaintInitializationComplete();
        };
    }

    #endregion
}
