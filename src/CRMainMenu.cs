/*
 * Runs an overlay menu that its own orthographic camera draws on layer 24. Awake finds the child
 * buttons, builds that camera and moves every child collider and renderer onto the layer. It also
 * hides the renderers until IsVisible turns them on. Update raycasts mouse presses against the
 * layer and runs each button's action after its touch animation. Show and Hide slide the container
 * between closed and open positions and rotate the main button to match, while Show saves the
 * forward button's state and Hide restores it. RestorePurchases runs the restore flow through the
 * in-app purchase component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class CRMainMenu : MonoBehaviour 
{
    public string BookMenuSceneName = "App_book_menu";

    /// <summary>
    /// isVisible mirrors whether the menu renderers are switched on, isShow is whether the panel is
    /// open or opening, and isEnabled gates all input in Update.
    /// </summary>
    private bool isVisible = false;
    private bool isEnabled = false; 
    private bool isShow = false;

    /// <summary>
    /// Slides the container; its IsPlaying blocks Show and Hide while a slide runs.
    /// </summary>
    private CRAutoMotion containerAutoMotion;

    private List<Renderer> rendererList;
    private List<Collider> colliderList;

    private Transform container;
    private Transform background;

    /// <summary>
    /// Container local positions, filled in Awake and shared by Show, Hide, Update and
    /// OpenInterpolationTerm.
    /// </summary>
    private Vector3 closePosition;
    private Vector3 openPosition;

    /// <summary>
    /// Cached main button angles; only x changes, following how far the panel has moved.
    /// </summary>
    private Vector3 mainMenuButtonEulerAngles;

    private CRButton mainMenuButton;
    private CRButton bookMenuButton;
    private CRButton musicButton;
    private CRButton soundButton;
    public CRButton BackButton;
    private CRButton appStoreButton;
    /// <summary>
    /// Every two-sided control under the menu, collected so Hide can close any that are left open.
    /// </summary>
    private List<CRTwoSideControl> funnyFaceList;
    private CRPreloader preloader;
    private CRSoundManager soundManager;
    public CRButton ForwardButton;

	[SerializeField]
    private Text restoreTranscationText;
    [SerializeField]
    private Button restoreTranscationButton;
    [SerializeField]
    private GameObject restoreTranscationLoading;

    /// <summary>
    /// Forward button state saved by Show so that Hide can restore it.
    /// </summary>
    private bool prevForwardButtonState;

    public void RestorePurchases() 
    {
        // The work runs inside the callback given to UIParentControl.Create. Update ignores menu
        // taps while UIParentControl.Instance is set.
        UIParentControl.Create(() => 
        {
            CRInAppPurchase inAppPurchase = FindObjectOfType<CRInAppPurchase>();

            if (inAppPurchase != null) {
                // Shows the spinner and locks the button until OnRestorePurchasesFinished reports;
                // with no purchase component nothing changes.
                restoreTranscationLoading.gameObject.SetActive(true);
                restoreTranscationButton.interactable = false;
                restoreTranscationText.text = string.Empty;

                inAppPurchase.RestorePurshases(OnRestorePurchasesFinished);
            }
        });
    }

    /// <summary>
    /// On success the button is rewired to close the menu and left interactable; on failure it
    /// reopens for a retry.
    /// </summary>
    public void OnRestorePurchasesFinished(bool status) 
    {
        // The spinner is hidden on both outcomes before the text is updated.
        restoreTranscationLoading.gameObject.SetActive(false);

        if (status) {
            restoreTranscationText.text = "Ok";
            restoreTranscationButton.onClick.RemoveAllListeners();
            restoreTranscationButton.onClick.AddListener(() => {
				Hide();
            });
            restoreTranscationButton.interactable = true;
        }
        else {
            restoreTranscationText.text = "Try again?";
            restoreTranscationButton.interactable = true;
        }
    }

    private void Awake()
    {
        // Children are looked up by exact name, so a missing child makes the lookups after it
        // throw.
        container = transform.FindChild("Container");
        background = container.FindChild("Background");

        mainMenuButton = transform.FindChild("MainMenuButton").GetComponent<CRButton>();
        bookMenuButton = container.FindChild("BookMenuButton").GetComponent<CRButton>();
        ForwardButton = transform.FindChild("ForwardButton").GetComponent<CRButton>();
        musicButton = container.FindChild("MusicButton").GetComponent<CRButton>();
        soundButton = container.FindChild("SoundButton").GetComponent<CRButton>();
        appStoreButton = container.FindChild("AppStoreButton").GetComponent<CRButton>();
        // Searches the whole menu hierarchy, not only the container.
        funnyFaceList = GetComponentsInChildren<CRTwoSideControl>().ToList();

        containerAutoMotion = container.GetComponent<CRAutoMotion>();

        preloader = GameObject.FindObjectOfType<CRPreloader>();

        mainMenuButtonEulerAngles = mainMenuButton.transform.localEulerAngles;

        // The forward button starts inactive; Show and Hide only save and restore whatever state
        // other code gives it.
        ForwardButton.IsActive = false;

        // The menu camera draws only layer 24 on top of earlier cameras (depth 1, no clearing). An
        // orthographic size of 1 makes the view 2 units high.
        Camera camera = gameObject.AddComponent<Camera>();
        camera.transform.parent = transform;
        camera.cullingMask = 1 << 24;
        camera.depth = 1f;
        camera.clearFlags = CameraClearFlags.Nothing;
        camera.orthographic = true;
        camera.orthographicSize = 1f;
        // The aspect is fixed from the screen size once, in Awake.
        camera.aspect = (float)Screen.width / Screen.height;
        camera.nearClipPlane = 0.01f;
        camera.farClipPlane = 10f;

        mainMenuButton.gameObject.layer = 24;

        colliderList = GetComponentsInChildren<Collider>().ToList();
        // Colliders on layer 24 are the only ones the raycast in Update can hit.
        colliderList.ForEach((x) => {
            x.gameObject.layer = 24;
        });

        rendererList = GetComponentsInChildren<Renderer>().ToList();
        rendererList.ForEach((x) => {
            x.gameObject.layer = 24;
            // Deactivating renderer objects keeps the menu hidden until IsVisible is set to true.
            x.gameObject.SetActive(false);
        });

        // Closed sits the background's y scale above open. For example, a scale of 2 gives closed
        // (0, 2, z) and open (0, 0, z).
        closePosition = new Vector3(0f, background.localScale.y, container.localPosition.z);
        openPosition = new Vector3(0f, 0f, container.localPosition.z);

        CRUtils.MagnetizeToScreenLeftBorder(camera, mainMenuButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenLeftBorder(camera, bookMenuButton.gameObject, 0.1875f);

        CRUtils.MagnetizeToScreenRightBorder(camera, ForwardButton.gameObject, 0.065f);
        CRUtils.MagnetizeToScreenRightBorder(camera, musicButton.gameObject, 0.1875f);
        CRUtils.MagnetizeToScreenRightBorder(camera, soundButton.gameObject, 0.065f);

        soundManager = GameObject.FindObjectOfType<CRSoundManager>();

        restoreTranscationText.text = "Restore Purchases";
        restoreTranscationButton.interactable = true;

        // Input handling in Update starts only after Awake has found every reference.
        isEnabled = true;
    }

    private void Start()
    {
        transform.localScale = Vector3.one;
        // Starts at the closed position, matching isShow being false.
        container.localPosition = new Vector3(0f, background.localScale.y, container.localPosition.z);

        // Every other camera stops drawing layer 24, but only cameras that exist at Start are
        // changed.
        List<Camera> cameraList = GameObject.FindObjectsOfType<Camera>().ToList();
        cameraList.ForEach((x) => {
            if (x != GetComponent<Camera>()) {
                // Layer 24 is drawn by the menu's own camera only.
                x.cullingMask &= ~(1 << 24);
            }
        });
    }

    /// <summary>
    /// Closes the first open layer it finds, in this order: bookmark preview, paint clear confirm,
    /// paint game mode; each also hides the menu. With none of these open, a books menu in the
    /// scene only hides the menu, and otherwise the book menu scene is loaded through the
    /// preloader.
    /// </summary>
    public void BookMenu() 
    {
        CRBookMarkerPreview bookMarkerPreview = GameObject.FindObjectOfType<CRBookMarkerPreview>();

        if (bookMarkerPreview != null && bookMarkerPreview.IsShowed) {
            bookMarkerPreview.Hide();
            Hide();
        }
        else {
            CRPaintClearConfirm paintClearConfirm = GameObject.FindObjectOfType<CRPaintClearConfirm>();

            if (paintClearConfirm != null && paintClearConfirm.IsShowed) {
                paintClearConfirm.Hide();
                Hide();
            }
            else {
                CRPaintInterface paintInterface = GameObject.FindObjectOfType<CRPaintInterface>();

                if (paintInterface != null && paintInterface.IsGameMode) {
                    paintInterface.ExitGameMode();
                    Hide();
                }
                else {
                    CRBooksMenu booksMenu = GameObject.FindObjectOfType<CRBooksMenu>();

                    if (booksMenu == null) {
                        CRPreloaderSceneSettings preloaderSceneSettings = GameObject.FindObjectOfType<CRPreloaderSceneSettings>();
                        if (preloaderSceneSettings == null) {
                            preloaderSceneSettings = new GameObject("CRPreloaderSceneSettings", typeof(CRPreloaderSceneSettings)).GetComponent<CRPreloaderSceneSettings>();
                        }

                        // A non-additive load replaces the current scene with the single book menu
                        // scene.
                        preloaderSceneSettings.IsAdditiveLoading = false;

                        preloaderSceneSettings.SceneNames = new string[] {
                            BookMenuSceneName
                        };

                        soundManager.PlayLoadingAmbient();

                        preloader.Play();
                        preloader.LoadScenes();
                        // The callback is assigned after LoadScenes is called. When it fires, the
                        // screen fades, and when the fade reports OnFadeGetHigh the book menu
                        // music starts, the preloader stops and a CRMainMenu found at that moment
                        // is made visible.
                        preloader.OnDurationTimeLeftCallback = () => {
                            CRScreenFadeEffect screenFadeEffect = GameObject.FindObjectOfType<CRScreenFadeEffect>();

                            screenFadeEffect.OnFadeGetHigh = () => {
                                soundManager.PlayBookMenuAmbient();

                                preloader.Stop();

                                GameObject.FindObjectOfType<CRMainMenu>().IsVisible = true;
                            };
                            screenFadeEffect.Fade();
                        };
                    }
                    else {
                        Hide();
                    }
                }
            }
        }
    }

    private void Update()
    {
        if (!isEnabled) {
            return;
        }

        if (containerAutoMotion.IsPlaying) {
            // Button x rotation follows the slide, from 0 when closed to 180 when open. For
            // example, closed y 2, open y 0 and current y 0.5 give (2 - 0.5) / 2 * 180 = 135
            // degrees.
            mainMenuButtonEulerAngles.x = (closePosition.y - containerAutoMotion.transform.localPosition.y) / (closePosition.y - openPosition.y) * 180f;
            mainMenuButton.transform.localEulerAngles = mainMenuButtonEulerAngles;
        }

        RaycastHit hit;

        // A press counts only with no UIParentControl instance and a hit on layer 24 within the
        // camera's clip range.
        if (Input.GetMouseButtonDown(0) && UIParentControl.Instance == null && Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, GetComponent<Camera>().farClipPlane - GetComponent<Camera>().nearClipPlane, 1 << 24)) {
            CRButton button = hit.collider.transform.GetComponent<CRButton>();

            if (button != null) {
                if (button == mainMenuButton) {
                    button.DoTouchAnimation();
                    // Each action is handed to OnTouchAnimationComplete rather than run at once.
                    button.OnTouchAnimationComplete = (targetButton) => {
                        if (isShow) {
                            Hide();
                        }
                        else {
                            Show();
                        }
                    };
                }
                else if (button == ForwardButton) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        BookMenu();
                    };
                }

                // The main and forward buttons work with the panel closed; all other buttons are
                // ignored until it is shown.
                if (!isShow) {
                    return;
                }

                if (button == bookMenuButton) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        BookMenu();
                    };
                }
                else if (button == musicButton) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        CRAutoRotation autoRotation = targetButton.GetComponent<CRAutoRotation>();
                        // The toggle flips 180 degrees, matching the angles Show sets from the
                        // settings; a tap while it still turns changes nothing.
                        if (autoRotation.IsPlaying) {
                            return;
                        }

                        CRGlobalSettings.IsMusicEnabled = !CRGlobalSettings.IsMusicEnabled;

                        CRGlobalSettings.SaveSettings();

                        autoRotation.Play(targetButton.transform.localEulerAngles, new Vector3(targetButton.transform.localEulerAngles.x + 180f, targetButton.transform.localEulerAngles.y, targetButton.transform.localEulerAngles.z));

                        if (CRGlobalSettings.IsMusicEnabled) {
                            soundManager.IsMusicEnabled = true;

                            // Music restarts with the ambient for the current screen, checking the
                            // books menu first and then paint; elsewhere only the flag is set and
                            // nothing plays.
                            if (GameObject.FindObjectOfType<CRBooksMenu>() != null) {
                                soundManager.PlayBookMenuAmbient();
                            }
                            else if (GameObject.FindObjectOfType<CRPaintInterface>() != null) {
                                soundManager.PlayPaintAmbient();
                            }
                        }
                        else {
                            soundManager.IsMusicEnabled = false;
                            soundManager.StopMusic();
                        }
                    };
                }
                else if (button == soundButton) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        CRAutoRotation autoRotation = targetButton.GetComponent<CRAutoRotation>();
                        if (autoRotation.IsPlaying) {
                            return;
                        }

                        CRGlobalSettings.IsSoundEnabled = !CRGlobalSettings.IsSoundEnabled;

                        CRGlobalSettings.SaveSettings();

                        autoRotation.Play(targetButton.transform.localEulerAngles, new Vector3(targetButton.transform.localEulerAngles.x + 180f, targetButton.transform.localEulerAngles.y, targetButton.transform.localEulerAngles.z));
                        
                        // The sound manager takes the saved setting directly, with no restart
                        // needed.
                        soundManager.IsSoundEnabled = CRGlobalSettings.IsSoundEnabled;
                    };
                }
                else if (button.GetComponent<CRWebLinker>() != null) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        CRWebLinker webLinker = targetButton.GetComponent<CRWebLinker>();

                        webLinker.GotoUrl(null);
                    };
                }
                else if (button.GetComponent<CRTwoSideControl>() != null) {
                    button.DoTouchAnimation();
                    button.OnTouchAnimationComplete = (targetButton) => {
                        CRTwoSideControl twoSideControl = targetButton.GetComponent<CRTwoSideControl>();

                        if (twoSideControl.IsOpened) {
                            twoSideControl.Close();
                        }
                        else {
                            twoSideControl.Open();
                        }
                    };
                }
                else if (button == appStoreButton)   {
                    // The app store button only animates; no action is attached here.
                    button.DoTouchAnimation();
                }
            }
            else {
                // A tap on a collider whose object shares the background's name closes the menu.
                if (hit.collider.gameObject.name == background.name) {
                    Hide();
                }
            }
        }
    }

    // Getter/setters

    public bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    public bool IsPlaying
    {
        get
        {
            return containerAutoMotion.IsPlaying;
        }
    }

    public float OpenInterpolationTerm
    {
        get
        {
            // Gives 0 when closed and 1 when open. For example, closed y 2, open y 0 and current y
            // 0.5 give |0.5 - 2| / |0 - 2| = 0.75.
            return Mathf.Abs(containerAutoMotion.transform.localPosition.y - closePosition.y) / Mathf.Abs(openPosition.y - closePosition.y);
        }
    }

    public bool IsVisible
    {
        get
        {
            return isVisible;
        }
        // Turns the objects of all menu renderers on or off with the value.
        set
        {
            isVisible = value;
            rendererList.ForEach((x) => {
                x.gameObject.SetActive(value);
            });
        }
    }

    public bool IsEnabled 
    {
        get
        {
            return isEnabled;
        }
        set 
        {
            isEnabled = value;
        }
    }

    public void Show()
    {
        // Ignored while a slide runs or the menu is already shown, so repeated taps during a slide
        // do nothing.
        if (containerAutoMotion.IsPlaying || isShow) {
            return;
        }

        isShow = true;
        containerAutoMotion.Play(closePosition, openPosition);
        // After Update's step-by-step tracking, the completion callback sets the rotation to
        // exactly 180.
        containerAutoMotion.OnMotionComplete = () => {
            mainMenuButtonEulerAngles.x = 180f;
            mainMenuButton.transform.localEulerAngles = mainMenuButtonEulerAngles;
        };

        // Inside the books menu, the book menu button appears only while a bookmark preview is
        // shown; elsewhere it is always shown.
        bool isBookMenuButtonVisible = true;
        CRBooksMenu booksMenu = GameObject.FindObjectOfType<CRBooksMenu>();
        CRBookMarkerPreview bookMarkerPreview = GameObject.FindObjectOfType<CRBookMarkerPreview>();
        if (booksMenu != null) {
            if (bookMarkerPreview == null || !bookMarkerPreview.IsShowed) {
                isBookMenuButtonVisible = false;
            }
        }
        bookMenuButton.gameObject.SetActive(isBookMenuButtonVisible);

        // Toggles face 0 degrees when on and 180 when off, matching the 180-degree flips that taps
        // apply.
        musicButton.transform.localEulerAngles = new Vector3(CRGlobalSettings.IsMusicEnabled ? 0f : 180f, 0f, 0f);
        soundButton.transform.localEulerAngles = new Vector3(CRGlobalSettings.IsSoundEnabled ? 0f : 180f, 0f, 0f);

        // The forward button is switched off while the menu is open, and Hide brings its earlier
        // state back.
        prevForwardButtonState = ForwardButton.IsActive;
        ForwardButton.IsActive = false;
    }

    public void Hide()
    {
        if (containerAutoMotion.IsPlaying || !isShow) {
            return;
        }

        isShow = false;
        
        // Open two-sided controls are closed before the panel slides away.
        funnyFaceList.ForEach((x) => {
            if (x.IsOpened) {
                x.Close();
            }
        });

        containerAutoMotion.Play(openPosition, closePosition);
        containerAutoMotion.OnMotionComplete = () => {
            // Sets the rotation to exactly 0 once the closing slide completes.
            mainMenuButtonEulerAngles.x = 0f;
            mainMenuButton.transform.localEulerAngles = mainMenuButtonEulerAngles;
        };

        ForwardButton.IsActive = prevForwardButtonState;
    }
}
