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
    /// Opens the url, or Url when the url is null; nothing is opened when the address is empty.
    /// </summary>
    public void GotoUrl(string url)
    {
        string address = url != null ? url : Url;

        if (!string.IsNullOrEmpty(address))
        {
            Application.OpenURL(address);
        }
    }
}
