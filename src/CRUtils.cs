using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers shared by the menus and the paint interface: preview grid layout, saved pictures in
/// application data and placing objects against the screen edges.
/// </summary>
public static class CRUtils
{
    /// <summary>
    /// Gets the number of previews per row of a square grid: the smallest row of at least 2 whose
    /// square holds all of them, e.g. 4 gives 2, 5 to 9 give 3.
    /// </summary>
    public static int GetRowLengthForMarkerPreviews(int count)
    {
        int rowLength = 2;

        while (rowLength * rowLength < count)
        {
            rowLength++;
        }

        return rowLength;
    }

    /// <summary>
    /// Lays the previews out in rows of rowLength, left to right and top down, stepX and stepY
    /// apart, with the grid centred on (offsetX, offsetY) in their parent; z is kept.
    /// </summary>
    public static void PositionMarkerPreviews(List<Transform> previews, int rowLength, float stepX, float stepY, float offsetX, float offsetY)
    {
        // A grid with fewer previews than a row is only as wide as the previews it has; a short
        // last row starts at the left like the others.
        int columnCount = previews.Count < rowLength ? previews.Count : rowLength;
        int rowCount = (previews.Count + rowLength - 1) / rowLength;

        for (int i = 0; i < previews.Count; i++)
        {
            int column = i % rowLength;
            int row = i / rowLength;

            Vector3 position = previews[i].localPosition;
            position.x = offsetX + (column - (columnCount - 1) * 0.5f) * stepX;
            position.y = offsetY + ((rowCount - 1) * 0.5f - row) * stepY;
            previews[i].localPosition = position;
        }
    }

    /// <summary>
    /// Writes the texture as "name.png" in the application data folder, replacing an older one.
    /// </summary>
    public static void SaveImageToApplicationData(Texture2D texture)
    {
        string filePath = Application.persistentDataPath + "/" + texture.name + ".png";

        File.WriteAllBytes(filePath, texture.EncodeToPNG());
    }

    /// <summary>
    /// Reads "name.png" back from the application data folder as a texture with that name;
    /// returns null when there is no such file.
    /// </summary>
    public static Texture2D LoadImageFromApplicationData(string name)
    {
        string filePath = Application.persistentDataPath + "/" + name + ".png";

        if (!File.Exists(filePath))
        {
            return null;
        }

        // The size given here is replaced by the size of the loaded picture.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(filePath));
        texture.name = name;

        return texture;
    }

    /// <summary>
    /// Moves the target along x so that it stands offset world units inside the left screen edge,
    /// as the camera sees it at the target's depth; y and z are kept.
    /// </summary>
    public static void MagnetizeToScreenLeftBorder(Camera camera, GameObject target, float offset)
    {
        Vector3 position = target.transform.position;
        Vector3 viewportPosition = camera.WorldToViewportPoint(position);
        Vector3 borderPosition = camera.ViewportToWorldPoint(new Vector3(0f, viewportPosition.y, viewportPosition.z));

        position.x = borderPosition.x + offset;
        target.transform.position = position;
    }

    /// <summary>
    /// Moves the target along x so that it stands offset world units inside the right screen edge,
    /// as the camera sees it at the target's depth; y and z are kept.
    /// </summary>
    public static void MagnetizeToScreenRightBorder(Camera camera, GameObject target, float offset)
    {
        Vector3 position = target.transform.position;
        Vector3 viewportPosition = camera.WorldToViewportPoint(position);
        Vector3 borderPosition = camera.ViewportToWorldPoint(new Vector3(1f, viewportPosition.y, viewportPosition.z));

        position.x = borderPosition.x - offset;
        target.transform.position = position;
    }
}
