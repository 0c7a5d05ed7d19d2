/*
 * Exercises the running page scene, the main menu, the music and sound buttons, back and forward
 * navigation, and several calls that no tap reaches, with each test starting the app afresh
 * through App. RunScene opens the first page and runs its scene; OpenMenu taps the menu button and
 * waits for the slide to end. Sounds are checked by counting the one-shot clip names played by the
 * sound manager's sources, and settings by reading the text file in the data folder. IsTurnedTo
 * compares rotations as quaternions, so differing Euler readings of the same turn still match.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneAndMenuTests
{
    // Job 14: play in the scene.

    [Fact]
    public void TapsInRunningSceneActEmitPlayParticlesOnceExplodeAndDragPansCamera()
    {
        RunScene();
        // No particle system anywhere in the scene may be playing before the first tap.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), x => x.isPlaying);
        App.Type("tap Book1Page1/Emitter");
        // Tapping the Emitter must start a particle system that lives under Sparkles, not under
        // the Emitter itself.
        Assert.True(App.Find<ParticleSystem>("Book1Page1/Sparkles/Particles1").isPlaying);

        App.Type("tap Book1Page1/Character/Figure");
        // The first tap on the character must play Wave, and its one-shot must sound exactly once.
        Assert.True(App.Find<Animator>("Book1Page1/Character").GetCurrentAnimatorStateInfo(0).IsName("Wave"));
        Assert.Equal(1, Count("Wave"));

        // A collider under the character with no connector of its own plays nothing and throws nothing.
        var hat = new GameObject("Hat");
        hat.layer = 11;
        hat.transform.parent = App.Find("Book1Page1/Character").transform;
        // The hat gets only a collider and sits 2 units above the character, beneath it in the
        // hierarchy.
        hat.transform.localPosition = new Vector3(0f, 2f, 0f);
        hat.AddComponent<BoxCollider>();
        App.Type("tap Book1Page1/Character/Hat");
        // Exception text from that tap would reach the console output the log collects, so its
        // absence shows the tap threw nothing.
        Assert.DoesNotContain("Exception", App.Log);

        App.Type("tap Book1Page1/Sparkles");
        // Every system under Sparkles must play, yet the Sparkle sound counts only once.
        Assert.All(App.Find("Book1Page1/Sparkles").GetComponentsInChildren<ParticleSystem>(), x => Assert.True(x.isPlaying));
        Assert.Equal(1, Count("Sparkle"));

        App.Type("tap Book1Page1/Balloon");
        // The balloon's renderer must be hidden and its Burst system playing.
        Assert.False(App.Find<Renderer>("Book1Page1/Balloon").enabled);
        Assert.True(App.Find<ParticleSystem>("Book1Page1/Balloon/Burst").isPlaying);
        Assert.Equal(1, Count("Pop"));

        Transform camera = App.Find("Book1Page1/SceneCamera").transform;
        Vector3 start = camera.position;
        // The focus point is FocusDistance straight ahead of the camera's starting pose; after the
        // drag the camera must look exactly at it.
        Vector3 focus = start + camera.forward * App.Find<CRMarkerModel>("Book1Page1").FocusDistance;
        // A 200-pixel drag to the right must move the camera to a smaller x at the same height.
        App.Type("drag Book1Page1/Body 200 0");
        Assert.True(camera.position.x < start.x);
        Assert.Equal(start.y, camera.position.y, 3);
        // The camera turns toward the point straight ahead of where it started.
        Assert.True(Vector3.Distance(camera.forward, (focus - camera.position).normalized) < 0.0001f);
    }

    [Fact]
    public void CharacterIgnoresTapsDuringItsActionAndGoesRoundItsActions()
    {
        RunScene();
        Animator animator = App.Find<Animator>("Book1Page1/Character");
        // Two taps in a row: the second falls within Wave, so Wave counts once and Jump never
        // sounds.
        App.Type("tap Book1Page1/Character/Figure", "tap Book1Page1/Character/Figure");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
        Assert.Equal(1, Count("Wave"));
        Assert.Equal(0, Count("Jump"));

        // Waiting for Idle lets the action end, so the next tap is taken and plays the next
        // action, Jump.
        App.Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        App.Type("tap Book1Page1/Character/Figure");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
        Assert.Equal(1, Count("Jump"));

        App.Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        // A third accepted tap plays Wave again, so the actions go Wave, Jump, Wave, and Wave's
        // count is now 2.
        App.Type("tap Book1Page1/Character/Figure");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
        Assert.Equal(2, Count("Wave"));
    }

    [Fact]
    public void ParticleObjectTakesNoTapUntilAllItsParticlesEnd()
    {
        RunScene();
        // The systems are fetched once, so the waits below track these same instances.
        ParticleSystem[] systems = App.Find("Book1Page1/Sparkles").GetComponentsInChildren<ParticleSystem>();
        // The second tap arrives while the first burst is still playing and must be ignored.
        App.Type("tap Book1Page1/Sparkles", "tap Book1Page1/Sparkles");
        Assert.Equal(1, Count("Sparkle"));

        // With exactly one system still playing, a tap must still be ignored: the object waits for
        // all of its systems to end.
        App.Until(() => systems.Count(x => x.isPlaying) == 1);
        App.Type("tap Book1Page1/Sparkles");
        Assert.Equal(1, Count("Sparkle"));

        App.Until(() => !systems.Any(x => x.isPlaying));
        App.Type("tap Book1Page1/Sparkles");
        // Once none is playing, a tap is taken again and must start every system.
        Assert.Equal(2, Count("Sparkle"));
        Assert.All(systems, x => Assert.True(x.isPlaying));
    }

    [Fact]
    public void ExplodedObjectStaysBurstUntilSceneOpensAgainWhole()
    {
        CRPaintInterface paint = RunScene();
        // The second tap lands on an already burst balloon and must add no Pop.
        App.Type("tap Book1Page1/Balloon", "tap Book1Page1/Balloon");
        Assert.Equal(1, Count("Pop"));

        App.Type("tap Book1Page1/CRPaintExitScene");
        App.Until(() => !paint.IsGameMode);
        // Leaving the scene and running it again must rebuild the balloon: visible, with its burst
        // stopped.
        App.Type("tap CRPaintInterface/PaintRunScene");
        App.Until(() => paint.IsGameMode && App.Find<Renderer>("Book1Page1/Character/Figure").enabled);
        Assert.True(App.Find<Renderer>("Book1Page1/Balloon").enabled);
        Assert.False(App.Find<ParticleSystem>("Book1Page1/Balloon/Burst").isPlaying);

        App.Type("tap Book1Page1/Balloon");
        Assert.False(App.Find<Renderer>("Book1Page1/Balloon").enabled);
        // One-shot counts run from the start, so the second Pop brings the count to 2.
        Assert.Equal(2, Count("Pop"));
    }

    [Fact]
    public void DragPanStopsAtMaxSideDisplacementAlongCameraRightAndUp()
    {
        RunScene();
        Transform camera = App.Find("Book1Page1/SceneCamera").transform;
        float max = App.Find<CRMarkerModel>("Book1Page1").MaxSideDisplacement;
        // Expected resting point: MaxSideDisplacement along the camera's right and against its up.
        // This is the side a left-and-up drag should push the camera toward, given that a
        // rightward drag earlier moved it to a smaller x.
        Vector3 bound = camera.position + camera.right * max - camera.up * max;

        // Both parts of the drag are large enough to reach the limit, and the wait lets the camera
        // settle there.
        App.Type("drag Book1Page1/Body -400 250");
        App.Until(() => Vector3.Distance(camera.position, bound) < 0.001f);
        // A second identical drag must not push the camera any further, so the limit holds on both
        // axes.
        App.Type("drag Book1Page1/Body -400 250");
        Assert.True(Vector3.Distance(camera.position, bound) < 0.001f, "the camera left its bounds: " + camera.position);
    }

    // Job 15: main menu.

    [Fact]
    public void MenuButtonSlidesMenuOpenAndTurnsAndBackgroundTapClosesIt()
    {
        App.Start();
        var menu = App.Find<CRMainMenu>("CRMainMenu");
        Transform container = App.Find("CRMainMenu/Container").transform;
        GameObject button = App.Find("CRMainMenu/MainMenuButton");
        // The closed height is read before any tap, so the closing can be checked against it.
        float closedY = container.localPosition.y;

        App.Type("tap CRMainMenu/MainMenuButton");
        App.Until(() => menu.IsShow && !menu.IsPlaying);
        Assert.Equal(0f, container.localPosition.y, 3);
        // Open means the container at local y 0 and the menu button turned 180 degrees about x.
        Assert.True(IsTurnedTo(button, 180f, 0f));

        // A tap on the menu's background must close it and turn the button back to 0.
        App.Type("tap CRMainMenu/Container/Background");
        App.Until(() => !menu.IsShow && !menu.IsPlaying);
        Assert.Equal(closedY, container.localPosition.y, 3);
        Assert.True(IsTurnedTo(button, 0f, 0f));
    }

    [Fact]
    public void MenuKeyOpensMenuAndMenuButtonClosesIt()
    {
        App.Start();
        var menu = App.Find<CRMainMenu>("CRMainMenu");
        // The Menu key must open the menu just as the button does.
        App.Type("key Menu");
        App.Until(() => menu.IsShow && !menu.IsPlaying);
        Assert.Equal(0f, App.Find("CRMainMenu/Container").transform.localPosition.y, 3);

        App.Type("tap CRMainMenu/MainMenuButton");
        App.Until(() => !menu.IsShow && !menu.IsPlaying);
        Assert.True(IsTurnedTo(App.Find("CRMainMenu/MainMenuButton"), 0f, 0f));
    }

    // Job 16: music and sound.

    [Fact]
    public void MusicButtonStopsMusicFlipsAndSavesThenTurnsBookMenuMusicBackOn()
    {
        string dataPath = App.Start();
        OpenMenu();
        GameObject button = App.Find("CRMainMenu/Container/MusicButton");
        // The music sources are the AudioSources on objects that carry CRSoundManagerAudioFade,
        // and at least one must be playing at the start.
        AudioSource[] music = App.Find("CRSoundManager").GetComponentsInChildren<CRSoundManagerAudioFade>().Select(x => x.GetComponent<AudioSource>()).ToArray();
        Assert.Contains(music, x => x.isPlaying);

        App.Type("tap CRMainMenu/Container/MusicButton");
        // Waits until all music has stopped and the button has finished turning to 180 about x;
        // the setting must then be written to appglobalsettings.txt as False.
        App.Until(() => !music.Any(x => x.isPlaying) && IsTurnedTo(button, 180f, 0f) && !button.GetComponent<CRAutoRotation>().IsPlaying);
        Assert.Contains("MusicEnabled=False", File.ReadAllText(Path.Combine(dataPath, "appglobalsettings.txt")));

        // A second tap while the button turns changes nothing.
        App.Type("tap CRMainMenu/Container/MusicButton", "wait 0.35", "tap CRMainMenu/Container/MusicButton", "wait 1");
        // The first of those taps turns music back on; the 0.35-second wait falls inside the turn,
        // so the second tap is ignored. After the 1-second wait the book menu's clip plays, the
        // button is back at 0 and True is saved.
        Assert.Contains(music, x => x.isPlaying && x.clip.name == "BookMenuAmbient");
        Assert.True(IsTurnedTo(button, 0f, 0f));
        Assert.Contains("MusicEnabled=True", File.ReadAllText(Path.Combine(dataPath, "appglobalsettings.txt")));
    }

    [Fact]
    public void SoundButtonSilencesButtonsFlipsAndNextStartKeepsMusicAndSoundOff()
    {
        string dataPath = App.Start();
        OpenMenu();
        GameObject soundButton = App.Find("CRMainMenu/Container/SoundButton");
        // Tap, wait 0.35 s during the turn, ignored tap, wait 1 s: the net effect is a single
        // toggle that turns sound off.
        App.Type("tap CRMainMenu/Container/SoundButton", "wait 0.35", "tap CRMainMenu/Container/SoundButton", "wait 1");
        Assert.True(IsTurnedTo(soundButton, 180f, 0f));
        Assert.Contains("SoundEnabled=False", File.ReadAllText(Path.Combine(dataPath, "appglobalsettings.txt")));
        // Taking the ButtonTouch count before tapping another button shows whether the button
        // sound still plays.
        int touches = Count("ButtonTouch");
        App.Type("tap CRMainMenu/Container/AppStoreButton");
        Assert.Equal(touches, Count("ButtonTouch"));

        App.Type("tap CRMainMenu/Container/MusicButton");
        // Music is turned off too, and the test waits until the file records it before restarting.
        App.Until(() => File.ReadAllText(Path.Combine(dataPath, "appglobalsettings.txt")).Contains("MusicEnabled=False"));

        // A restart with the same folder must read both settings back: nothing plays, and both
        // buttons start turned to 180.
        App.Start(dataPath);
        var soundManager = App.Find<CRSoundManager>("CRSoundManager");
        Assert.False(soundManager.IsMusicEnabled);
        Assert.False(soundManager.IsSoundEnabled);
        Assert.DoesNotContain(App.Find("CRSoundManager").GetComponentsInChildren<AudioSource>(), x => x.isPlaying);
        OpenMenu();
        Assert.True(IsTurnedTo(App.Find("CRMainMenu/Container/MusicButton"), 180f, 0f));
        Assert.True(IsTurnedTo(App.Find("CRMainMenu/Container/SoundButton"), 180f, 0f));
        // 0 means no ButtonTouch has been recorded since the restart, including for the tap that
        // OpenMenu makes.
        Assert.Equal(0, Count("ButtonTouch"));
    }

    // Job 17: back and forward.

    [Fact]
    public void BackButtonInPaintClosesClearConfirmFirstThenLoadsShelf()
    {
        App.Start();
        App.OpenPage();
        var confirm = App.Find<CRPaintClearConfirm>("CRPaintInterface/CRPaintClearConfirm");
        App.Type("tap CRPaintInterface/PaintClear");
        App.Until(() => confirm.IsShowed);

        // With the confirmation open, the first BookMenuButton tap must only close it and the
        // menu, leaving the paint interface in place.
        CRMainMenu menu = OpenMenu();
        App.Type("tap CRMainMenu/Container/BookMenuButton");
        App.Until(() => !confirm.IsShowed && !menu.IsShow && !menu.IsPlaying);
        Assert.NotNull(App.Find("CRPaintInterface"));

        OpenMenu();
        // With nothing left to close, the second tap leaves paint: the shelf loads and the paint
        // interface is gone.
        App.Type("tap CRMainMenu/Container/BookMenuButton");
        App.Until(() => App.Find<CRBooksMenu>("CRBooksMenu") != null && App.Find("CRPaintInterface") == null);
    }

    [Fact]
    public void BackButtonOnShelfHidesOpenBookmarkPreviewAndKeepsShelf()
    {
        App.Start();
        var preview = App.Find<CRBookMarkerPreview>("CRBooksMenu/CRBookMarkerPreview");
        // The preview is shown directly, without a tap.
        preview.Show(App.Find<CRMarkerPreviewItem>("CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page1"));
        var booksMenu = App.Find<CRBooksMenu>("CRBooksMenu");

        CRMainMenu menu = OpenMenu();
        Assert.True(App.Find("CRMainMenu/Container/BookMenuButton").activeSelf);
        App.Type("tap CRMainMenu/Container/BookMenuButton");
        App.Until(() => !preview.IsShowed && !menu.IsShow && !menu.IsPlaying);
        // Same instance, so the shelf was not reloaded and only the preview was hidden.
        Assert.Same(booksMenu, App.Find<CRBooksMenu>("CRBooksMenu"));
    }

    [Fact]
    public void BookMenuCallInRunningSceneExitsSceneAndKeepsPaint()
    {
        CRPaintInterface paint = RunScene();
        // BookMenu is called directly in game mode; it must only leave the scene, keeping the same
        // paint interface and loading no shelf.
        App.Find<CRMainMenu>("CRMainMenu").BookMenu();
        App.Until(() => !paint.IsGameMode);
        Assert.False(App.Find<Renderer>("Book1Page1/Character/Figure").enabled);
        Assert.Same(paint, App.Find<CRPaintInterface>("CRPaintInterface"));
        Assert.Null(App.Find("CRBooksMenu"));
    }

    [Fact]
    public void ForwardButtonShownWithGalleryLoadsShelf()
    {
        App.Start();
        App.OpenPage();
        App.Type("tap CRPaintInterface/PaintGallerey");
        // Opening the gallery must make the forward button active, and tapping it must load the
        // shelf in place of paint.
        App.Until(() => App.Find<CRMainMenu>("CRMainMenu").ForwardButton.IsActive);
        App.Type("tap CRMainMenu/ForwardButton");
        App.Until(() => App.Find<CRBooksMenu>("CRBooksMenu") != null && App.Find("CRPaintInterface") == null);
    }

    // Job 18: web link and funny face.

    [Fact]
    public void WebLinkOpensItsAddressAndFunnyFaceTurnsOverAndBack()
    {
        App.Start();
        OpenMenu();
        App.Type("tap CRMainMenu/Container/WebLinkButton");
        // The link is detected by its line in the log, and the wait allows the response to take
        // some frames.
        App.Until(() => App.Log.Contains("Application.OpenURL: https://example.org/books"));

        var face = App.Find<CRTwoSideControl>("CRMainMenu/Container/FunnyFace");
        var rotation = face.GetComponent<CRAutoRotation>();
        App.Type("tap CRMainMenu/Container/FunnyFace");
        App.Until(() => face.IsOpened && !rotation.IsPlaying);
        // Opened means turned 180 degrees about y; closed means back at 0.
        Assert.True(IsTurnedTo(face.gameObject, 0f, 180f));

        App.Type("tap CRMainMenu/Container/FunnyFace");
        App.Until(() => !face.IsOpened && !rotation.IsPlaying);
        Assert.True(IsTurnedTo(face.gameObject, 0f, 0f));
    }

    [Fact]
    public void ClosingMenuTurnsOpenedFunnyFaceBack()
    {
        App.Start();
        CRMainMenu menu = OpenMenu();
        var face = App.Find<CRTwoSideControl>("CRMainMenu/Container/FunnyFace");
        var rotation = face.GetComponent<CRAutoRotation>();
        App.Type("tap CRMainMenu/Container/FunnyFace");
        App.Until(() => face.IsOpened && !rotation.IsPlaying);

        App.Type("tap CRMainMenu/Container/Background");
        // Closing the menu while the face is opened must also turn the face back, and the wait
        // covers the end of its rotation.
        App.Until(() => !menu.IsShow && !menu.IsPlaying && !rotation.IsPlaying);
        Assert.False(face.IsOpened);
        Assert.True(IsTurnedTo(face.gameObject, 0f, 0f));
    }

    // Job 20: calls that no tap reaches.

    [Fact]
    public void BookMarkerPreviewFadesInItemPictureAndOutAndAddBookPlacesBookUnderLast()
    {
        App.Start();
        var preview = App.Find<CRBookMarkerPreview>("CRBooksMenu/CRBookMarkerPreview");
        var item = App.Find<CRMarkerPreviewItem>("CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page1");
        Material picture = App.Find<Renderer>("CRBooksMenu/CRBookMarkerPreview/Preview").material;
        Material frame = App.Find<Renderer>("CRBooksMenu/CRBookMarkerPreview/Frame").material;

        preview.Show(item);
        Assert.True(preview.gameObject.activeSelf);
        // Show must put the item's own preview texture on the picture at once, before any frame
        // runs.
        Assert.Same(item.PreviewTexture, picture.GetTexture("_MainTex"));
        Player.Frame();
        // After one frame the fade term is AnimationSpeed times that frame's deltaTime. For
        // example, a speed of 3 and a 0.02 s frame give 0.06: the picture's alpha is then 0.06 and
        // the frame's is 0.8 × 0.06 = 0.048.
        float term = preview.AnimationSpeed * Time.deltaTime;
        Assert.Equal(term, preview.AlphaInterpolationTerm, 5);
        Assert.Equal(Mathf.Lerp(0f, 1f, term), picture.GetColor("_Color").a, 5);
        Assert.Equal(Mathf.Lerp(0f, 0.8f, term), frame.GetColor("_Color").a, 5);

        App.Until(() => !preview.IsPlaying);
        preview.Hide();
        // Hide must end with the object inactive and both alphas back at 0.
        App.Until(() => !preview.gameObject.activeSelf);
        Assert.Equal(0f, picture.GetColor("_Color").a, 5);
        Assert.Equal(0f, frame.GetColor("_Color").a, 5);

        var booksMenu = App.Find<CRBooksMenu>("CRBooksMenu");
        // A copy of Book2 made with Instantiate is handed to AddBook.
        var book = ((GameObject)UnityEngine.Object.Instantiate(App.Find("CRBooksMenu/CRBooksContainer/Book2"))).GetComponent<CRBook>();
        booksMenu.AddBook(book);
        Transform container = App.Find("CRBooksMenu/CRBooksContainer").transform;
        Assert.Same(container, book.transform.parent);
        // The added book is the last child, so it must sit (childCount - 1) steps of AlignSize
        // below the top. For example, with three children and an AlignSize of 2, its local y is
        // -4.
        Assert.Equal(-(container.childCount - 1) * booksMenu.AlignSize, book.transform.localPosition.y, 4);
    }

    [Fact]
    public void CRActionPlaysDefaultStartInTurnIdleAndTapInTurn()
    {
        App.Start();
        App.OpenPage();
        var action = App.Find<CRAction>("Book1Page1/Dancer");
        var animation = action.GetComponent<Animation>();

        // Default plays Stand; the start animations then alternate between Bow and Curtsy, each
        // call stopping the other.
        action.PlayDefaultAnimation();
        Assert.True(animation.IsPlaying("Stand"));

        action.PlayStartAnimation();
        Assert.True(animation.IsPlaying("Bow"));
        action.PlayStartAnimation();
        Assert.True(animation.IsPlaying("Curtsy"));
        Assert.False(animation.IsPlaying("Bow"));
        action.PlayStartAnimation();
        Assert.True(animation.IsPlaying("Bow"));
        Assert.False(animation.IsPlaying("Curtsy"));

        // The Animator stays disabled until PlayIdleAnimation enables it.
        Assert.False(action.GetComponent<Animator>().enabled);
        action.PlayIdleAnimation();
        Assert.True(action.GetComponent<Animator>().enabled);

        // Tap animations alternate too: Spin, then Hop.
        action.PlayTapAnimation();
        Assert.True(animation.IsPlaying("Spin"));
        Assert.False(animation.IsPlaying("Hop"));
        action.PlayTapAnimation();
        Assert.True(animation.IsPlaying("Hop"));
    }

    [Fact]
    public void ParentControlRunsActionOnRightCountAndTimerClosesItWithoutAction()
    {
        App.Start();
        bool ran = false;
        // A 3-second close time leaves room to answer before the timer runs out.
        UIParentControl control = ParentControl(3f);
        control.Show(() => ran = true);
        // The question ends in "= ?", and Solve reads the numbers and the operator in front of it.
        Assert.EndsWith("= ?", control.QestionText.text);
        int answer = Solve(control.QestionText.text);
        // Click is called once for each unit of the answer, and the answer text must then show
        // that count.
        for (int i = 0; i < answer; i++)
        {
            control.Click();
        }

        Assert.Equal(answer.ToString(), control.AnswerText.text);
        // The right count must run the action, clear Instance and finally destroy the control,
        // which is awaited as comparing equal to null.
        App.Until(() => ran);
        Assert.Null(UIParentControl.Instance);
        App.Until(() => control == null);

        bool timedOutRan = false;
        // With 0.5 s and no clicks, the timer must close the control without running its action.
        UIParentControl timed = ParentControl(0.5f);
        timed.Show(() => timedOutRan = true);
        App.Until(() => UIParentControl.Instance == null && timed == null);
        Assert.False(timedOutRan);
    }

    [Fact]
    public void PreloaderExtensionCallsBackOnceWithPageSceneAndMenuAndContinueRestartsTiming()
    {
        App.Start();
        int initialized = 0;
        var extension = App.Find<CRPreloaderBookScenesExtension>("CRPreloaderBookScenesExtension");
        // The callback counts its calls, so a repeated call would show up as 2.
        extension.OnInitializationComplete = () => initialized++;
        extension.DelayPreloaderForGameInitializationComplete();
        // 0.2 s of frames with no page scene loaded must bring no call.
        Player.Run(0.2f);
        Assert.Equal(0, initialized);
        // Loading the page scene additively lets initialization complete; a further 0.2 s
        // afterwards must not bring a second call.
        Application.LoadLevelAdditiveAsync("Book1Page1");
        App.Until(() => initialized > 0);
        Player.Run(0.2f);
        Assert.Equal(1, initialized);

        var preloader = App.Find<CRPreloader>("CRPreloader");
        int timeLeft = 0;
        // The existing scene settings are pointed at Book1Page2 before the load starts.
        UnityEngine.Object.FindObjectOfType<CRPreloaderSceneSettings>().SceneNames = new[] { "Book1Page2" };
        preloader.Play();
        preloader.LoadScenes();
        // The counter is attached after LoadScenes and counts calls of OnDurationTimeLeftCallback.
        preloader.OnDurationTimeLeftCallback = () => timeLeft++;
        App.Until(() => App.Find("Book1Page2") != null);
        // After Continue the test waits real wall-clock time of three durations; App.Start set
        // DurationTime to 100, so that is 300 ms, and no call may come without a new load.
        preloader.Continue();
        DateTime continued = DateTime.Now;
        App.Until(() => (DateTime.Now - continued).TotalMilliseconds > preloader.DurationTime * 3);
        Assert.Equal(0, timeLeft);

        // A new LoadScenes call must make the callback fire once.
        preloader.LoadScenes();
        App.Until(() => timeLeft == 1);

        // Once the time has run out, Continue and a new load count it again.
        new GameObject("NextSettings").AddComponent<CRPreloaderSceneSettings>().SceneNames = new[] { "Book1Page2" };
        preloader.Continue();
        preloader.LoadScenes();
        App.Until(() => timeLeft == 2);
    }

    /// <summary>
    /// Starts the app, opens the first page and runs its scene.
    /// </summary>
    private static CRPaintInterface RunScene()
    {
        App.Start();
        CRPaintInterface paint = App.OpenPage();
        App.Type("tap CRPaintInterface/PaintRunScene");
        // Returns only once game mode is on and the figure is shown.
        App.Until(() => paint.IsGameMode && App.Find<Renderer>("Book1Page1/Character/Figure").enabled);
        return paint;
    }

    private static CRMainMenu OpenMenu()
    {
        var menu = App.Find<CRMainMenu>("CRMainMenu");
        App.Type("tap CRMainMenu/MainMenuButton");
        App.Until(() => menu.IsShow && !menu.IsPlaying);
        return menu;
    }

    /// <summary>
    /// Counts the one-shots with this clip name across all of the sound manager's sources, so every
    /// earlier play of the same clip is included in the count.
    /// </summary>
    private static int Count(string clip)
    {
        return App.OneShots().Count(x => x == clip);
    }

    /// <summary>
    /// Whether the object's local rotation is the one of these x and y angles (angles read back
    /// from the engine may name the same rotation differently).
    /// </summary>
    private static bool IsTurnedTo(GameObject target, float x, float y)
    {
        Quaternion a = target.transform.localRotation;
        Quaternion b = Quaternion.Euler(x, y, 0f);
        // For unit quaternions, the absolute dot product is 1 for the same rotation; taking the
        // absolute value makes q and -q match, since both name one turn. Example: Euler(180, 0, 0)
        // gives (1, 0, 0, 0), and a reading of (-1, 0, 0, 0) has dot -1 yet passes. The 0.9999
        // threshold allows for small numeric drift.
        return Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.9999f;
    }

    private static UIParentControl ParentControl(float timeToClose)
    {
        var control = new GameObject("ParentControl").AddComponent<UIParentControl>();
        control.QestionText = Label("Question", control.transform);
        control.AnswerText = Label("Answer", control.transform);
        control.TimerText = Label("Timer", control.transform);
        control.TimeToClose = timeToClose;
        return control;
    }

    private static Text Label(string name, Transform parent)
    {
        var label = new GameObject(name).AddComponent<Text>();
        // The label is set as a child through Transform.parent, so it sits under the control.
        label.transform.parent = parent;
        return label;
    }

    /// <summary>
    /// The answer to a question like "3 + 4 = ?".
    /// </summary>
    private static int Solve(string question)
    {
        // Example: "3 + 4 = ?" splits on single spaces into 3, +, 4, =, ?; parts 0 and 2 are the
        // numbers and part 1 is the operator, giving 7. Any other operator falls to integer
        // division, so "7 / 2" gives 3.
        string[] parts = question.Split(' ');
        int a = int.Parse(parts[0]), b = int.Parse(parts[2]);
        switch (parts[1])
        {
            case "+": return a + b;
            case "-": return a - b;
            case "*": return a * b;
            default: return a / b;
        }
    }
}
