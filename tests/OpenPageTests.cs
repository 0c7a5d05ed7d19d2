/*
 * Follows one tap on a page preview of the first book all the way to the paint screen. The
 * preloader plays while the menu button is hidden. Once loading ends, both page scenes exist and
 * the canvas shows the tapped page. The marker gallery holds both pages but stays disabled.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OpenPageTests
{
    [Fact]
    public void TapOnPageOfBoughtBookHidesMenuLoadsScenesAndOpensPageWithGallery()
    {
        App.Start();
        App.Type("tap CRBooksMenu/CRBooksContainer/Book1/ShowButton");
        App.Until(() => App.Find<Renderer>("CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page2").enabled);
        App.Type("tap CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page2");
        App.Until(() => App.Find<CRPreloader>("CRPreloader").IsPlaying);
        Assert.False(App.Find("CRMainMenu/MainMenuButton").activeSelf);

        App.Until(() => App.Find("CRPaintInterface") != null && !App.Find<CRPreloader>("CRPreloader").IsPlaying);
        // Without this frame, the texture check below would still see the canvas as it was before
        // the page reached it.
        Player.Frame();
        Assert.NotNull(App.Find("Book1Page1"));
        Assert.NotNull(App.Find("Book1Page2"));
        Assert.True(App.Find("CRMainMenu/MainMenuButton").activeSelf);
        Assert.Equal("Book1Page2", App.Find<Renderer>("CRPaintInterface/CRPaint/Canvas").material.GetTexture("_MainTex").name);
        var gallery = App.Find("CRPaintInterface/CRMarkerGallerey");
        Assert.Equal(new[] { "MarkerPreview_Book1Page1", "MarkerPreview_Book1Page2" },
            gallery.GetComponentsInChildren<CRMarkerGallereyItem>(true).Select(x => x.name).ToArray());
        Assert.False(gallery.GetComponent<CRMarkerGallerey>().enabled);
        // Only the menu's own camera draws the menu's layer.
        Assert.Equal(0, App.Find<Camera>("CRPaintInterface").cullingMask & (1 << 24));
    }
}
