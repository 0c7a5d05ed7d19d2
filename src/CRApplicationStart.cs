/*
 * Loads the global settings, applies them to the sound manager and starts the intro, then runs the
 * preloader. When the preloader's duration callback fires, a screen fade runs; at the fade's high
 * point, the preloader is hidden, the main menu is shown and the book-menu ambient sound starts.
 */
using UnityEngine;

public class CRApplicationStart : MonoBehaviour 
{
    void Start()
    {
        // Load global settings
        CRGlobalSettings.LoadSettings();

        var soundManager = GameObject.FindObjectOfType<CRSoundManager>();
        soundManager.IsMusicEnabled = CRGlobalSettings.IsMusicEnabled;
        soundManager.IsSoundEnabled = CRGlobalSettings.IsSoundEnabled;
        soundManager.PlayIntro();

        var preloader = GameObject.FindObjectOfType<CRPreloader>();
        preloader.Play();
        preloader.LoadScenes();
        preloader.OnDurationTimeLeftCallback = delegate
        {
            var screenFadeEffect = GameObject.FindObjectOfType<CRScreenFadeEffect>();
            screenFadeEffect.OnFadeGetHigh = delegate
            {
                // Hide preloader
                preloader.Stop();

                GameObject.FindObjectOfType<CRMainMenu>().IsVisible = true;

                // Play book menu ambient sound
                soundManager.PlayBookMenuAmbient();
            };
            screenFadeEffect.Fade(); 
        };
    }
}
