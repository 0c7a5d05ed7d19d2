/*
 * Checks the startup sequence and the loading of saved audio settings. One test watches the intro,
 * logo, fade and menu appear in turn, while the other writes a settings file into a fresh data
 * folder and restarts the app with it.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartPlaysIntroShowsLogoWhileLoadingThenMenuAndBookMusic()
    {
        // waitForMenu false returns before the menu appears, so the intro sound and logo can be
        // seen.
        App.Start(waitForMenu: false);
        Assert.Equal("Intro", App.Find<AudioSource>("CRSoundManager/Sound1").clip.name);
        Assert.True(App.Find("CRPreloader/StartLogo").activeSelf);

        App.Until(() => App.Find<CRBooksMenu>("CRBooksMenu") != null);
        // The logo stays up after the books menu exists, and the menu button is still hidden.
        Assert.True(App.Find("CRPreloader/StartLogo").activeSelf);
        Assert.False(App.Find("CRMainMenu/MainMenuButton").activeSelf);

        App.Until(() => App.Find("CRScreenFadeEffect/Plane").activeSelf);
        App.Until(() => !App.Find("CRPreloader/StartLogo").activeSelf);
        // The logo is hidden only once the fade plane is fully opaque.
        Assert.True(App.Find<Renderer>("CRScreenFadeEffect/Plane").material.GetColor("_Color").a >= 1f);
        Assert.True(App.Find("CRMainMenu/MainMenuButton").activeSelf);
        AudioSource music = App.Find<AudioSource>("CRSoundManager/Music1");
        Assert.Equal("BookMenuAmbient", music.clip.name);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void SettingsFileTurnsOffOnlyWhatItSavedAsFalse()
    {
        App.Start();
        Assert.True(App.Find<CRSoundManager>("CRSoundManager").IsMusicEnabled);
        Assert.True(App.Find<CRSoundManager>("CRSoundManager").IsSoundEnabled);

        // A unique folder per run keeps settings written by other runs out of this one.
        string dataPath = Path.Combine(Path.GetTempPath(), "app-tests", "settings-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        File.WriteAllText(Path.Combine(dataPath, "appglobalsettings.txt"), "MusicEnabled=False\nSoundEnabled=True\n");
        App.Start(dataPath);
        var soundManager = App.Find<CRSoundManager>("CRSoundManager");
        Assert.False(soundManager.IsMusicEnabled);
        Assert.True(soundManager.IsSoundEnabled);
        // With music off but sound on, the test still expects Sound1 to have no clip.
        Assert.Null(App.Find<AudioSource>("CRSoundManager/Sound1").clip);
        Assert.False(App.Find<AudioSource>("CRSoundManager/Music1").isPlaying);
    }
}
