using System;
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the app as the start does: the example's scenes, the player's frames and typed commands.
/// The player is global, so each test starts the app afresh.
/// </summary>
public static class App
{
    private static bool registered;
    private static StringWriter log = new StringWriter();

    /// <summary>
    /// What the app printed since the last start.
    /// </summary>
    public static string Log
    {
        get { return log.ToString(); }
    }

    /// <summary>
    /// A fresh start with an empty data folder, or with the one given (a later start of the same app).
    /// Returns once the book menu shows, unless told not to wait.
    /// </summary>
    public static string Start(string dataPath = null, bool waitForMenu = true)
    {
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }

        Player.Reset();
        SoomlaStore.Reset();
        CRGlobalSettings.IsMusicEnabled = true;
        CRGlobalSettings.IsSoundEnabled = true;
        UIParentControl.Instance = null;
        log = new StringWriter();
        Console.SetOut(log);

        Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
        Application.LoadLevelAsync(Scenes.StartScene);
        Player.Frame();
        // The job allows a shorter logo time than the scene's.
        Find<CRPreloader>("CRPreloader").DurationTime = 100;

        if (waitForMenu)
        {
            Until(() => Find<CRMainMenu>("CRMainMenu") != null && Find("CRMainMenu/MainMenuButton").activeInHierarchy && !Find<CRPreloader>("CRPreloader").IsPlaying);
        }

        return Application.persistentDataPath;
    }

    /// <summary>
    /// Opens a page of the first book from the shelf and returns once it is on the canvas.
    /// </summary>
    public static CRPaintInterface OpenPage(int page = 0)
    {
        Type("tap CRBooksMenu/CRBooksContainer/Book1/ShowButton");
        Until(() => Find<Renderer>("CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_Book1Page1").enabled);
        Type("tap CRBooksMenu/CRBooksContainer/Book1/Panel/MarkerPreview_" + Scenes.BookPages[0][page]);
        Until(() => Find("CRPaintInterface") != null && !Find<CRPreloader>("CRPreloader").IsPlaying && Find("CRMainMenu/MainMenuButton").activeInHierarchy);
        // The canvas takes the page on the frame after.
        Player.Frame();
        return Find<CRPaintInterface>("CRPaintInterface");
    }

    public static void Type(params string[] lines)
    {
        var commands = new Commands(Console.Out);
        foreach (string line in lines)
        {
            commands.Run(line);
        }
    }

    public static GameObject Find(string path)
    {
        return Commands.Find(path);
    }

    public static T Find<T>(string path) where T : class
    {
        GameObject gameObject = Find(path);
        return gameObject == null ? null : gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Runs frames until the condition holds, and fails the test when it never does.
    /// </summary>
    public static void Until(Func<bool> condition, float timeoutSeconds = 10f)
    {
        Assert.True(Player.RunUntil(condition, timeoutSeconds), "the awaited state never came");
    }

    /// <summary>
    /// Every one-shot that the sound manager's sound sources played.
    /// </summary>
    public static string[] OneShots()
    {
        return Find("CRSoundManager").GetComponentsInChildren<AudioSource>().SelectMany(x => x.OneShots).Select(x => x.name).ToArray();
    }
}
