using UnityEngine;

/// <summary>
/// A control with two faces: Open turns it over by 180 degrees about its own y axis and Close
/// turns it back, through a CRAutoRotation on the same object.
/// </summary>
public class CRTwoSideControl : MonoBehaviour
{
    /// <summary>
    /// Indicates that the control shows its other face.
    /// </summary>
    private bool isOpened = false;

    /// <summary>
    /// The rotation that turns the control over.
    /// </summary>
    private CRAutoRotation autoRotation;

    /// <summary>
    /// The angles the current turn left at rest.
    /// </summary>
    private Vector3 turnStartRotation;

    /// <summary>
    /// The angles the current turn ends at.
    /// </summary>
    private Vector3 turnEndRotation;

    /// <summary>
    /// Unity method.
    /// </summary>
    private void Awake()
    {
        autoRotation = GetComponent<CRAutoRotation>();

        if (autoRotation == null)
        {
            autoRotation = gameObject.AddComponent<CRAutoRotation>();
        }

        autoRotation.AtLocal = true;
    }

    /// <summary>
    /// Gets a value indicating that the control shows its other face; it changes at the call of
    /// Open or Close, before the turn ends.
    /// </summary>
    public bool IsOpened
    {
        get
        {
            return isOpened;
        }
    }

    /// <summary>
    /// Turns the control over, 180 degrees about its y axis; does nothing when already open.
    /// </summary>
    public void Open()
    {
        if (isOpened)
        {
            return;
        }

        isOpened = true;
        Turn(180f);
    }

    /// <summary>
    /// Turns the control back, -180 degrees about its y axis; does nothing when already closed.
    /// </summary>
    public void Close()
    {
        if (!isOpened)
        {
            return;
        }

        isOpened = false;
        Turn(-180f);
    }

    /// <summary>
    /// Turns the control by the angle about its y axis from its current angles; a turn that is
    /// still running is stopped and played back to the angles it started from instead, since
    /// CRAutoRotation ignores a new play while it runs.
    /// </summary>
    private void Turn(float angle)
    {
        Vector3 currentRotation = transform.localEulerAngles;

        if (autoRotation.IsPlaying)
        {
            autoRotation.Stop();

            // The turn goes back where it came from, and a later reversal goes on to where it was
            // heading.
            Vector3 endRotation = turnStartRotation;
            turnStartRotation = turnEndRotation;
            turnEndRotation = endRotation;
            // The angles read back are kept within 0 to 360, so y is taken within half a turn of the
            // end angle to turn back the short way.
            float deltaY = (currentRotation.y - endRotation.y) % 360f;
            if (deltaY > 180f)
            {
                deltaY -= 360f;
            }
            else if (deltaY < -180f)
            {
                deltaY += 360f;
            }
            currentRotation = new Vector3(endRotation.x, endRotation.y + deltaY, endRotation.z);
        }
        else
        {
            turnStartRotation = currentRotation;
            turnEndRotation = new Vector3(currentRotation.x, currentRotation.y + angle, currentRotation.z);
        }

        autoRotation.Play(currentRotation, turnEndRotation);
    }
}
