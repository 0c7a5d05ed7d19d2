/*
 * Turns a short left-button press and release on the attached camera's view into a tap, raycasts
 * it into the scene and hands the hit collider to whichever tap responders it or its parent
 * carries, passing along the sound manager found at wake-up. A hit on a button whose name contains
 * "CRPaintExitScene" is handled on its own and ends the tap. Otherwise the parent's CRAction2, the
 * collider's CRAction3 and its ClickOrTapToExplode can each fire for the same hit.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Camera))]
public class CRActionHandler : MonoBehaviour
{
    /// <summary>
    /// The touch epsilon.
    /// </summary>
    public float TouchEpsilon = 0.03f;

    /// <summary>
    /// The sound manager.
    /// </summary>
    private CRSoundManager soundManager;

    /// <summary>
    /// Represents the begin touch position.
    /// </summary>
    private Vector3 beginTouchPosition;

    /// <summary>
    /// Represents the end touch position.
    /// </summary>
    private Vector3 endTouchPosition;

    /// <summary>
    /// Keeps this object across scene loads and finds the sound manager.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        this.soundManager = GameObject.FindObjectOfType<CRSoundManager>();
    }

    /// <summary>
    /// Called when the mouse or a finger has tapped on this transform, play all the required animations.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            this.beginTouchPosition = this.GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);
        }
        if (Input.GetMouseButtonUp(0))
        {
            this.endTouchPosition = this.GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);
            // Both positions are in viewport units, where 0..1 spans the screen, so the default
            // 0.03 allows about 3% of the view between press and release. A drag from (0.10, 0.10)
            // to (0.20, 0.10) has distance 0.1, so it counts as a drag and is ignored.
            if (Vector3.Distance(beginTouchPosition, endTouchPosition) > this.TouchEpsilon)
            {
                return;
            }

            RaycastHit raycastHit;
            // The ray length is the span between the clip planes; for example, a far plane of 1000
            // and a near plane of 0.3 give 999.7.
            if (Physics.Raycast(this.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition),
                out raycastHit, (this.GetComponent<Camera>().farClipPlane - this.GetComponent<Camera>().nearClipPlane)))
            {
                var parentTransform = raycastHit.collider.transform.parent;
                var action2 = parentTransform != null ? parentTransform.GetComponent<CRAction2>() : null;
                var action3 = raycastHit.collider.GetComponent<CRAction3>();
                var particle = raycastHit.collider.GetComponent<ClickOrTapToExplode>();

                var button = raycastHit.collider.GetComponent<CRButton>();
                if (button != null && button.name.Contains("CRPaintExitScene"))
                {
                    var paintInterface = GameObject.FindObjectOfType<CRPaintInterface>();
                    if (paintInterface != null && paintInterface.IsGameMode)
                    {
                        button.DoTouchAnimation();
                        // The exit only happens when the button's touch animation calls back;
                        // outside game mode, the tap is swallowed with nothing done.
                        button.OnTouchAnimationComplete = (CRButton targetButton) =>
                        {
                            paintInterface.ExitGameMode();
                        };
                    }

                    return;
                }

                var animationConnector = raycastHit.collider.GetComponent<CRAction2AnimationConnector>();
                // CRAction2 is looked up on the parent while the connector is looked up on the
                // collider itself, and both are needed for this path.
                if (action2 != null && animationConnector != null)
                {
                    action2.Play(animationConnector, this.soundManager);
                }
                if (action3 != null)
                {
                    action3.Play(this.soundManager);
                }
                if (particle != null)
                {
                    particle.StartExplosion(this.soundManager);
                }
            }
        }
    }
}
