using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays every child particle system on tap and ignores new taps until the longest one finishes.
/// </summary>
public class CRAction3 : MonoBehaviour 
{
    /// <summary>
    /// Represents the audio clip played with the action.
    /// </summary>
    public AudioClip ActionAudioClip;

    /// <summary>
    /// Represents the collection of particle effects.
    /// </summary>
    private List<ParticleSystem> particleSystemList;

    /// <summary>
    /// Represents the the longest particle system fom #particleSystemList.
    /// </summary>
    private ParticleSystem particleSystemLongest;

    /// <summary>
    /// A method that is called once.
    /// </summary>
    private void Awake()
    {
        this.particleSystemList = new List<ParticleSystem>();
        
        // Only direct children are searched; particle systems deeper in the hierarchy are not
        // collected.
        foreach (Transform childTransform in this.transform)
        {
            var particleSystem = childTransform.GetComponent<ParticleSystem>();
            if (particleSystem != null) // if this child has the particle system.
            {
                // Stopped at load so effects appear only when tapped.
                particleSystem.Stop(true);
                this.particleSystemList.Add(particleSystem);
                
                // Keeps the child with the greatest duration; its isPlaying status in Play decides
                // whether the whole effect is still running.
                if (this.particleSystemLongest == null)
                {
                    this.particleSystemLongest = particleSystem;
                }
                else if (this.particleSystemLongest.duration < particleSystem.duration)
                {
                    this.particleSystemLongest = particleSystem;
                }
            }
        }
    }

    /// <summary>
    /// Plays the particular animations when the article is tapped.
    /// </summary>
    public void Play(CRSoundManager soundManager = null)
    {
        // Needs at least one child particle system, or particleSystemLongest is null here.
        if (this.particleSystemLongest.isPlaying)
        {
            return;
        }

        foreach (ParticleSystem particleSystem in this.particleSystemList)
        {
            particleSystem.Play(true);
        }

        if (soundManager != null && this.ActionAudioClip != null)
        {
            soundManager.PlaySound(this.ActionAudioClip);
        }
    }
}
