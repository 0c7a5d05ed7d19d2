/*
 * Lists the material slot indices of a renderer that CRMarkerModel.Enable leaves without the main
 * texture.
 */
using UnityEngine;
using System;
using System.Linq;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class CRMarkerModelExcludedMaterials : MonoBehaviour
{
	public int[] ExcludedMaterialIndicies;

	public bool CheckMaterialOnExcludedList(int materialIndex)
	{
		return ExcludedMaterialIndicies.ToList().Contains(materialIndex);
	}
}
