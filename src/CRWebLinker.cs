using UnityEngine;

/// <summary>
/// Opens a web address in the browser: one given to it, or its own.
/// </summary>
public class CRWebLinker : MonoBehaviour
{
    /// <summary>
    /// The address opened when no other is given.
    /// </summary>
    public string Url;

    /// <summary>
    /// Opens the url, or Url when the url is null.
    /// </summary>
    public void GotoUrl(string url)
    {
        Application.OpenURL(url != null ? url : Url);
    }
}
