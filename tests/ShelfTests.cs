/*
 * Drives the running app through scripted taps, drags and waits to check the book shelf, the store
 * and the restore-purchases button. Each test calls App.Start first, then finds scene objects by
 * slash-separated paths built from the Books and Restore prefixes. Asynchronous results are
 * awaited with App.Until polling a condition, and App.Log is searched for lines the store writes.
 * Store outcomes are steered through SoomlaStore.AnswersPaid, or by calling the store's string
 * message handlers directly. Both checks apply while the book is still for sale.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShelfTests
{
    /// <summary>
    /// The trailing slash lets child names be appended directly; TrimEnd removes it when the
    /// container itself is wanted.
    /// </summary>
    private const string Books = "CRBooksMenu/CRBooksContainer/";
    private const string Restore = "CRMainMenu/Container/RestorePurchases";

    [Fact]
    public void BookForSaleShowsStorePriceAndStaysNotBought()
    {
        App.Start();
        var book = App.Find<CRBook>(Books + "Book2");
        App.Until(() => book.PriceText.text == "$1.99");
        Assert.False(book.IsBought);
        Assert.True(App.Find(Books + "Book2/Buy/BuyButton").activeSelf);
    }

    [Fact]
    public void DragMovesBooksWithTheFingerAndTheFlickGlidesSlowingToAStop()
    {
        App.Start();
        Transform container = App.Find(Books.TrimEnd('/')).transform;
        Camera camera = App.Find<Camera>("CRBooksMenu");
        float start = container.position.y;
        // Converts 100 screen pixels into world units: the orthographic view is 2 *
        // orthographicSize units tall across Screen.height pixels, so with size 5 and a 1000 pixel
        // screen this is 100 * 10 / 1000 = 1 unit.
        float fingerTravel = 100f * 2f * camera.orthographicSize / Screen.height;

        // The drag command takes a start object and a pixel offset, here 100 pixels upward, and
        // the list must track the finger exactly while held.
        App.Type("drag " + Books + "Book1 0 100");
        Assert.Equal(start + fingerTravel, container.position.y, 3);

        // Records how far the container moves on each frame after release, so the glide can be
        // checked frame by frame.
        var steps = new List<float>();
        float previous = container.position.y;
        do
        {
            Player.Frame();
            steps.Add(container.position.y - previous);
            previous = container.position.y;
        }
        while (steps.Last() != 0f && steps.Count < 100);

        Assert.True(steps.Count > 3, "the list should glide on for a few frames");
        Assert.Equal(0f, steps.Last());
        // Starts at 1 and skips the final zero step, so every middle step must be upward and
        // strictly smaller than the one before it.
        for (int i = 1; i < steps.Count - 1; i++)
        {
            Assert.True(steps[i] > 0f && steps[i] < steps[i - 1], "the glide should go on the flick's way and slow");
        }
        Assert.True(container.position.y > start + fingerTravel);
        // After the glide has stopped, a further wait must not move the list again.
        App.Type("wait 0.3");
        Assert.Equal(previous, container.position.y);
    }

    [Fact]
    public void StillPressIsATapWhileDragFromShowButtonIsNotAndListStopsAtItsEnds()
    {
        App.Start();
        Transform container = App.Find(Books.TrimEnd('/')).transform;
        Camera camera = App.Find<Camera>("CRBooksMenu");
        var booksMenu = App.Find<CRBooksMenu>("CRBooksMenu");
        Vector3 start = container.position;

        App.Type("tap " + Books + "Book2/ShowButton");
        App.Until(() => App.Find(Books + "Book2/Panel").activeSelf);
        // A press with no movement opens the panel and must leave the list where it was.
        Assert.Equal(start.y, container.position.y, 4);

        // The list moves with the finger, so the release is still on the show button.
        App.Type("drag " + Books + "Book1/ShowButton 0 100");
        Assert.False(App.Find(Books + "Book1/Panel").activeSelf);
        Assert.Equal(start.y + 100f * 2f * camera.orthographicSize / Screen.height, container.position.y, 3);

        App.Type("drag " + Books + "Book2 0 -500");
        // A long downward drag pins the list at its lower limit, compared in viewport coordinates
        // against UpRange. The wait then confirms it does not spring away from that limit.
        Assert.Equal(booksMenu.UpRange, camera.WorldToViewportPoint(container.position).y, 4);
        App.Type("wait 0.3");
        Assert.Equal(booksMenu.UpRange, camera.WorldToViewportPoint(container.position).y, 4);

        float bottom = container.position.y;
        // 700 pixels converted to world units the same way as above; the list may move up but must
        // end at least 0.1 units short of this distance.
        float fingerTravel = 700f * 2f * camera.orthographicSize / Screen.height;
        App.Type("drag " + Books + "Book2 0 700");
        float top = container.position.y;
        Assert.True(top > bottom && top < bottom + fingerTravel - 0.1f, "the list should stop short of the finger at its top end");
        App.Type("wait 0.3");
        Assert.Equal(top, container.position.y, 4);
    }

    [Fact]
    public void ShowButtonSlidesPanelOpenMovingBooksBelowAndTurningHideButtonSecondTapClosesAndOpeningAnotherClosesIt()
    {
        App.Start();
        var book1 = App.Find<CRBook>(Books + "Book1");
        var book2 = App.Find<CRBook>(Books + "Book2");
        GameObject panel = App.Find(Books + "Book1/Panel");
        Transform hideButton = App.Find(Books + "Book1/HideButton").transform;
        // The first page preview renderer; its enabled flag shows when the panel has finished
        // opening.
        Renderer preview = App.Find<Renderer>(Books + "Book1/Panel/MarkerPreview_Book1Page1");
        float book2Y = book2.transform.localPosition.y;

        App.Type("tap " + Books + "Book1/ShowButton");
        // The panel is switched on at once, but the previews only become visible later, so both
        // states are checked.
        Assert.True(panel.activeSelf);
        Assert.False(preview.enabled);
        App.Until(() => preview.enabled);
        Assert.True(App.Find<Renderer>(Books + "Book1/Panel/MarkerPreview_Book1Page2").enabled);
        // Previews are scaled to 0.325 in x and y once shown.
        Assert.Equal(new[] { 0.325f, 0.325f }, new[] { preview.transform.localScale.x, preview.transform.localScale.y });
        Assert.Equal(1f, panel.GetComponent<Renderer>().material.GetFloat("_OpenPosition"));
        // Books below the opened one shift down by the panel's height, taken from its local y
        // scale.
        Assert.Equal(book2Y - panel.transform.localScale.y, book2.transform.localPosition.y, 3);
        // The hide button is rotated 180 degrees while the panel is open and back to 0 once it is
        // closed.
        Assert.Equal(180f, hideButton.localEulerAngles.z, 1);

        App.Type("tap " + Books + "Book1/ShowButton");
        Assert.False(preview.enabled);
        App.Until(() => !panel.activeSelf);
        Assert.Equal(book2Y, book2.transform.localPosition.y, 3);
        Assert.Equal(0f, hideButton.localEulerAngles.z, 1);

        App.Type("tap " + Books + "Book1/ShowButton");
        App.Until(() => preview.enabled);
        // Opening Book2 while Book1 is open must close Book1 and leave Book2 at its original
        // height.
        App.Type("tap " + Books + "Book2/ShowButton");
        App.Until(() => !panel.activeSelf && App.Find<Renderer>(Books + "Book2/Panel/MarkerPreview_Book2Page1").enabled);
        Assert.False(book1.PreviewIsShowed);
        Assert.True(book2.PreviewIsShowed);
        Assert.Equal(book2Y, book2.transform.localPosition.y, 3);
    }

    [Fact]
    public void BuyButtonAndUnboughtPageAskTheStoreWhichAnswersUnpaidSoBookStaysNotBoughtAndNothingOpens()
    {
        App.Start();
        var book = App.Find<CRBook>(Books + "Book2");
        GameObject buyButton = App.Find(Books + "Book2/Buy/BuyButton");

        // Without AnswersPaid the store reports no payment. Each purchase attempt writes one start
        // line to the log, counted by PurchasesStarted.
        App.Type("tap " + Books + "Book2/Buy/BuyButton");
        App.Until(() => PurchasesStarted() == 1);
        Assert.False(book.IsBought);
        Assert.True(buyButton.activeSelf);

        App.Type("tap " + Books + "Book2/ShowButton");
        App.Until(() => App.Find<Renderer>(Books + "Book2/Panel/MarkerPreview_Book2Page1").enabled);
        // Tapping a page of an unbought book starts a second purchase instead of opening the page,
        // so the count reaches 2. The preloader must stay idle, and no paint interface may appear.
        App.Type("tap " + Books + "Book2/Panel/MarkerPreview_Book2Page1");
        App.Until(() => PurchasesStarted() == 2);
        App.Type("wait 0.5");
        Assert.False(book.IsBought);
        Assert.True(buyButton.activeSelf);
        Assert.False(App.Find<CRPreloader>("CRPreloader").IsPlaying);
        Assert.Null(App.Find("CRPaintInterface"));
    }

    [Fact]
    public void PaidStoreBuysTheBookAndItsPageOpens()
    {
        App.Start();
        SoomlaStore.AnswersPaid = true;
        var book = App.Find<CRBook>(Books + "Book2");

        App.Type("tap " + Books + "Book2/Buy/BuyButton");
        // Waits for the payment log line, then lets one frame pass before the bought state is
        // checked.
        App.Until(() => App.Log.Contains("OnPaymentComplete: " + Scenes.ForSaleIdentifier));
        Player.Frame();
        Assert.True(book.IsBought);
        Assert.False(App.Find(Books + "Book2/Buy/BuyButton").activeSelf);

        App.Type("tap " + Books + "Book2/ShowButton");
        App.Until(() => App.Find<Renderer>(Books + "Book2/Panel/MarkerPreview_Book2Page2").enabled);
        App.Type("tap " + Books + "Book2/Panel/MarkerPreview_Book2Page2");
        // No bundle file exists here, so the page still opens after the missing-bundle message is
        // logged.
        Assert.False(App.Find<CRInAppPurchaseIdentifier>(Books + "Book2").IsAssetBundleDownloaded);
        Assert.Contains("Asset bundle does not exist", App.Log);
        App.Until(() => App.Find("CRPaintInterface") != null && !App.Find<CRPreloader>("CRPreloader").IsPlaying);
        Player.Frame();
        Assert.NotNull(App.Find("Book2Page1"));
        // The Book2Page1 object is loaded, while the canvas texture is set to the tapped page,
        // Book2Page2.
        Assert.Equal("Book2Page2", App.Find<Renderer>("CRPaintInterface/CRPaint/Canvas").material.GetTexture("_MainTex").name);
    }

    [Fact]
    public void StoreStringMessagesReachTheBooks()
    {
        App.Start();
        var store = App.Find<CRInAppPurchase>("CRInAppPurchase");
        var book = App.Find<CRBook>(Books + "Book2");
        GameObject buyButton = App.Find(Books + "Book2/Buy/BuyButton");
        GameObject progressBar = App.Find(Books + "Book2/ProgressBar");
        string id = Scenes.ForSaleIdentifier;
        App.Until(() => book.PriceText.text == "$1.99");

        // Messages are slash-separated strings starting with the product identifier. The test
        // expects "/1/1/false" to mark the book bought and "/1/0/false" to unmark it.
        store._OnPaymentEvent(id + "/1/1/false");
        Assert.True(book.IsBought);
        Assert.False(buyButton.activeSelf);
        store._OnPaymentEvent(id + "/1/0/false");
        Assert.False(book.IsBought);
        Assert.True(buyButton.activeSelf);

        // A download message carrying 0.5 shows the progress bar with its shader level at 0.5 and
        // keeps the book bought. A value of 1 hides the bar again.
        store._OnDownloadActive(id + "/2048/0.5");
        Assert.True(progressBar.activeSelf);
        Assert.Equal(0.5f, progressBar.GetComponent<Renderer>().material.GetFloat("_ProgressLevel"));
        Assert.True(book.IsBought);
        store._OnDownloadActive(id + "/2048/1");
        Assert.False(progressBar.activeSelf);
        // A failed download reverts the book to not bought and brings back the buy button.
        store._OnDownloadFailed(id);
        Assert.False(book.IsBought);
        Assert.True(buyButton.activeSelf);

        // Clearing the price first shows that the finished-products handler writes it back, even
        // when given an empty string.
        book.PriceText.text = string.Empty;
        store._OnRequestProductsFinished(string.Empty);
        Assert.Equal("$1.99", book.PriceText.text);
        store._OnRequestProductsError("x");
        Assert.Contains("OnRequestProdcutsError: x", App.Log);
    }

    [Fact]
    public void PageOfBoughtBookLoadsItsAssetBundleWhenTheFileExists()
    {
        // App.Start returns the data path under which the test places a one-byte book2.unity3d
        // bundle file.
        string dataPath = App.Start();
        SoomlaStore.AnswersPaid = true;
        Directory.CreateDirectory(Path.Combine(dataPath, "AssetBundles"));
        File.WriteAllBytes(Path.Combine(dataPath, "AssetBundles", "book2.unity3d"), new byte[] { 1 });
        App.Type("tap " + Books + "Book2/Buy/BuyButton");
        App.Until(() => App.Log.Contains("OnPaymentComplete: " + Scenes.ForSaleIdentifier));
        App.Type("tap " + Books + "Book2/ShowButton");
        App.Until(() => App.Find<Renderer>(Books + "Book2/Panel/MarkerPreview_Book2Page1").enabled);

        App.Type("tap " + Books + "Book2/Panel/MarkerPreview_Book2Page1");
        Assert.True(App.Find<CRInAppPurchaseIdentifier>(Books + "Book2").IsAssetBundleDownloaded);
        Assert.DoesNotContain("Asset bundle does not exist", App.Log);
        // The same bundle loads again, as it does when the shelf is opened anew.
        Assert.True(App.Find<CRInAppPurchaseIdentifier>(Books + "Book2").LoadAssetBundle());
    }

    [Fact]
    public void RestorePurchasesShowsLoadingAndLocksThenSaysOkAndItsTapClosesTheMenu()
    {
        App.Start();
        var menu = App.Find<CRMainMenu>("CRMainMenu");
        App.Type("tap CRMainMenu/MainMenuButton");
        // The restore button is only tapped after the menu is shown and has stopped animating.
        App.Until(() => menu.IsShow && !menu.IsPlaying);

        var button = App.Find<Button>(Restore);
        GameObject loading = App.Find(Restore + "/Loading");
        App.Type("tap " + Restore);
        // While the restore runs, the loading indicator shows and the button cannot be pressed.
        Assert.True(loading.activeSelf);
        Assert.False(button.interactable);

        App.Until(() => App.Find<Text>(Restore + "/Text").text == "Ok");
        Assert.False(loading.activeSelf);
        Assert.True(button.interactable);
        // Once the button reads "Ok", tapping it again hides the whole main menu.
        App.Type("tap " + Restore);
        Assert.False(menu.IsShow);
    }

    [Fact]
    public void FailedRestoreSaysTryAgainAndUnlocksTheButton()
    {
        App.Start();
        var menu = App.Find<CRMainMenu>("CRMainMenu");
        var button = App.Find<Button>(Restore);
        // Calls the menu methods directly instead of tapping, so the failure result can be
        // injected.
        menu.RestorePurchases();
        Assert.False(button.interactable);

        menu.OnRestorePurchasesFinished(false);
        Assert.Equal("Try again?", App.Find<Text>(Restore + "/Text").text);
        Assert.True(button.interactable);
        Assert.False(App.Find(Restore + "/Loading").activeSelf);
    }

    /// <summary>
    /// Counts occurrences across the whole log. Regex.Escape makes any special characters in the
    /// identifier match literally.
    /// </summary>
    private static int PurchasesStarted()
    {
        return Regex.Matches(App.Log, "OnItemPurchaseStarted => " + Regex.Escape(Scenes.ForSaleIdentifier)).Count;
    }
}
