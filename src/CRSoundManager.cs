/*
 * An audio hub that survives scene loads and sorts its children by name into music faders and
 * sound sources. Music alternates between faders: each PlayMusic fades out the previous one and
 * fades the new clip in on the next, so two tracks can cross-fade. One-shot sounds rotate through
 * the sound sources in turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class CRSoundManager : MonoBehaviour
{
    private List<CRSoundManagerAudioFade> audioMusicList;
    private List<AudioSource> audioSoundList;
    private int currentAudioMusicIndex;
    private int currentAudioSoundIndex;
    public bool IsMusicEnabled = true;
    public bool IsSoundEnabled = true;
    public AudioClip Intro;
    public AudioClip LoadingAmbient;
    public AudioClip BookMenuAmbient; 
    public AudioClip PaintAmbient; 
    public AudioClip ButtonTouch;
    public int FadeTime = 2000;

	void Awake()
    {
        DontDestroyOnLoad(gameObject);
        audioMusicList = new List<CRSoundManagerAudioFade>();
        audioSoundList = new List<AudioSource>();

        // A child whose name contains both words counts as music, because "Music" is tested first.
        foreach (Transform child in transform)
        {
            if (child.name.Contains("Music"))
            {
                CRSoundManagerAudioFade audioSource = child.GetComponent<CRSoundManagerAudioFade>();
                // The manager's FadeTime overrides each fader's own value.
                audioSource.FadeTime = FadeTime;
                audioMusicList.Add(audioSource);
            }
            else if (child.name.Contains("Sound"))
            {
                audioSoundList.Add(child.GetComponent<AudioSource>());
            }
        }

        // -1 means no music has played yet, so the first PlayMusic stops nothing and starts index
        // 0.
        currentAudioMusicIndex = -1;
        currentAudioSoundIndex = 0;
	}

    public void PlayIntro()
    {
        if (Intro != null)
        {
            if (IsMusicEnabled)
            {
                // The intro plays on the first sound source, not on a music fader, after a
                // one-second delay, and it is gated by IsMusicEnabled.
                audioSoundList[0].clip = Intro;
                audioSoundList[0].loop = false;
                audioSoundList[0].PlayDelayed(1f);
            }
        }
    }

    public void PlayLoadingAmbient()
    {
        if (LoadingAmbient != null)
        {
            if (IsMusicEnabled)
            {
                PlayMusic(LoadingAmbient);
            }
        }
    }

    public void PlayBookMenuAmbient()
    {
        if (BookMenuAmbient != null)
        {
            if (IsMusicEnabled)
            {
                PlayMusic(BookMenuAmbient);
            }
        }
    }

    public void PlayPaintAmbient()
    {
        if (PaintAmbient != null)
        {
            if (IsMusicEnabled)
            {
                PlayMusic(PaintAmbient);
            }
        }
    }

    public void PlayButtonTouch()
    {
        if (ButtonTouch != null)
        {
            PlaySound(ButtonTouch);
        }
    }

    public void PlayMusic(AudioClip audioClip)
    {
        if (!IsMusicEnabled)
        {
            return;
        }

        int prevAudioMusicIndex = currentAudioMusicIndex;
        // With two faders the index runs -1, 0, 1, 0, so the old track fades out on one source
        // while the new one fades in on the other.
        currentAudioMusicIndex++;

        if (currentAudioMusicIndex >= audioMusicList.Count)
        {
            currentAudioMusicIndex = 0;
        }

        if (prevAudioMusicIndex >= 0)
        {
            audioMusicList[prevAudioMusicIndex].Stop();
        }

        audioMusicList[currentAudioMusicIndex].Play(audioClip, true);
    }

    public void StopMusic()
    {
        // The bounds check is needed because the index is -1 before any music has played.
        if (currentAudioMusicIndex >= 0 && currentAudioMusicIndex < audioMusicList.Count && audioMusicList[currentAudioMusicIndex].IsPlaying)
        {
            audioMusicList[currentAudioMusicIndex].Stop();
        }
    }

    public void PlaySound(AudioClip audioClip)
    {
        if (!IsSoundEnabled)
        {
            return;
        }

        audioSoundList[currentAudioSoundIndex].PlayOneShot(audioClip);
        // Round-robin over the sound sources: with three sources the order is 0, 1, 2, 0.
        currentAudioSoundIndex++;

        if (currentAudioSoundIndex >= audioSoundList.Count)
        {
            currentAudioSoundIndex = 0;
        }
    }
}
