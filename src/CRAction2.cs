using UnityEngine;

/// <summary>
/// Forwards a tap to a connector that drives this object's Animator; the idle state name tells the
/// connector when an action may start.
/// </summary>
public class CRAction2 : MonoBehaviour
{
    /// <summary>
    /// The animation name of the idle.
    /// </summary>
    public string IdleAnimationName;

    /// <summary>
    /// The sound folder name.
    /// </summary>
    public string SoundFolderName;

    /// <summary>
    /// the animator of this transform.
    /// </summary>
    private Animator animator;

    /// <summary>
    /// Indicates that the next tap is the first one.
    /// </summary>
    private bool isFirstTap;

    /// <summary>
    /// Called when a script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        this.animator = this.GetComponent<Animator>();
    }

    /// <summary>
    /// Called before the first frame update.
    /// </summary>
    void Start()
    {
        this.ResetTapCounter();
    }

    /// <summary>
    /// Called when the object becomes enabled.
    /// </summary>
    void OnEnable()
    {
        this.ResetTapCounter();
    }

    /// <summary>
    /// Reset the action counter.
    /// </summary>
    public void ResetTapCounter()
    {
        // isFirstTap is set here on Start and on every enable, so each activation begins with the
        // flag true.
        this.isFirstTap = true;
    }

    /// <summary>
    /// Lets the connector component play its next action on this animator.
    /// </summary>
    public void Play(CRAction2AnimationConnector animationConnector, CRSoundManager soundManager = null)
    {
        // animationConnector must not be null; the caller passes the hit collider's connector only
        // when it carries one.
        animationConnector.Play(this.animator, this.IdleAnimationName, soundManager);
    }
}
