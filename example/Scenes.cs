// The host's part: on the engine these scenes and prefabs are the engine's files; here each is built
// in code under the name the scripts load, with what the scripts look up in it. Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the start scene, "App_book_menu", "Paint", the page scenes and the prefabs, and registers
/// them with the player.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Name under which BuildStart is registered in Register; the other scene names are passed as
    /// literals there.
    /// </summary>
    public const string StartScene = "Start";

    /// <summary>
    /// The books of the shelf: the first is free, the second is for sale.
    /// </summary>
    public static readonly string[][] BookPages =
    {
        new[] { "Book1Page1", "Book1Page2" },
        new[] { "Book2Page1", "Book2Page2" }
    };

    /// <summary>
    /// Set in BuildBookMenu as the AppleIdentifier of every book after the first; with the two
    /// books above, only the second book gets it.
    /// </summary>
    public const string ForSaleIdentifier = "com.example.book2";

    /// <summary>
    /// Clip cache keyed by name. Every call with the same name returns one shared AudioClip, across
    /// all built scenes, and entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Page cache keyed by name, so the book menu's marker previews and any other caller of Page
    /// with the same name get the same Texture2D.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> pages = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Only hands builder delegates to the player; no scene or prefab is built here, each builder
    /// runs when the player asks for that name.
    /// </summary>
    public static void Register()
    {
        Player.RegisterScene(StartScene, BuildStart);
        Player.RegisterScene("App_book_menu", BuildBookMenu);
        Player.RegisterScene("Paint", BuildPaint);
        // Page scenes take their names from BookPages. The index passed on is the page's position
        // within its own book, so Book1Page1 and Book2Page1 both get 0.
        for (int book = 0; book < BookPages.Length; book++)
        {
            for (int page = 0; page < BookPages[book].Length; page++)
            {
                // A C# for variable is one variable shared by all iterations, so a lambda
                // capturing page directly would see its final value (2) when it runs; this
                // per-iteration copy keeps each scene's own index.
                int index = page;
                string sceneName = BookPages[book][page];
                Player.RegisterScene(sceneName, () => BuildPage(sceneName, index));
            }
        }

        // Prefabs are registered by path and built on request, each call of the builder returning
        // a fresh root object.
        Player.RegisterPrefab("_prefab/CRMarkerPreviewItem", BuildMarkerPreviewItem);
        Player.RegisterPrefab("_prefab/CRMarkerGallereyItem", BuildMarkerGallereyItem);
    }

    /// <summary>
    /// A named empty clip of a second.
    /// </summary>
    public static AudioClip Clip(string name)
    {
        // The first call creates the clip and later calls return the same one. 44100 samples, 1
        // channel, at 44100 Hz make one second; false means it is not streamed.
        if (!clips.ContainsKey(name))
        {
            clips[name] = AudioClip.Create(name, 44100, 1, 44100, false);
        }

        return clips[name];
    }

    /// <summary>
    /// A page's blank picture: its left half is one region (alpha 1), its right half another
    /// (alpha 0.6).
    /// </summary>
    public static Texture2D Page(string name)
    {
        // Built once per name, then served from the cache.
        if (!pages.ContainsKey(name))
        {
            var texture = new Texture2D(64, 64) { name = name };
            for (int x = 0; x < 64; x++)
            {
                for (int y = 0; y < 64; y++)
                {
                    // Columns 0..31 get alpha 1 and columns 32..63 get alpha 0.6, so x = 31 is in
                    // the left region and x = 32 in the right; colour is white everywhere.
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, x < 32 ? 1f : 0.6f));
                }
            }

            pages[name] = texture;
        }

        return pages[name];
    }

    private static void BuildStart()
    {
        // Make adds each listed component type in order, so this object carries a
        // CRApplicationStart and nothing else.
        Make("CRApplicationStart", null, Vector3.zero, typeof(CRApplicationStart));

        // The sound clips are assigned right after AddComponent, so they are in place before the
        // start scene's objects are used.
        var soundManager = Make("CRSoundManager", null, Vector3.zero).AddComponent<CRSoundManager>();
        soundManager.Intro = Clip("Intro");
        soundManager.LoadingAmbient = Clip("LoadingAmbient");
        soundManager.BookMenuAmbient = Clip("BookMenuAmbient");
        soundManager.PaintAmbient = Clip("PaintAmbient");
        soundManager.ButtonTouch = Clip("ButtonTouch");
        soundManager.FadeTime = 500;
        // Two CRSoundManagerAudioFade children and three plain AudioSource children hang under the
        // sound manager, found by name from its transform.
        Make("Music1", soundManager.transform, Vector3.zero, typeof(CRSoundManagerAudioFade));
        Make("Music2", soundManager.transform, Vector3.zero, typeof(CRSoundManagerAudioFade));
        for (int i = 1; i <= 3; i++)
        {
            Make("Sound" + i, soundManager.transform, Vector3.zero, typeof(AudioSource));
        }

        // Each root built here sits at its own x so the setups keep apart: paint at 100, menu at
        // 200, books at 300, fade at 400, preloader at 500.
        var preloader = Make("CRPreloader", null, new Vector3(500f, 0f, 0f)).AddComponent<CRPreloader>();
        preloader.DurationTime = 500;
        // StartLogo becomes the preloader's StartObject; Loading1 and Loading2 share its place and
        // have no texture set.
        preloader.StartObject = Quad("StartLogo", preloader.transform, new Vector3(0f, 0f, 1f), 1f, "_MainTex", null);
        Quad("Loading1", preloader.transform, new Vector3(0f, 0f, 1f), 1f, "_MainTex", null);
        Quad("Loading2", preloader.transform, new Vector3(0f, 0f, 1f), 1f, "_MainTex", null);

        var fade = Make("CRScreenFadeEffect", null, new Vector3(400f, 0f, 0f)).AddComponent<CRScreenFadeEffect>();
        fade.FadeSpeed = 3f;
        fade.FadePeak = 1.5f;
        // Fully transparent black at first (alpha 0), three units wide so it covers the fade
        // camera's view.
        Quad("Plane", fade.transform, new Vector3(0f, 0f, 1f), 3f, "_Color", new Color(0f, 0f, 0f, 0f));
        Make("Camera", fade.transform, Vector3.zero, typeof(Camera));

        Make("CRLocalSettings", null, Vector3.zero, typeof(CRLocalSettings));
        Make("CRInAppPurchase", null, Vector3.zero, typeof(CRInAppPurchase));
        Make("CRPreloaderBookScenesExtension", null, Vector3.zero, typeof(CRPreloaderBookScenesExtension));
        // The start scene's settings list "App_book_menu" as its only scene name.
        Make("CRPreloaderSceneSettings", null, Vector3.zero).AddComponent<CRPreloaderSceneSettings>().SceneNames = new[] { "App_book_menu" };
    }

    /// <summary>
    /// The pull-down menu of "App_book_menu" and "Paint"; it adds its own camera at its root and
    /// everything of it lies in front of that.
    /// </summary>
    private static void BuildMainMenu()
    {
        // The menu root at x 200 holds its own buttons and a Container that carries the
        // CRAutoMotion.
        var menu = Make("CRMainMenu", null, new Vector3(200f, 0f, 0f));
        var container = Make("Container", menu.transform, new Vector3(0f, 0f, 1f));
        var motion = container.AddComponent<CRAutoMotion>();
        motion.AtLocal = true;
        motion.DelayTime = 0;
        motion.Velocity = 3f;
        motion.Acceleration = 6f;

        // Quad sets a uniform scale of 1; the next line replaces it with 2.8 by 1.2. The
        // BoxCollider lets rays stop on the background.
        var background = Quad("Background", container.transform, new Vector3(0f, 0.6f, 0.1f), 1f, "_Color", Color.white);
        background.transform.localScale = new Vector3(2.8f, 1.2f, 0.1f);
        background.AddComponent<BoxCollider>();
        // These three buttons also spin in local space through CRAutoRotation.
        Button("BookMenuButton", container.transform, new Vector3(0f, 0.5f, 0f), 0.1f).AddComponent<CRAutoRotation>().AtLocal = true;
        Button("MusicButton", container.transform, new Vector3(0f, 0.3f, 0f), 0.1f).AddComponent<CRAutoRotation>().AtLocal = true;
        Button("SoundButton", container.transform, new Vector3(0f, 0.3f, 0f), 0.1f).AddComponent<CRAutoRotation>().AtLocal = true;
        Button("AppStoreButton", container.transform, new Vector3(-0.4f, 0.3f, 0f), 0.1f);
        Button("WebLinkButton", container.transform, new Vector3(-0.1f, 0.3f, 0f), 0.1f).AddComponent<CRWebLinker>().Url = "https://example.org/books";
        Button("FunnyFace", container.transform, new Vector3(0.2f, 0.3f, 0f), 0.1f).AddComponent<CRTwoSideControl>();

        // Parented to the menu root rather than the Container, so whatever moves the Container
        // leaves these two in place.
        Button("MainMenuButton", menu.transform, new Vector3(0f, 0.85f, 0.9f), 0.1f);
        Button("ForwardButton", menu.transform, new Vector3(0f, 0.85f, 0.9f), 0.1f);

        // A Text, a UI Button and an inactive Loading child make up the restore-purchases control.
        var restore = Make("RestorePurchases", container.transform, new Vector3(0f, 0.1f, 0f));
        var text = Make("Text", restore.transform, Vector3.zero).AddComponent<Text>();
        var button = restore.AddComponent<UnityEngine.UI.Button>();
        var loading = Make("Loading", restore.transform, Vector3.zero);
        loading.SetActive(false);

        // CRMainMenu is added only after all its children exist, and the listener and fields are
        // set right after.
        var mainMenu = menu.AddComponent<CRMainMenu>();
        button.onClick.AddListener(mainMenu.RestorePurchases);
        // Field names must match the private fields of CRMainMenu exactly, spelling included;
        // SetField throws if a name is not found.
        SetField(mainMenu, "restoreTranscationText", text);
        SetField(mainMenu, "restoreTranscationButton", button);
        SetField(mainMenu, "restoreTranscationLoading", loading);
    }

    /// <summary>
    /// The pull-down menu is built first, so "App_book_menu" contains both it and the books.
    /// </summary>
    private static void BuildBookMenu()
    {
        BuildMainMenu();
        // Unlike the start scene's copy, this CRPreloaderSceneSettings gets no SceneNames here.
        Make("CRPreloaderSceneSettings", null, Vector3.zero, typeof(CRPreloaderSceneSettings));

        var booksMenu = Make("CRBooksMenu", null, new Vector3(300f, 0f, 0f));
        // An orthographic size of 1 shows two world units from bottom to top.
        Camera camera = booksMenu.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 1f;

        var container = Make("CRBooksContainer", booksMenu.transform, new Vector3(0f, 0.6f, 2f));
        for (int i = 0; i < BookPages.Length; i++)
        {
            // Books stack downwards: Book1 at y 0, Book2 at y -0.5.
            var bookObject = Make("Book" + (i + 1), container.transform, new Vector3(0f, -0.5f * i, 0f));
            Button("ShowButton", bookObject.transform, new Vector3(-0.6f, 0f, 0f), 0.15f);
            Button("HideButton", bookObject.transform, new Vector3(0.6f, 0f, 0f), 0.15f);
            var buy = Make("Buy", bookObject.transform, new Vector3(0.3f, 0f, 0f));
            Button("BuyButton", buy.transform, Vector3.zero, 0.15f);
            // The panel's material starts with _OpenPosition 0; its scale is then set to 1.6 by
            // 0.4.
            Quad("Panel", bookObject.transform, new Vector3(0f, -0.1f, 0.05f), 1f, "_OpenPosition", 0f)
                .transform.localScale = new Vector3(1.6f, 0.4f, 1f);
            Quad("ProgressBar", bookObject.transform, new Vector3(0f, -0.2f, 0f), 0.2f, "_ProgressLevel", 0f);

            var book = bookObject.AddComponent<CRBook>();
            // Marker previews are the cached Page textures of the same scene names, in page order,
            // so each preview matches its scene.
            book.ImageTargetSceneNames = BookPages[i];
            book.MarkerPreviews = BookPages[i].Select(Page).ToArray();
            book.PriceText = Make("Price", bookObject.transform, new Vector3(0.3f, 0f, 0f)).AddComponent<Text>();
            // The first book is marked bought; every other book gets an in-app purchase identifier
            // instead.
            if (i == 0)
            {
                book.IsBought = true;
            }
            else
            {
                bookObject.AddComponent<CRInAppPurchaseIdentifier>().AppleIdentifier = ForSaleIdentifier;
            }
        }

        var preview = Make("CRBookMarkerPreview", booksMenu.transform, new Vector3(0f, 0f, 1f));
        // Quad takes any number of name, value pairs; this one sets both a null _MainTex and a
        // white _Color.
        Quad("Preview", preview.transform, Vector3.zero, 1f, "_MainTex", null, "_Color", Color.white);
        Quad("Frame", preview.transform, new Vector3(0f, 0f, 0.01f), 1.1f, "_Color", new Color(1f, 1f, 1f, 0.8f));
        preview.AddComponent<CRBookMarkerPreview>();

        // CRBooksMenu is added last, after the books and preview it sits over.
        booksMenu.AddComponent<CRBooksMenu>();
    }

    private static void BuildPaint()
    {
        // The paint scene gets the same pull-down menu as the book menu.
        BuildMainMenu();

        var root = Make("CRPaintInterface", null, new Vector3(100f, 0f, 0f));
        // Tagged "MainCamera" so Camera.main returns this camera while it is enabled.
        root.tag = "MainCamera";
        Camera camera = root.AddComponent<Camera>();
        camera.orthographic = true;
        // Near 0.01 and far 20 cover the children placed at z 2 to 5 in front of it.
        camera.orthographicSize = 1f;
        camera.nearClipPlane = 0.01f;
        camera.farClipPlane = 20f;

        var paint = Make("CRPaint", root.transform, new Vector3(-0.3f, 0f, 5f));
        // The Vector4 goes through SetVector, the colour through SetColor, the floats through
        // SetFloat and the null mask through SetTexture.
        var brush = Quad("Brush", paint.transform, Vector3.zero, 1f, "_BrushProperties", new Vector4(0.5f, 0.5f, 0.1f, 0.1f),
            "_Color", Color.black, "_Level", 1f, "_Modulation", 0.5f, "_CanvasMaskMap", null, "_CanvasMask", 0f);
        // A MeshCollider is the unit quad at z 0, so a raycast hit reports textureCoord as the hit
        // point plus 0.5; a hit in the middle gives (0.5, 0.5).
        brush.AddComponent<MeshCollider>();
        // The marker sits 0.01 nearer the camera than the brush; Canvas and PureCanvas sit 0.01
        // and 0.02 behind it.
        Quad("BrushMarker", paint.transform, new Vector3(0f, 0f, -0.01f), 1f, "_BrushProperties", new Vector4(0.5f, 0.5f, 0.1f, 0.1f));
        Quad("Canvas", paint.transform, new Vector3(0f, 0f, 0.01f), 1f, "_MainTex", null);
        Quad("PureCanvas", paint.transform, new Vector3(0f, 0f, 0.02f), 1f, "_MainTex", null);
        var border = Make("CanvasBorder", paint.transform, Vector3.zero);
        // The border pieces lie at x ±0.5, the left and right edges of the unit quads under
        // CRPaint.
        Quad("Left", border.transform, new Vector3(-0.5f, 0f, 0f), 0.02f, "_Color", Color.black);
        Quad("Right", border.transform, new Vector3(0.5f, 0f, 0f), 0.02f, "_Color", Color.black);
        paint.AddComponent<CRPaint>().RenderTargetSize = 64;

        Color[] colours = { new Color(1f, 0f, 0f), new Color(0f, 0.6f, 0f), new Color(0f, 0f, 1f) };
        for (int i = 0; i < colours.Length; i++)
        {
            // Pencils stand in a column at x -1.2: y 0.2, -0.1 and -0.4 for red, green and blue.
            var pencilObject = Quad("Pencil" + (i + 1), root.transform, new Vector3(-1.2f, 0.2f - 0.3f * i, 4f), 1f, "_Color", colours[i]);
            pencilObject.transform.localScale = new Vector3(0.2f, 0.1f, 0.1f);
            pencilObject.AddComponent<BoxCollider>();
            var pencil = pencilObject.AddComponent<CRPaintPencil>();
            // Red is marked first and green default; blue is neither.
            pencil.IsFirst = i == 0;
            pencil.IsDefault = i == 1;
        }

        // The selection quad starts over the first pencil's place.
        Quad("PencilSelection", root.transform, new Vector3(-1.2f, 0.2f, 4f), 0.25f, "_Color", Color.white);
        // Buttons go down the right side at x 1: y 0.7, 0.4, 0.1 and -0.2.
        string[] rightButtons = { "PaintGallerey", "PaintEraser", "PaintClear", "PaintRunScene" };
        for (int i = 0; i < rightButtons.Length; i++)
        {
            Button(rightButtons[i], root.transform, new Vector3(1f, 0.7f - 0.3f * i, 4f), 0.1f);
        }
        // Looks up a direct child by name, so it must come after the loop that creates
        // PaintEraser.
        root.transform.FindChild("PaintEraser").gameObject.AddComponent<CRTwoSideControl>();
        Button("ZoomIn", root.transform, new Vector3(-1f, -0.8f, 4f), 0.1f);
        Button("ZoomOut", root.transform, new Vector3(-0.75f, -0.8f, 4f), 0.1f);

        // Each scroll gets a white Track scaled to the given size and a small Thumb button at its
        // centre.
        Scroll("BrushSizeScroll", root.transform, new Vector3(1f, -0.6f, 4f), new Vector3(0.02f, 0.4f, 0.1f)).AddComponent<CRVerticalScroll>();
        Scroll("MoveVerticalScroll", root.transform, new Vector3(-0.95f, 0f, 4f), new Vector3(0.02f, 1f, 0.1f)).AddComponent<CRVerticalScroll>();
        Scroll("MoveHorizontalScroll", root.transform, new Vector3(-0.3f, -0.9f, 4f), new Vector3(1f, 0.02f, 0.1f)).AddComponent<CRHorizontalScroll>();

        Make("CRMarkerGallerey", root.transform, new Vector3(-0.3f, 0f, 3f), typeof(CRMarkerGallerey));

        // At z 2 the clear-confirm box is the nearest of these children to the camera.
        var confirm = Make("CRPaintClearConfirm", root.transform, new Vector3(-0.3f, 0f, 2f));
        Quad("Box", confirm.transform, new Vector3(0f, 0f, 0.1f), 0.8f, "_Color", Color.white);
        // The caller's _Color pair comes first; Button then appends _StatePhase 0.
        Button("OkButton", confirm.transform, new Vector3(-0.2f, -0.2f, 0f), 0.15f, "_Color", Color.white);
        Button("CancelButton", confirm.transform, new Vector3(0.2f, -0.2f, 0f), 0.15f, "_Color", Color.white);
        confirm.AddComponent<CRPaintClearConfirm>();

        // CRPaintInterface is added after everything under the root exists.
        root.AddComponent<CRPaintInterface>();
    }

    /// <summary>
    /// A page's 3D scene; every page scene lies about the origin, where its camera looks.
    /// </summary>
    private static void BuildPage(string sceneName, int index)
    {
        // The root takes the scene's own name, such as "Book1Page2".
        var root = Make(sceneName, null, Vector3.zero);

        // The camera sits 10 units behind the origin and looks along +z towards it, perspective by
        // default.
        var cameraObject = Make("SceneCamera", root.transform, new Vector3(0f, 0f, -10f), typeof(Camera));
        cameraObject.AddComponent<CRActionHandler>();
        Quad("Body", root.transform, new Vector3(0f, -3f, 5f), 4f, "_MainTex", null, "_Fade", 1f);

        var character = Make("Character", root.transform, new Vector3(-3f, 0f, 0f));
        var animator = character.AddComponent<Animator>();
        animator.AddState("Idle", 0f);
        animator.AddState("Wave", 0.5f);
        animator.AddState("Jump", 0.5f);
        // "Idle" names one of the three states just added to this Animator.
        character.AddComponent<CRAction2>().IdleAnimationName = "Idle";
        var figure = Quad("Figure", character.transform, Vector3.zero, 1f, "_MainTex", null, "_Fade", 1f);
        figure.AddComponent<BoxCollider>();
        var connector = figure.AddComponent<CRAction2AnimationConnector>();
        // Two names and two clips, "Wave" and "Jump", both states on the Animator above.
        connector.ActionAnimationNames = new[] { "Wave", "Jump" };
        connector.ActionAudioClips = new[] { Clip("Wave"), Clip("Jump") };

        var sparkles = Quad("Sparkles", root.transform, new Vector3(0f, 0f, 0f), 1f, "_MainTex", null, "_Fade", 1f);
        sparkles.AddComponent<BoxCollider>();
        // Particles1 to Particles3 get durations of 0.5, 1 and 0.3.
        float[] durations = { 0.5f, 1f, 0.3f };
        for (int i = 0; i < durations.Length; i++)
        {
            Make("Particles" + (i + 1), sparkles.transform, Vector3.zero).AddComponent<ParticleSystem>().duration = durations[i];
        }
        sparkles.AddComponent<CRAction3>().ActionAudioClip = Clip("Sparkle");

        var balloon = Quad("Balloon", root.transform, new Vector3(3f, 0f, 0f), 1f, "_MainTex", null, "_Fade", 1f);
        balloon.AddComponent<BoxCollider>();
        Make("Burst", balloon.transform, Vector3.zero).AddComponent<ParticleSystem>();
        balloon.AddComponent<ClickOrTapToExplode>().ExplosionAudioClip = Clip("Pop");

        // The exit button sits at the upper right of the page, at (4, 2.5).
        Button("CRPaintExitScene", root.transform, new Vector3(4f, 2.5f, 0f), 0.6f);

        // Only the first page of each book gets these extra objects, so both Book1Page1 and
        // Book2Page1 have them.
        if (index == 0)
        {
            var dancer = Quad("Dancer", root.transform, new Vector3(-3f, 2.5f, 0f), 1f, "_MainTex", null);
            // "Sway" is both an Animator state here and the one clip of the idle collection below.
            dancer.AddComponent<Animator>().AddState("Sway", 1f);
            var action = dancer.AddComponent<CRAction>();
            action.StartAnimationClipCollection = new[] { Animation("Bow"), Animation("Curtsy") };
            action.IdleAnimationClipCollection = new[] { Animation("Sway") };
            action.TapAnimationClipCollection = new[] { Animation("Spin"), Animation("Hop") };
            action.DefaultAnimationClip = Animation("Stand");

            var emitter = Quad("Emitter", root.transform, new Vector3(0f, -2f, 0f), 0.8f, "_MainTex", null);
            emitter.AddComponent<BoxCollider>();
            emitter.AddComponent<StartEmitte>();
            var bar = Make("TestBar", root.transform, new Vector3(0f, 3f, 0f));
            Quad("Bar", bar.transform, Vector3.zero, 0.3f, "_ProgressLevel", 0f);
            bar.AddComponent<TestBar>();
            Make("IOSBadge", root.transform, Vector3.zero, typeof(ShowOnIOS));
            Make("AndroidBadge", root.transform, Vector3.zero, typeof(ShowOnAndroid));
            // A large quad eight units behind the origin, marked to be left out by
            // CRExcludeObjectFromPatchTextured.
            Quad("Frame", root.transform, new Vector3(0f, 0f, 8f), 8f, "_MainTex", null).AddComponent<CRExcludeObjectFromPatchTextured>();
            var skin = Make("Skin", root.transform, new Vector3(2f, -2f, 0f));
            skin.AddComponent<SkinnedMeshRenderer>().materials = new[] { Material("Skin", "_MainTex", null), Material("Eyes", "_MainTex", null) };
            // Index 1 is the "Eyes" material of the two just assigned.
            skin.AddComponent<CRMarkerModelExcludedMaterials>().ExcludedMaterialIndicies = new[] { 1 };
        }

        var model = root.AddComponent<CRMarkerModel>();
        // The page's index within its book, 0 or 1 here.
        model.IndexInGallerey = index;
        // Each page gets its own clip named after it, e.g. "Book2Page1Music".
        model.IdleMusic = Clip(sceneName + "Music");
        var fade = root.AddComponent<CRNoiseFade>();
        fade.FadeVelocity = 2f;
        // Hidden until the page runs, so the scene fades in from nothing.
        fade.StartFadeValue = 0f;
    }

    private static GameObject BuildMarkerPreviewItem()
    {
        // Unlike Button, this item uses a MeshCollider with a CRButton, and its material carries
        // _IdleStateMap as well as _StatePhase.
        var item = Quad("CRMarkerPreviewItem", null, Vector3.zero, 1f, "_IdleStateMap", null, "_StatePhase", 0f);
        item.AddComponent<MeshCollider>();
        item.AddComponent<CRButton>();
        item.AddComponent<CRMarkerPreviewItem>();
        return item;
    }

    private static GameObject BuildMarkerGallereyItem()
    {
        var item = Make("CRMarkerGallereyItem", null, Vector3.zero);
        Button("MarkerGallereyItemPaintButton", item.transform, Vector3.zero, 0.8f, "_IdleStateMap", null);
        // The run button is smaller and sits at the lower right corner, 0.01 nearer the camera
        // than the paint button.
        Button("MarkerGallereyItemRunButton", item.transform, new Vector3(0.3f, -0.3f, -0.01f), 0.2f);
        item.AddComponent<CRMarkerGallereyItem>();
        return item;
    }

    /// <summary>
    /// With a null parent the object is a root and its local position is its world position.
    /// Components are added in the order given; with none, it is an empty object.
    /// </summary>
    private static GameObject Make(string name, Transform parent, Vector3 localPosition, params Type[] components)
    {
        var gameObject = new GameObject(name);
        // The parent is set before the local position, so the position is taken relative to that
        // parent.
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = localPosition;
        foreach (Type type in components)
        {
            gameObject.AddComponent(type);
        }

        return gameObject;
    }

    /// <summary>
    /// A square of that size with a renderer whose material has the given properties (name, value
    /// pairs).
    /// </summary>
    private static GameObject Quad(string name, Transform parent, Vector3 localPosition, float size, params object[] properties)
    {
        // Uniform scale of size; several callers override it afterwards. The material takes the
        // object's name.
        var gameObject = Make(name, parent, localPosition);
        gameObject.transform.localScale = new Vector3(size, size, size);
        gameObject.AddComponent<MeshRenderer>().material = Material(name, properties);
        return gameObject;
    }

    /// <summary>
    /// A CRButton: a box collider and a renderer whose material has _StatePhase.
    /// </summary>
    private static GameObject Button(string name, Transform parent, Vector3 localPosition, float size, params object[] properties)
    {
        // _StatePhase 0 is appended after the caller's pairs, so Material sets it last.
        var gameObject = Quad(name, parent, localPosition, size, properties.Concat(new object[] { "_StatePhase", 0f }).ToArray());
        gameObject.AddComponent<BoxCollider>();
        gameObject.AddComponent<CRButton>();
        return gameObject;
    }

    private static GameObject Scroll(string name, Transform parent, Vector3 localPosition, Vector3 trackScale)
    {
        // The track sits 0.01 behind the thumb and takes trackScale in place of Quad's uniform
        // size 1.
        var scroll = Make(name, parent, localPosition);
        Quad("Track", scroll.transform, new Vector3(0f, 0f, 0.01f), 1f, "_Color", Color.white).transform.localScale = trackScale;
        Button("Thumb", scroll.transform, Vector3.zero, 0.08f);
        return scroll;
    }

    private static Material Material(string name, params object[] properties)
    {
        var material = new Material(name);
        // Properties are read in pairs and a trailing odd element is ignored; with three elements
        // only the first pair is applied.
        for (int i = 0; i + 1 < properties.Length; i += 2)
        {
            // A name that is not a string throws InvalidCastException.
            string property = (string)properties[i];
            object value = properties[i + 1];
            // Only float, Color and Vector4 are told apart; any other value, null included, is
            // cast to Texture, so a number written as 0 rather than 0f makes the cast throw.
            if (value is float)
            {
                material.SetFloat(property, (float)value);
            }
            else if (value is Color)
            {
                material.SetColor(property, (Color)value);
            }
            else if (value is Vector4)
            {
                material.SetVector(property, (Vector4)value);
            }
            else
            {
                material.SetTexture(property, (Texture)value);
            }
        }

        return material;
    }

    private static AnimationClip Animation(string name)
    {
        // A clip carrying only its name, used to fill CRAction's collections.
        return new AnimationClip { name = name };
    }

    /// <summary>
    /// Sets a serialized private field, as the engine does when it loads a scene.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        // GetType gives the runtime type, and these flags do not reach private fields declared on
        // base classes. If the field is not found, GetField returns null and SetValue throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
