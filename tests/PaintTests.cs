/*
 * Drives the paint screen through simulated pointer presses, typed tap and drag commands and
 * waits, and checks results on the brush and canvas materials, the brush size and move sliders,
 * the clear confirmation, the gallery's saved files and run mode. Each test starts the app afresh
 * and opens the first page through App before acting. Pointer positions are the canvas centre on
 * screen plus offsets in canvas units scaled to pixels, so the expected texture coordinates can be
 * worked out by hand. Saved files are looked for in the data folder that App.Start returns.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PaintTests
{
    /// <summary>
    /// Scene path of the canvas object, joined into typed commands and passed to Find and
    /// ScreenPoint.
    /// </summary>
    private const string Canvas = "CRPaintInterface/CRPaint/Canvas";

    [Fact]
    public void PressOnCanvasPaintsInPencilColourInsideRegionUnderPressFollowsPointerUntilRelease()
    {
        App.Start();
        CRPaint paint = App.OpenPage().GetComponentInChildren<CRPaint>();
        Renderer brush = App.Find<Renderer>("CRPaintInterface/CRPaint/Brush");
        Color pencilColour = App.Find<CRPaintPencil>("CRPaintInterface/Pencil1").Color;
        // Screen position of the canvas object's centre; every offset below is measured in canvas
        // units from here, so a zero offset lands on texture coordinate (0.5, 0.5).
        Vector3 centre = Commands.ScreenPoint(App.Find(Canvas)).Value;
        // The paint camera shows 2 units over the screen's 768 pixels: the unit canvas is 384 pixels.
        float pixelsPerCanvas = 384f;
        // Before any press the brush is hidden and nothing counts as modified, so the later true
        // values can only come from the press.
        Assert.False(brush.enabled);
        Assert.False(paint.CanvasWasModified);

        // Upper left quarter of the page: the region of alpha 1.
        Player.SetPointer(centre + new Vector3(-0.25f, 0.25f, 0f) * pixelsPerCanvas, true);
        Player.Frame();
        Assert.True(brush.enabled);
        Assert.Equal(pencilColour, brush.material.GetColor("_Color"));
        // _CanvasMask carries the region value under the brush; the third argument compares to
        // three decimal places.
        Assert.Equal(1f, brush.material.GetFloat("_CanvasMask"), 3);
        Vector4 start = brush.material.GetVector("_BrushProperties");
        Assert.Equal(0.25f, start.x, 2);
        Assert.Equal(0.75f, start.y, 2);

        // Moving while still held must make the brush follow: offset (0.1, -0.2) gives 0.5 + 0.1 =
        // 0.6 and 0.5 - 0.2 = 0.3 in texture space.
        Player.SetPointer(centre + new Vector3(0.1f, -0.2f, 0f) * pixelsPerCanvas, true);
        Player.Frame();
        Vector4 moved = brush.material.GetVector("_BrushProperties");
        Assert.Equal(0.6f, moved.x, 2);
        Assert.Equal(0.3f, moved.y, 2);
        Assert.True(brush.enabled);
        Assert.Equal(1f, brush.material.GetFloat("_CanvasMask"), 3);

        // Same position with the press released: the brush hides, and only now must the canvas
        // count as modified.
        Player.SetPointer(centre + new Vector3(0.1f, -0.2f, 0f) * pixelsPerCanvas, false);
        Player.Frame();
        Assert.False(brush.enabled);
        Assert.True(paint.CanvasWasModified);
        // The page texture on the canvas has been replaced by a render texture holding the painted
        // result.
        Assert.IsType<RenderTexture>(App.Find<Renderer>(Canvas).material.GetTexture("_MainTex"));

        // Lower right quarter: the region of alpha 0.6.
        Player.SetPointer(centre + new Vector3(0.25f, -0.25f, 0f) * pixelsPerCanvas, true);
        Player.Frame();
        Assert.True(brush.enabled);
        Assert.Equal(0.6f, brush.material.GetFloat("_CanvasMask"), 3);
        Player.SetPointer(centre + new Vector3(0.25f, -0.25f, 0f) * pixelsPerCanvas, false);
        Player.Frame();
        Assert.False(brush.enabled);
    }

    [Fact]
    public void PencilTapPicksColourAndSelectionEraserPaintsWhiteAndTurnsSecondTapRestoresDefault()
    {
        App.Start();
        App.OpenPage();
        Material brush = App.Find<Renderer>("CRPaintInterface/CRPaint/Brush").material;
        Transform selection = App.Find("CRPaintInterface/PencilSelection").transform;
        CRTwoSideControl eraser = App.Find<CRTwoSideControl>("CRPaintInterface/PaintEraser");
        // Read before any tap, so that the second eraser tap can be checked against the brush's
        // starting modulation.
        float defaultModulation = brush.GetFloat("_Modulation");

        App.Type("tap CRPaintInterface/Pencil3");
        CRPaintPencil blue = App.Find<CRPaintPencil>("CRPaintInterface/Pencil3");
        Assert.Equal(blue.Color, brush.GetColor("_Color"));
        Assert.True(blue.IsActive);
        Assert.False(App.Find<CRPaintPencil>("CRPaintInterface/Pencil1").IsActive);
        // The selection marker must sit over the tapped pencil in x and y; z is not compared.
        Assert.Equal(blue.transform.position.x, selection.position.x, 3);
        Assert.Equal(blue.transform.position.y, selection.position.y, 3);

        // The eraser must give a white brush with modulation 1 and leave no pencil active.
        App.Type("tap CRPaintInterface/PaintEraser");
        Assert.Equal(new Color(1f, 1f, 1f), brush.GetColor("_Color"));
        Assert.Equal(1f, brush.GetFloat("_Modulation"));
        Assert.False(blue.IsActive);
        // Waits until the eraser stands at 180 degrees about y with its rotation finished, so the
        // next tap meets a settled control.
        App.Until(() => eraser.IsOpened && Mathf.Abs(eraser.transform.localEulerAngles.y - 180f) < 0.5f && !eraser.GetComponent<CRAutoRotation>().IsPlaying);

        // A second eraser tap must hand the brush back to the pencil marked as default, with its
        // colour, the saved modulation and the selection marker over it.
        App.Type("tap CRPaintInterface/PaintEraser");
        CRPaintPencil defaultPencil = App.Find<CRPaintPencil>("CRPaintInterface/Pencil2");
        Assert.True(defaultPencil.IsDefault);
        Assert.Equal(defaultPencil.Color, brush.GetColor("_Color"));
        Assert.Equal(defaultModulation, brush.GetFloat("_Modulation"));
        Assert.True(defaultPencil.IsActive);
        Assert.Equal(defaultPencil.transform.position.x, selection.position.x, 3);
        Assert.Equal(defaultPencil.transform.position.y, selection.position.y, 3);
        Assert.False(eraser.IsOpened);
        // The expression maps the angle into -180..180 so that both 0 and 360 pass: 359.8 gives
        // (539.8 % 360) - 180 = -0.2, and 0.3 gives 180.3 - 180 = 0.3, both under 0.5.
        App.Until(() => Mathf.Abs((eraser.transform.localEulerAngles.y + 180f) % 360f - 180f) < 0.5f && !eraser.GetComponent<CRAutoRotation>().IsPlaying);
    }

    [Fact]
    public void DraggingBrushSizeThumbSetsSizeWithinLimitsAndShowsMarkerWhileDragging()
    {
        App.Start();
        CRPaint paint = App.OpenPage().GetComponentInChildren<CRPaint>();
        Renderer marker = App.Find<Renderer>("CRPaintInterface/CRPaint/BrushMarker");
        // Screen point of the thumb's centre; every press below is a vertical pixel offset from
        // it.
        Vector3 thumb = Commands.ScreenPoint(App.Find("CRPaintInterface/BrushSizeScroll/Thumb")).Value;
        float startSize = paint.BrushSize;
        Assert.InRange(startSize, paint.MinBrushSize, paint.MaxBrushSize);
        Assert.False(marker.enabled);

        // Pressing on the thumb alone, with no movement yet, must show the size marker.
        Player.SetPointer(thumb, true);
        Player.Frame();
        Assert.True(marker.enabled);

        // Moving 30 pixels while held must change the size by more than the three-decimal
        // tolerance and keep it within the limits.
        Player.SetPointer(thumb + new Vector3(0f, 30f, 0f), true);
        Player.Frame();
        float upSize = paint.BrushSize;
        Assert.InRange(upSize, paint.MinBrushSize, paint.MaxBrushSize);
        Assert.NotEqual(startSize, upSize, 3);
        Assert.True(marker.enabled);

        // Past the ends of the track the size stays at its limits.
        Player.SetPointer(thumb + new Vector3(0f, 90f, 0f), true);
        Player.Frame();
        float topSize = paint.BrushSize;
        Player.SetPointer(thumb + new Vector3(0f, -90f, 0f), true);
        Player.Frame();
        float bottomSize = paint.BrushSize;
        // Sorting the two sizes lets the test pass whichever direction of the track maps to the
        // minimum; it requires only that one end gives exactly MinBrushSize and the other exactly
        // MaxBrushSize.
        Assert.Equal(new[] { paint.MinBrushSize, paint.MaxBrushSize }, new[] { topSize, bottomSize }.OrderBy(x => x).ToArray());
        Assert.True(marker.enabled);

        // Releasing at the same point hides the marker and keeps the size from the last held
        // frame.
        Player.SetPointer(thumb + new Vector3(0f, -90f, 0f), false);
        Player.Frame();
        Assert.False(marker.enabled);
        Assert.Equal(bottomSize, paint.BrushSize);

        // A scroll drawn by another camera than the main one is grabbed and moved through that camera.
        Camera sceneCamera = App.Find<Camera>("Book1Page1/SceneCamera");
        var scroll = new GameObject("SceneScroll");
        // Kept inactive while being built, so that RenderCamera and OnScroll are set before
        // SetActive(true) enables the scroll.
        scroll.SetActive(false);
        // The scroll gets a Track child and a Thumb child; the thumb carries a collider and a
        // CRButton so that a press can hit it.
        new GameObject("Track").transform.parent = scroll.transform;
        var sceneThumb = new GameObject("Thumb", typeof(BoxCollider), typeof(CRButton));
        sceneThumb.transform.parent = scroll.transform;
        var sceneScroll = scroll.AddComponent<CRVerticalScroll>();
        sceneScroll.RenderCamera = sceneCamera;
        // -1 marks that OnScroll has not run yet; any reported value replaces it.
        float value = -1f;
        sceneScroll.OnScroll = x => value = x;
        scroll.SetActive(true);
        // The press point comes from the scene camera rather than the main one, so the thumb is
        // found only if the scroll tests presses through its RenderCamera.
        Vector3 press = sceneCamera.WorldToScreenPoint(sceneThumb.transform.position);
        Player.SetPointer(press, true);
        Player.Frame();
        Player.SetPointer(press + new Vector3(0f, 10f, 0f), true);
        Player.Frame();
        // A 10-pixel upward drag must have called OnScroll with a value between 0.01 and 0.49: the
        // -1 is gone, and the value is neither zero nor large.
        Assert.InRange(value, 0.01f, 0.49f);
        // The thumb's new screen y, seen through the scene camera, must equal the pointer's y to
        // one decimal place, so the thumb tracks the pointer exactly.
        Assert.Equal(press.y + 10f, sceneCamera.WorldToScreenPoint(sceneThumb.transform.position).y, 1);
    }

    [Fact]
    public void ZoomInDoublesCanvasAndShowsMoveSlidersWhichPanItZoomOutRestoresWholeCanvas()
    {
        App.Start();
        CRPaint paint = App.OpenPage().GetComponentInChildren<CRPaint>();
        // The thumbs of both move sliders are hidden at scale 1 and must appear only after zooming
        // in.
        Renderer horizontalThumb = App.Find<Renderer>("CRPaintInterface/MoveHorizontalScroll/Thumb");
        Renderer verticalThumb = App.Find<Renderer>("CRPaintInterface/MoveVerticalScroll/Thumb");
        Assert.False(horizontalThumb.enabled);
        Assert.False(verticalThumb.enabled);

        App.Type("tap CRPaintInterface/ZoomIn");
        // The zoom is awaited over frames, and the exact comparison requires CanvasScale to land
        // on 2 rather than only approach it.
        App.Until(() => paint.CanvasScale == 2f);
        Assert.True(horizontalThumb.enabled);
        Assert.True(verticalThumb.enabled);
        // Zooming in must leave the canvas centred.
        Assert.Equal(Vector2.zero, paint.CanvasPosition);

        // A thumb moved a share of its track moves the canvas that share the other way (each track
        // is a unit long, 384 pixels on screen), bringing that side of the page into view.
        App.Type("drag CRPaintInterface/MoveHorizontalScroll/Thumb 60 0");
        Assert.Equal(-60f / 384f, paint.CanvasPosition.x, 3);
        Assert.Equal(0f, paint.CanvasPosition.y, 3);
        // The vertical drag may change only y, to the same -60/384, and must leave x where the
        // first drag put it.
        App.Type("drag CRPaintInterface/MoveVerticalScroll/Thumb 0 60");
        Assert.Equal(-60f / 384f, paint.CanvasPosition.x, 3);
        Assert.Equal(-60f / 384f, paint.CanvasPosition.y, 3);
        // The canvas object's local y must follow CanvasPosition.y, so the pan reaches the
        // transform and not only the property.
        Assert.Equal(paint.CanvasPosition.y, App.Find(Canvas).transform.localPosition.y, 3);
        Assert.Equal(2f, paint.CanvasScale);

        // A page taken from the gallery is drawn where the moved canvas is.
        CRMarkerGallerey gallery = App.Find<CRMarkerGallerey>("CRPaintInterface/CRMarkerGallerey");
        App.Type("tap CRPaintInterface/PaintGallerey");
        App.Until(() => gallery.enabled);
        App.Type("tap CRPaintInterface/CRMarkerGallerey/MarkerPreview_Book1Page2/MarkerGallereyItemPaintButton");
        App.Until(() => !gallery.enabled);
        Transform canvasCamera = App.Find("CRPaintInterface/CRPaint/CanvasCamera").transform;
        Transform pureCanvas = App.Find("CRPaintInterface/CRPaint/PureCanvas").transform;
        // After a page is picked from the gallery, the canvas camera's local x and y must equal
        // the pan and the plain canvas's x scale must be 2, so the new page keeps the zoom and the
        // pan.
        Assert.Equal(new[] { paint.CanvasPosition.x, paint.CanvasPosition.y, 2f }, new[] { canvasCamera.localPosition.x, canvasCamera.localPosition.y, pureCanvas.localScale.x });
        Assert.Equal(paint.CanvasPosition.y, pureCanvas.localPosition.y);

        // Zooming out must reset the pan to zero and hide both move thumbs again.
        App.Type("tap CRPaintInterface/ZoomOut");
        App.Until(() => paint.CanvasScale == 1f);
        Assert.Equal(Vector2.zero, paint.CanvasPosition);
        Assert.False(horizontalThumb.enabled);
        Assert.False(verticalThumb.enabled);
    }

    [Fact]
    public void ClearAsksFirstCancelKeepsPaintingOkRestoresOriginalPage()
    {
        App.Start();
        CRPaint paint = App.OpenPage().GetComponentInChildren<CRPaint>();
        CRPaintClearConfirm confirm = App.Find<CRPaintClearConfirm>("CRPaintInterface/CRPaintClearConfirm");
        Material canvas = App.Find<Renderer>(Canvas).material;
        // One tap on the canvas is enough to paint and turns its texture into a render texture;
        // that object is kept so its identity can be compared later.
        App.Type("tap " + Canvas);
        Texture painted = canvas.GetTexture("_MainTex");
        Assert.IsType<RenderTexture>(painted);
        Assert.False(confirm.IsShowed);

        App.Type("tap CRPaintInterface/PaintClear");
        App.Until(() => confirm.IsShowed);
        App.Type("tap CRPaintInterface/CRPaintClearConfirm/CancelButton");
        App.Until(() => !confirm.IsShowed);
        // Cancel must keep the very same texture object, not a copy of it.
        Assert.Same(painted, canvas.GetTexture("_MainTex"));

        App.Type("tap CRPaintInterface/PaintClear");
        App.Until(() => confirm.IsShowed);
        // OK must put back the page texture object that the scene supplies, both on the canvas and
        // as CRPaint's original texture.
        App.Type("tap CRPaintInterface/CRPaintClearConfirm/OkButton");
        App.Until(() => !confirm.IsShowed);
        Assert.Same(Scenes.Page("Book1Page1"), canvas.GetTexture("_MainTex"));
        Assert.Same(Scenes.Page("Book1Page1"), paint.OriginalTexture);
    }

    [Fact]
    public void GallerySavesPaintedPageShowsItOpensAnotherPageAndNextStartShowsSavedPreview()
    {
        string dataPath = App.Start();
        App.OpenPage();
        CRMarkerGallerey gallery = App.Find<CRMarkerGallerey>("CRPaintInterface/CRMarkerGallerey");
        const string item = "CRPaintInterface/CRMarkerGallerey/MarkerPreview_Book1Page";
        // The page is painted with one tap and then the gallery is opened; opening it must save
        // the painted page as a file in the data folder.
        App.Type("tap " + Canvas, "tap CRPaintInterface/PaintGallerey");
        App.Until(() => gallery.enabled);

        string file = Path.Combine(dataPath, "Book1Page1.png");
        Assert.True(File.Exists(file));
        // The file must begin with this fixed eight-byte sequence, so content was actually written
        // and not only an empty file created.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, File.ReadAllBytes(file).Take(8).ToArray());
        Assert.True(App.Find(item + "1").activeInHierarchy);
        // The gallery item for page 1 must show a separate Texture2D named after the page, not the
        // scene's own page object.
        Texture shown = App.Find<Renderer>(item + "1/MarkerGallereyItemPaintButton").material.GetTexture("_IdleStateMap");
        Assert.IsType<Texture2D>(shown);
        Assert.Equal("Book1Page1", shown.name);
        Assert.NotSame(Scenes.Page("Book1Page1"), shown);
        // The unpainted second page still shows the scene's own texture.
        Assert.Same(Scenes.Page("Book1Page2"), App.Find<Renderer>(item + "2/MarkerGallereyItemPaintButton").material.GetTexture("_IdleStateMap"));

        // Buttons other than an item's own do nothing while the gallery shows.
        App.Type("tap CRPaintInterface/PaintEraser", "tap CRPaintInterface/PaintClear", "wait 0.5");
        Assert.True(gallery.enabled);
        // The log holds the console output since the start, so exception text from any of those
        // taps would fail this check.
        Assert.DoesNotContain("Exception", App.Log);

        App.Type("tap " + item + "2/MarkerGallereyItemPaintButton");
        App.Until(() => !gallery.enabled);
        Assert.Same(Scenes.Page("Book1Page2"), App.Find<Renderer>(Canvas).material.GetTexture("_MainTex"));
        // The item for the page now on the canvas must be hidden, and opening an unpainted page
        // must write no file for it.
        Assert.False(App.Find(item + "2").activeSelf);
        Assert.False(File.Exists(Path.Combine(dataPath, "Book1Page2.png")));

        // Starting again with the same folder is a later start of the app, so the saved file must
        // now feed the shelf preview.
        App.Start(dataPath);
        const string preview = "CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page";
        App.Type("tap CRBooksMenu/CRBooksContainer/Book1/ShowButton");
        App.Until(() => App.Find<Renderer>(preview + "1").enabled);
        Texture saved = App.Find<CRMarkerPreviewItem>(preview + "1").PreviewTexture;
        Assert.Equal("Book1Page1", saved.name);
        Assert.NotSame(Scenes.Page("Book1Page1"), saved);
        // The saved preview must be a separate texture 64 pixels wide, while the preview of
        // unpainted page 2 is still the scene's own texture.
        Assert.Equal(64, saved.width);
        Assert.Same(Scenes.Page("Book1Page2"), App.Find<CRMarkerPreviewItem>(preview + "2").PreviewTexture);
    }

    [Fact]
    public void RunSavesPageOpensItsSceneWithPaintedTextureAndMusicExitGivesCanvasBack()
    {
        string dataPath = App.Start();
        CRPaintInterface paintInterface = App.OpenPage();
        CRPaint paint = paintInterface.GetComponentInChildren<CRPaint>();
        Renderer brush = App.Find<Renderer>("CRPaintInterface/CRPaint/Brush");
        Renderer figure = App.Find<Renderer>("Book1Page1/Character/Figure");
        // The figure stays hidden until the scene runs.
        Assert.False(figure.enabled);
        // One canvas tap paints, so running the scene has a painted page to save and apply.
        App.Type("tap " + Canvas, "tap CRPaintInterface/PaintRunScene");
        App.Until(() => paintInterface.IsGameMode);

        Assert.True(File.Exists(Path.Combine(dataPath, "Book1Page1.png")));
        // The painted texture on the figure must be a new Texture2D named after the page, and that
        // same object must also be on Body and on Skin's first material.
        Texture painted = figure.material.GetTexture("_MainTex");
        Assert.IsType<Texture2D>(painted);
        Assert.Equal("Book1Page1", painted.name);
        Assert.NotSame(Scenes.Page("Book1Page1"), painted);
        Assert.True(figure.enabled);
        Assert.Same(painted, App.Find<Renderer>("Book1Page1/Body").material.GetTexture("_MainTex"));
        Material[] skin = App.Find<Renderer>("Book1Page1/Skin").materials;
        Assert.Same(painted, skin[0].GetTexture("_MainTex"));
        // Skin's second material and the Frame get no texture, so only some material slots receive
        // the painted page.
        Assert.Null(skin[1].GetTexture("_MainTex"));
        Assert.Null(App.Find<Renderer>("Book1Page1/Frame").material.GetTexture("_MainTex"));
        // The second page's figure stays hidden, because only the page on the canvas is run.
        Assert.False(App.Find<Renderer>("Book1Page2/Character/Figure").enabled);

        Player.Frame();
        // One frame after the run starts, the figure must be part-way through fading in, neither
        // at 0 nor yet at 1.
        Assert.InRange(figure.material.GetFloat("_Fade"), 0.01f, 0.99f);
        App.Until(() => figure.material.GetFloat("_Fade") >= 1f);
        // Among the sound manager's sources, one whose name contains Music must be playing the
        // page's own clip.
        Assert.Contains(App.Find("CRSoundManager").GetComponentsInChildren<AudioSource>(),
            x => x.name.Contains("Music") && x.isPlaying && x.clip != null && x.clip.name == "Book1Page1Music");

        Assert.False(paint.IsEnabled);
        Assert.False(App.Find<CRMainMenu>("CRMainMenu").IsEnabled);
        // While the scene runs, a press on the canvas must not show the brush; the release that
        // follows leaves no press held into the exit step.
        Vector3 canvas = Commands.ScreenPoint(App.Find(Canvas)).Value;
        Player.SetPointer(canvas, true);
        Player.Frame();
        Assert.False(brush.enabled);
        Player.SetPointer(canvas, false);
        Player.Frame();

        App.Type("tap Book1Page1/CRPaintExitScene");
        // Exit must first start the fade back down, and leaving game mode must end with _Fade at
        // exactly 0 and the figure hidden.
        App.Until(() => figure.material.GetFloat("_Fade") < 1f);
        App.Until(() => !paintInterface.IsGameMode);
        Assert.Equal(0f, figure.material.GetFloat("_Fade"));
        Assert.False(figure.enabled);
        Assert.True(paint.IsEnabled);
        Assert.True(App.Find<CRMainMenu>("CRMainMenu").IsEnabled);

        // After the exit, the same press on the canvas must paint again.
        Player.SetPointer(canvas, true);
        Player.Frame();
        Assert.True(brush.enabled);

        // A fade that starts shown fades out from there.
        var shown = new GameObject("Shown");
        shown.AddComponent<MeshRenderer>().material = new Material("Shown");
        Material material = shown.GetComponent<Renderer>().material;
        material.SetFloat("_Fade", 0f);
        shown.AddComponent<CRNoiseFade>().Hide();
        Player.Frame();
        Assert.InRange(material.GetFloat("_Fade"), 0.9f, 0.99f);
    }
}
