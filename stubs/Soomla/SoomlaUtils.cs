// Plain stand-in for the store (billing) plug-in, written for this project: the log helper its
// store classes write their lines with.
using UnityEngine;

namespace Soomla
{
    /// <summary>
    /// Log lines of the store stand-in.
    /// </summary>
    public static class SoomlaUtils
    {
        public static void LogDebug(string tag, string message)
        {
            Debug.Log(tag + ": " + message);
        }
    }
}
