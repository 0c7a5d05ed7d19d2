using UnityEngine;

/// <summary>
/// A control with two faces: Open turns it over by 180 degrees about its own y axis and Close
/// turns it back, through a CRAutoRotation on the same object.
/// </summary>
[RequireComponent(typeof(CRAutoRotation))]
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
    /// The angles of the closed side.
    /// </summary>
    private Vector3 closedRotation;

    /// <summary>
    /// Unity method.
    /// </summary>
    private void Awake()
    {
        autoRotation = GetComponent<CRAutoRotation>();
        autoRotation.AtLocal = true;
        closedRotation = transform.localEulerAngles;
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
        Turn(new Vector3(closedRotation.x, closedRotation.y + 180f, closedRotation.z));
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
        Turn(closedRotation);
    }

    /// <summary>
    /// Turns the control from where it stands to the angles; a turn still running is stopped first,
    /// since CRAutoRotation ignores a new play while it runs.
    /// </summary>
    private void Turn(Vector3 endRotation)
    {
        autoRotation.Stop();
        autoRotation.Play(transform.localEulerAngles, endRotation);
    }
}
