using UnityEngine;

/// <summary>
/// Cycles through action animations on one Animator layer, with an optional sound per action at the
/// same index.
/// </summary>
public class CRAction2AnimationConnector : MonoBehaviour
{
    /// <summary>
    /// Represents the animation layer number.
    /// </summary>
    public int AnimationLayer;

    /// <summary>
    /// Represents set of animation names.
    /// </summary>
    public string[] ActionAnimationNames;

    /// <summary>
    /// A list of audio clips that associated with each action.
    /// </summary>
    public AudioClip[] ActionAudioClips;

    /// <summary>
    /// Represents the index of the animation of the set
    /// </summary>
    private int currentAnimationIndex;

    /// <summary>
    /// Plays the next action animation and its sound.
    /// </summary>
    public void Play(Animator parentAnimator, string idleAnimationName, CRSoundManager soundManager = null)
    {
        // Return if there is not any action.
        if (this.ActionAnimationNames.Length <= 0)
        {
            return;
        }

        // Play the next action only while the idle state is playing.
        if (parentAnimator.GetCurrentAnimatorStateInfo(this.AnimationLayer).IsName(idleAnimationName))
        {
            // A tap during a running action is ignored, since the check above needs the layer to
            // be in the idle state.
            parentAnimator.Play(this.ActionAnimationNames[this.currentAnimationIndex], this.AnimationLayer);

            // Sounds are optional per action: a shorter clip array or null entries just play no
            // sound for that index.
            if(soundManager != null && this.ActionAudioClips != null && 
               this.currentAnimationIndex < this.ActionAudioClips.Length && this.ActionAudioClips[this.currentAnimationIndex] != null)
            {
                soundManager.PlaySound(this.ActionAudioClips[this.currentAnimationIndex]);
            }

            this.currentAnimationIndex++;
            
            // Wraps so actions repeat; with two names the order is 0, 1, 0, 1.
            if (this.currentAnimationIndex >= this.ActionAnimationNames.Length)
            {
                this.currentAnimationIndex = 0;
            }
        }
    }
}
