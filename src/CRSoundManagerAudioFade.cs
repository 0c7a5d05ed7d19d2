/*
 * Fades a required AudioSource's volume linearly in on Play and out on Stop over FadeTime
 * milliseconds. Timing uses the system clock scaled by Time.timeScale. Stop only starts the fade;
 * the source actually stops when the volume reaches zero.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CRSoundManagerAudioFade : MonoBehaviour
{
    private AudioSource audioSource;
    private bool isPlaying;
    private bool isPlayFade;
    private bool isStopFade;
    private long startTime;
    public int FadeTime = 3000;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        // Volume starts at 0, so the first Play fades in from silence.
        audioSource.volume = 0;
    }

    void Update()
    {
        if (isPlayFade || isStopFade)
        {
            long deltaTime = System.DateTime.Now.Ticks - startTime;
            long fadeTimeTicks = System.TimeSpan.FromMilliseconds(FadeTime * Time.timeScale).Ticks;
            // With FadeTime 2000 at timeScale 1, one second in gives alpha 0.5. The fade-out
            // starts from full volume, not from the current volume.
            float alpha = (float)deltaTime / fadeTimeTicks;

            if (isPlayFade)
            {
                audioSource.volume = 0f + alpha;

                if (alpha >= 1f)
                {
                    audioSource.volume = 1f;
                    isPlayFade = false;
                }
            }
            else if (isStopFade)
            {
                audioSource.volume = 1f - alpha;

                if (alpha >= 1f)
                {
                    audioSource.volume = 0f;
                    audioSource.Stop();
                    isStopFade = false;
                }
            }
        }
    }

    public bool IsPlaying
    {
        get { return isPlaying; }
    }

    public void Play(AudioClip audioClip, bool loop = true)
    {
        audioSource.clip = audioClip;
        audioSource.loop = loop;
        audioSource.Play();
        // Play cancels any running fade-out and restarts the fade-in from 0.
        isPlaying = true;
        isPlayFade = true;
        isStopFade = false;
        startTime = System.DateTime.Now.Ticks;
    }

    public void Stop()
    {
        isPlaying = false;
        isPlayFade = false;
        isStopFade = true;
        startTime = System.DateTime.Now.Ticks;
    }
}
