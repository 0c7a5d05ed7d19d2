using UnityEngine;

/// <summary>
/// Excluding object from shader patching while renderer build
/// </summary>
public class CRExcludeObjectFromPatchTextured : MonoBehaviour
{
}
