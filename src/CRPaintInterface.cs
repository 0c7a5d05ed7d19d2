/*
 * Runs the painting screen. Start wires up the child controls, then on each left-click Update
 * ray-casts from this object's camera and sends the hit to pencil selection, the eraser toggle,
 * clear confirmation, zoom, the gallery, or the 3D scene. Most button actions run only when the
 * button's touch animation completes, through a callback assigned at click time. The shared
 * paintCanvasPosition is reset by zoom, shifted by the two pan scrolls and pushed to the paint
 * component after each change. Entering and leaving game mode pick the marker model whose gallery
 * index matches selectedGallereyItem, which AssignGallereyItem sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CRPaintInterface : MonoBehaviour
{
    private CRPreloader preloader;
    private CRLocalSettings localSettings;
    private CRSoundManager soundManager;
    private CRMarkerGallerey markerGallerey;
    private CRMarkerGallereyItem selectedGallereyItem;
    private CRPaintClearConfirm paintClearConfirm;
    private CRPaint paint;
    /// <summary>
    /// Canvas offset kept between scroll callbacks, so a horizontal scroll keeps the current y and
    /// a vertical scroll keeps x. Each component is the scroll value minus 0.5, so centered thumbs
    /// give (0, 0).
    /// </summary>
    private Vector2 paintCanvasPosition;
    private List<CRPaintPencil> pencilList;
    private GameObject pencilSelection;
    private CRButton gallereyButton;
    private CRButton eraserButton;
    private CRTwoSideControl eraserButtonRotationControl;
    private CRButton clearButton;
    private CRButton runSceneButton;
    private CRVerticalScroll brushSizeScroll;
    private CRVerticalScroll moveVerticalScroll;
    private CRHorizontalScroll moveHorizontalScroll;
    private CRButton zoomInButton;
    private CRButton zoomOutButton;
    /// <summary>
    /// Brush modulation read from paint in Start before anything changes it. It is restored
    /// whenever a pencil is picked, because the eraser sets modulation to 1.
    /// </summary>
    private float defaultBrushModulation;
    private CRBook book;
    private CRMainMenu mainMenu;
    /// <summary>
    /// True from EnterGameMode until the model's fade-out finishes in ExitGameMode. Update ignores
    /// clicks while it is set.
    /// </summary>
    private bool isGameMode;

    /// <summary>
    /// markerGallerey is resolved here rather than in Start, so AssignBook can use it even if it is
    /// called before this component's Start runs.
    /// </summary>
    void Awake()
    {
        preloader = FindObjectOfType<CRPreloader>();
        localSettings = FindObjectOfType<CRLocalSettings>();
        soundManager = FindObjectOfType<CRSoundManager>();
        markerGallerey = GetComponentInChildren<CRMarkerGallerey>();
    }

	void Start()
    {
        // Passing true includes inactive children, so the confirm dialog is found while it is
        // hidden.
        paintClearConfirm = GetComponentsInChildren<CRPaintClearConfirm>(true)[0];
        paint = GetComponentInChildren<CRPaint>();
        // Without the include-inactive flag, only active pencils are collected.
        pencilList = GetComponentsInChildren<CRPaintPencil>().ToList();
        pencilSelection = transform.FindChild("PencilSelection").gameObject;
        // The selection marker stays hidden until it is placed over the first pencil further down.
        pencilSelection.GetComponent<Renderer>().enabled = false;
        gallereyButton = transform.FindChild("PaintGallerey").GetComponent<CRButton>();
        eraserButton = transform.FindChild("PaintEraser").GetComponent<CRButton>();
        eraserButtonRotationControl = eraserButton.GetComponent<CRTwoSideControl>();
        clearButton = transform.FindChild("PaintClear").GetComponent<CRButton>();
        runSceneButton = transform.FindChild("PaintRunScene").GetComponent<CRButton>();
        brushSizeScroll = transform.FindChild("BrushSizeScroll").GetComponent<CRVerticalScroll>();
        // The thumb and the brush size both start at the midpoint, so the slider matches the
        // brush.
        brushSizeScroll.AssignThumbToValue(0.5f);
        paint.LinearBrushSize = 0.5f;
        // The brush-size preview shows only while the slider is being dragged.
        brushSizeScroll.OnBeginScroll = new System.Action(() =>
            {
                paint.ShowBrushSize();
            });
        brushSizeScroll.OnEndScroll = new System.Action(() =>
            {
                paint.HideBrushSize();
            });
        brushSizeScroll.OnScroll = new System.Action<float>(OnBrushSizeScroll);
        moveHorizontalScroll = transform.FindChild("MoveHorizontalScroll").GetComponent<CRHorizontalScroll>();
        // The pan scrolls start inactive, like the zoom-out button. Only zoom-in turns them on.
        moveHorizontalScroll.IsActive = false;
        moveHorizontalScroll.OnScroll = new System.Action<float>(OnMoveHorizontalScroll);
        moveVerticalScroll = transform.FindChild("MoveVerticalScroll").GetComponent<CRVerticalScroll>();
        moveVerticalScroll.IsActive = false;
        moveVerticalScroll.OnScroll = new System.Action<float>(OnMoveVerticalScroll);
        zoomInButton = transform.FindChild("ZoomIn").GetComponent<CRButton>();
        zoomOutButton = transform.FindChild("ZoomOut").GetComponent<CRButton>();
        zoomOutButton.IsActive = false;
        // The pencil flagged IsFirst supplies the starting brush color and selection position.
        CRPaintPencil firstPencil =  pencilList.Find(x => x.IsFirst);
        firstPencil.IsActive = true;
        defaultBrushModulation = paint.BrushModulation;
        paint.BrushColor = firstPencil.Color;
        pencilSelection.GetComponent<Renderer>().enabled = true;
        pencilSelection.transform.position = firstPencil.transform.position;
        // Shifts the marker 0.01 along its local z, so it does not sit at exactly the pencil's
        // depth.
        pencilSelection.transform.Translate(0f, 0f, 0.01f);
        // Pins the side controls to the right screen edge. The brush slider uses a larger offset
        // (0.1065 against 0.065).
        CRUtils.MagnetizeToScreenRightBorder(GetComponent<Camera>(), gallereyButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenRightBorder(GetComponent<Camera>(), eraserButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenRightBorder(GetComponent<Camera>(), clearButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenRightBorder(GetComponent<Camera>(), runSceneButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenRightBorder(GetComponent<Camera>(), brushSizeScroll.gameObject, 0.1065f);
        mainMenu = FindObjectOfType<CRMainMenu>();
	}

    void Update()
    {
        // Only the frame in which the left button goes down counts, so holding or dragging does
        // not repeat an action.
        if (Input.GetMouseButtonDown(0))
        {
            if (isGameMode)
            {
                // do nothing...
                return;
            }

            RaycastHit hit;
            Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

            // The ray length is the camera's clip range, far minus near.
            if (Physics.Raycast(ray, out hit, GetComponent<Camera>().farClipPlane - GetComponent<Camera>().nearClipPlane))
            {
                CRButton hitButton = hit.collider.GetComponent<CRButton>();

                // Run-scene is checked before the pencil and button chain. Its callback decides
                // when the animation ends whether to enter or leave game mode.
                if (hitButton != null && hitButton == runSceneButton)
                {
                    hitButton.DoTouchAnimation();
                    hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                        {
                            if (isGameMode)
                            {
                                ExitGameMode();
                            }
                            else
                            {
                                // The texture always goes to EnterGameMode, but it is saved only
                                // when the canvas was modified.
                                Texture2D paintedTexture = paint.GetPaintedTexture();

                                if (paint.CanvasWasModified)
                                {
                                    CRUtils.SaveImageToApplicationData(paintedTexture);
                                }

                                EnterGameMode(paintedTexture);
                            }
                        });
                }

                // currentPencil is reused below. If a pencil or the eraser-restore branch leaves
                // it non-null, the eraser control is closed at the end of this handler.
                CRPaintPencil currentPencil = hit.collider.GetComponent<CRPaintPencil>();

                // Clicking the pencil that is already active changes nothing here, but it still
                // closes an open eraser control further down.
                if (currentPencil != null && !currentPencil.IsActive)
                {
                    currentPencil.IsActive = true;
                    // Lowering every other pencil keeps only one pencil raised at a time.
                    pencilList.ForEach(x => { if (x != currentPencil) x.IsActive = false; });
                    paint.BrushModulation = defaultBrushModulation;
                    paint.BrushColor = currentPencil.Color;
                    pencilSelection.GetComponent<Renderer>().enabled = true;
                    pencilSelection.transform.position = currentPencil.transform.position;
                    pencilSelection.transform.Translate(0f, 0f, 0.01f);
                }
                else if (hitButton != null)
                {
                    if (hitButton == gallereyButton)
                    {
                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                // An unmodified canvas opens the gallery with null instead of a
                                // fresh texture.
                                if (paint.CanvasWasModified)
                                {
                                    Texture2D paintedTexture = paint.GetPaintedTexture();
                                    CRUtils.SaveImageToApplicationData(paintedTexture);
                                    ShowMarkerGallerey(paintedTexture);
                                }
                                else
                                {
                                    ShowMarkerGallerey(null);
                                }
                            });
                    }
                    else if (hitButton == clearButton)
                    {
                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                paintClearConfirm.Show();
                            });
                    }
                    else if (hitButton == eraserButton && !eraserButtonRotationControl.IsOpened)
                    {
                        paint.BrushModulation = 1f;
                        paint.BrushColor = new Color(1f, 1f, 1f);
                        pencilList.ForEach(x => { x.IsActive = false; });
                        pencilSelection.GetComponent<Renderer>().enabled = false;
                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                eraserButtonRotationControl.Open();
                            });
                    }
                    else if (hitButton == eraserButton && eraserButtonRotationControl.IsOpened)
                    {
                        // The pencil to bring back is chosen in this order: one marked IsDefault,
                        // then one marked IsFirst, then the first pencil in the list.
                        currentPencil = pencilList.Find(x => x.IsDefault);

                        if (currentPencil == null)
                        {
                            currentPencil = pencilList.Find(x => x.IsFirst);

                            if (currentPencil == null)
                            {
                                currentPencil = pencilList[0];
                            }
                        }

                        currentPencil.IsActive = true;
                        paint.BrushModulation = defaultBrushModulation;
                        paint.BrushColor = currentPencil.Color;
                        pencilSelection.GetComponent<Renderer>().enabled = true;
                        pencilSelection.transform.position = currentPencil.transform.position;
                        pencilSelection.transform.Translate(0f, 0f, 0.01f);

                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                eraserButtonRotationControl.Close();
                            });
                    }
                    else if (hitButton == paintClearConfirm.OkButton)
                    {
                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                paint.Clear();
                                paintClearConfirm.Hide();
                            });
                    }
                    else if (hitButton == paintClearConfirm.CancelButton)
                    {
                        hitButton.DoTouchAnimation();
                        hitButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                paintClearConfirm.Hide();
                            });
                    }
                    else if (hitButton == zoomInButton)
                    {
                        zoomInButton.DoTouchAnimation();
                        zoomInButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                // Zoom-in doubles the scale, keeps the current canvas position,
                                // and recenters both pan thumbs at 0.5.
                                paint.CanvasScale = 2f;
                                paintCanvasPosition = paint.CanvasPosition;
                                zoomInButton.IsActive = false;
                                zoomOutButton.IsActive = true;
                                moveVerticalScroll.IsActive = true;
                                moveHorizontalScroll.IsActive = true;
                                moveHorizontalScroll.AssignThumbToValue(0.5f);
                                moveVerticalScroll.AssignThumbToValue(0.5f);
                            });
                    }
                    else if (hitButton == zoomOutButton)
                    {
                        zoomOutButton.DoTouchAnimation();
                        zoomOutButton.OnTouchAnimationComplete = new System.Action<CRButton>((CRButton targetButton) =>
                            {
                                // Zoom-out puts scale and position back to their defaults and
                                // turns off panning. ExitGameMode repeats these steps.
                                paint.CanvasScale = 1f;
                                paintCanvasPosition = Vector2.zero;
                                paint.CanvasPosition = paintCanvasPosition;
                                zoomInButton.IsActive = true;
                                zoomOutButton.IsActive = false;
                                moveVerticalScroll.IsActive = false;
                                moveHorizontalScroll.IsActive = false;
                            });
                    }
                }

                // Picking a pencil, or bringing one back from the eraser, folds the eraser control
                // back if it is open.
                if (currentPencil != null && eraserButtonRotationControl.IsOpened)
                {
                    eraserButtonRotationControl.Close();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the book and fills the gallery previews from it.
    /// </summary>
    public void AssignBook(CRBook book)
    {
        this.book = book;
        markerGallerey.FillImagePreviews(book);
    }

    /// <summary>
    /// Loads the item's original and painted textures into the canvas. The item is kept so that
    /// game mode can find the matching marker model.
    /// </summary>
    public void AssignGallereyItem(CRMarkerGallereyItem gallereyItem)
    {
        selectedGallereyItem = gallereyItem;
        paint.AssignTexture(gallereyItem.OriginalMarkerTexture, gallereyItem.PaintedMarkerTexture);
    }

    /// <summary>
    /// Disables this component and the paint component, so Update stops handling clicks while the
    /// gallery is open. HideMarkerGallerey reverses each step.
    /// </summary>
    public void ShowMarkerGallerey(Texture2D markerTextureToUpdate = null)
    {
        enabled = false;
        paint.enabled = false;
        markerGallerey.Show(markerTextureToUpdate);
        runSceneButton.gameObject.SetActive(false);
        gallereyButton.IsActive = false;
        // The main menu's forward button is active only while the gallery is shown.
        FindObjectOfType<CRMainMenu>().ForwardButton.IsActive = true;
    }

    public void HideMarkerGallerey()
    {
        enabled = true;
        paint.enabled = true;
        markerGallerey.Hide();
        gallereyButton.IsActive = true;
        runSceneButton.gameObject.SetActive(true);
        FindObjectOfType<CRMainMenu>().ForwardButton.IsActive = false;
    }

    public bool IsGameMode
    {
        get { return isGameMode; }
    }

    /// <summary>
    /// Finds the marker model by the gallery index of the selected item. It fades the model in with
    /// the painted texture and disables painting and the main menu.
    /// </summary>
    public void EnterGameMode(Texture2D paintedTexture)
    {
        List<CRMarkerModel> allMarkerModels = FindObjectsOfType<CRMarkerModel>().ToList();
        CRMarkerModel markerModel = allMarkerModels.Find(x => x.IndexInGallerey == markerGallerey.GetItemIndex(selectedGallereyItem));
        CRNoiseFade markerModelFade = markerModel.GetComponent<CRNoiseFade>();
        isGameMode = true;
        markerModel.Enable(paintedTexture);
        markerModelFade.Show();
        paint.IsEnabled = false;
        mainMenu.IsEnabled = false;

        if (markerModel.IdleMusic != null)
        {
            soundManager.PlayMusic(markerModel.IdleMusic);
        }

        // Touch tolerance comes from local settings when they exist; otherwise the model and its
        // action handler keep their own values.
        if (localSettings != null)
        {
            markerModel.TouchEpsilon = localSettings.SceneTouchEpsilon;
            markerModel.GetComponentInChildren<CRActionHandler>().TouchEpsilon = localSettings.SceneTouchEpsilon;
        }
    }

    /// <summary>
    /// The fade-out starts at once, but isGameMode stays true and the model stays enabled until
    /// OnHideComplete fires. Painting and the menu come back immediately.
    /// </summary>
    public void ExitGameMode()
    {
        List<CRMarkerModel> allMarkerModels = FindObjectsOfType<CRMarkerModel>().ToList();
        CRMarkerModel markerModel = allMarkerModels.Find(x => x.IndexInGallerey == markerGallerey.GetItemIndex(selectedGallereyItem));
        CRNoiseFade markerModelFade = markerModel.GetComponent<CRNoiseFade>();
        markerModelFade.Hide();
        markerModelFade.OnHideComplete = new System.Action(() =>
            {
                isGameMode = false;
                markerModel.Disable();
            });
        paint.IsEnabled = true;
        mainMenu.IsEnabled = true;
        soundManager.PlayPaintAmbient();

        // An active zoom-out button means the canvas is zoomed, so the view returns to scale 1
        // before painting resumes.
        if (zoomOutButton.IsActive)
        {
            paint.CanvasScale = 1f;
            paintCanvasPosition = Vector2.zero;
            paint.CanvasPosition = paintCanvasPosition;
            zoomInButton.IsActive = true;
            zoomOutButton.IsActive = false;
            moveVerticalScroll.IsActive = false;
            moveHorizontalScroll.IsActive = false;
        }
    }

    /// <summary>
    /// The slider value maps straight to linear brush size; Start sets both to 0.5.
    /// </summary>
    private void OnBrushSizeScroll(float value)
    {
        paint.LinearBrushSize = value;
    }

    private void OnMoveHorizontalScroll(float value)
    {
        // For example, a thumb at 0.75 gives x = 0.25, and a thumb at 0.5 centers the canvas.
        paintCanvasPosition.x = value - 0.5f;
        paint.CanvasPosition = paintCanvasPosition;
    }

    private void OnMoveVerticalScroll(float value)
    {
        paintCanvasPosition.y = value - 0.5f;
        paint.CanvasPosition = paintCanvasPosition;
    }
}
