using UnityEngine;

/// <summary>
/// Bursts a scene object on tap: its renderers hide, the particle systems under it play and its
/// sound plays; further taps do nothing until Restore makes it whole again.
/// </summary>
public class ClickOrTapToExplode : MonoBehaviour
{
    /// <summary>
    /// Represents the audio clip played with the explosion.
    /// </summary>
    public AudioClip ExplosionAudioClip;

    /// <summary>
    /// Indicates that the object is burst.
    /// </summary>
    private bool isExploded = false;

    /// <summary>
    /// Bursts the object; the sound plays through the sound manager when one is given.
    /// </summary>
    public void StartExplosion(CRSoundManager soundManager = null)
    {
        if (isExploded)
        {
            return;
        }

        isExploded = true;
        SetRenderersEnabled(false);

        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>(true))
        {
            particleSystem.Play(true);
        }

        if (soundManager != null && ExplosionAudioClip != null)
        {
            soundManager.PlaySound(ExplosionAudioClip);
        }
    }

    /// <summary>
    /// Makes the object whole again: its renderers show and its particle systems stop.
    /// </summary>
    public void Restore()
    {
        isExploded = false;
        SetRenderersEnabled(true);

        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>(true))
        {
            particleSystem.Stop(true);
        }
    }

    /// <summary>
    /// Shows or hides the object's renderers; those drawing a particle system are left alone, so
    /// the burst itself stays visible.
    /// </summary>
    private void SetRenderersEnabled(bool value)
    {
        foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>())
        {
            if (childRenderer.GetComponent<ParticleSystem>() == null)
            {
                childRenderer.enabled = value;
            }
        }
    }
}
