using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gathers start, idle and tap clips into the legacy Animation component so they can be played by
/// name; the Animator stays disabled until idle is requested.
/// </summary>
public class CRAction : MonoBehaviour 
{
    /// <summary>
    /// Start animation clip collection
    /// </summary>
    public AnimationClip[] StartAnimationClipCollection;

    /// <summary>
    /// Idle animation clip collection
    /// </summary>
    public AnimationClip[] IdleAnimationClipCollection;

    /// <summary>
    /// Tap animation clip collection
    /// </summary>
    public AnimationClip[] TapAnimationClipCollection;

    /// <summary>
    /// Default animation clip
    /// </summary>
    public AnimationClip DefaultAnimationClip;

    /// <summary>
    /// The animator
    /// </summary>
    private Animator animator;

    /// <summary>
    /// The current animation name
    /// </summary>
    private string currentAnimationName;

    /// <summary>
    /// The idle animation time stopped
    /// </summary>
    private float idleAnimationTimeStopped;

    /// <summary>
    /// The index of the current start animation
    /// </summary>
    private int currentStartAnimationIndex;

    /// <summary>
    /// The index of the current idle animation
    /// </summary>
    private int currentIdleAnimationIndex;

    /// <summary>
    /// The index of the current tap animation
    /// </summary>
    private int currentTapAnimationIndex;

    /// <summary>
    /// Unity built in method
    /// </summary>
    private void Awake()
    {
        this.animator = this.GetComponent<Animator>();
        if (this.animator != null)
        {
            // Disabled so the Animator does not override the legacy Animation clips played by this
            // component.
            this.animator.enabled = false;
        }

        // Tap animations need a hit target for the camera raycast, so a MeshCollider is added only
        // when no collider exists.
        if (this.TapAnimationClipCollection.Length > 0)
        {
            Collider collider = this.gameObject.GetComponent<Collider>();
            if(collider == null)
            {
                this.gameObject.AddComponent<MeshCollider>();
            }
        }

        // Names already on an existing Animation component are skipped below, so clips of the same
        // name are not added twice.
        var animationStateList = new List<string>();
        var animation = this.gameObject.GetComponent<Animation>();
        if (animation == null)
        {
            animation = this.gameObject.AddComponent<Animation>();
        }
        else
        {
            foreach (AnimationState animationState in this.GetComponent<Animation>())
            {
                animationStateList.Add(animationState.name);
            }
        }

        if (this.DefaultAnimationClip != null && !animationStateList.Contains(this.DefaultAnimationClip.name))
        {
            animation.AddClip(this.DefaultAnimationClip, this.DefaultAnimationClip.name);
            // Puts the default clip one layer above the rest, so it wins over clips on lower
            // layers while it plays.
            this.GetComponent<Animation>()[this.DefaultAnimationClip.name].layer++;
        }

        foreach (AnimationClip animationClip in this.StartAnimationClipCollection)
        {
            if (!animationStateList.Contains(animationClip.name))
            {
                animation.AddClip(animationClip, animationClip.name);
            }
        }
        foreach (AnimationClip animationClip in this.IdleAnimationClipCollection)
        {
            if (!animationStateList.Contains(animationClip.name))
            {
                animation.AddClip(animationClip, animationClip.name);
            }
        }
        foreach (AnimationClip animationClip in this.TapAnimationClipCollection)
        {
            if (!animationStateList.Contains(animationClip.name))
            {
                animation.AddClip(animationClip, animationClip.name);
            }
        }
    }

    /// <summary>
    /// Plays the default animation
    /// </summary>
    public void PlayDefaultAnimation()
    {
        if(!this.DefaultAnimationClip)
        {
            return;
        }

        this.GetComponent<Animation>().Play(this.DefaultAnimationClip.name);
    }

    /// <summary>
    /// Plays the start animation
    /// </summary>
    public void PlayStartAnimation()
    {
        // Start clips cycle in order; the index wraps to 0 once it passes the end. With three
        // clips, calls play 0, 1, 2, 0 and so on.
        var length = this.StartAnimationClipCollection.Length;
        if (length == 0)
        {
            return;
        }
        else if (this.currentStartAnimationIndex >= length)
        {
            this.currentStartAnimationIndex = 0;
        }

        // PlayNow starts this clip right away instead of waiting for the queue.
        this.GetComponent<Animation>().PlayQueued(this.StartAnimationClipCollection[this.currentStartAnimationIndex].name, QueueMode.PlayNow);
        this.currentStartAnimationIndex++;
    }

    /// <summary>
    /// Plays the idle animation
    /// </summary>
    public void PlayIdleAnimation()
    {
        // Idle playback is left to the Animator, which was disabled in Awake; without an Animator
        // this does nothing.
        if (this.animator != null)
        {
            this.animator.enabled = true;
        }
    }

    /// <summary>
    /// Plays the tap animation
    /// </summary>
    public void PlayTapAnimation()
    {
        // Tap clips cycle the same way as start clips, wrapping to 0 at the end.
        var length = this.TapAnimationClipCollection.Length;
        if (length == 0)
        {
            return;
        }
        else if (this.currentTapAnimationIndex >= length)
        {
            this.currentTapAnimationIndex = 0;
        }

        // Blends toward weight 0.5 over 0.3 seconds, so the tap clip mixes with what is playing
        // rather than replacing it.
        this.GetComponent<Animation>().Blend(this.TapAnimationClipCollection[this.currentTapAnimationIndex].name, 0.5f, 0.3f);
        this.currentTapAnimationIndex++;
    }
}
