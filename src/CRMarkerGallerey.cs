/*
 * Builds one clickable tile per marker preview of a book and sends clicks on a tile's paint button
 * to the paint interface. FillImagePreviews creates the tiles from a prefab and gives each either
 * its saved painted image or the plain preview, then lays them out in rows. Show and Hide switch
 * the children and the Update click handling on and off together. GetItemIndex and GetItem convert
 * between a tile and its position in the list, which follows the order of book.MarkerPreviews.
 * Awake has to run before FillImagePreviews, because Awake creates the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CRMarkerGallerey : MonoBehaviour
{
    CRBook book;
    CRPaintInterface paintInterface;

    /// <summary>
    /// Items are added in the order FillImagePreviews meets the previews, so an item's index here
    /// matches its preview's index in the book.
    /// </summary>
    List<CRMarkerGallereyItem> gallereyItemList;

    void Awake()
    {
        paintInterface = FindObjectOfType<CRPaintInterface>();

        gallereyItemList = new List<CRMarkerGallereyItem>();
    }

	void Update ()
    {
        // Update only runs while the component is enabled, so clicks are ignored after Hide. The
        // ray is cast no further than the camera's far-minus-near clip distance.
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Camera.main.farClipPlane - Camera.main.nearClipPlane))
            {
                CRButton button = hit.collider.GetComponent<CRButton>();
                if (button != null)
                {
                    // Only a gallery item's own paint button (a direct child of the item) is handed
                    // on; other buttons do nothing while the gallery shows.
                    CRMarkerGallereyItem gallereyItem = button.transform.parent.GetComponent<CRMarkerGallereyItem>();
                    if (gallereyItem != null && button.name.Contains("Paint"))
                    {
                        button.DoTouchAnimation();
                        // Each click on the button replaces its completion callback. The item is
                        // handed over and the gallery hidden only after the touch animation
                        // finishes, not on the click itself.
                        button.OnTouchAnimationComplete = (CRButton targetButton) =>
                        {
                            paintInterface.AssignGallereyItem(gallereyItem);
                            paintInterface.HideMarkerGallerey();
                        };
                    }
                }
            }
        }	
	}

    /// <summary>
    /// Items are matched by texture name, so every item whose painted texture has the same name as
    /// the passed texture takes it. When the argument is null, only visibility changes.
    /// </summary>
    public void Show(Texture2D markerTextureToUpdate = null)
    {
        enabled = true;

        foreach (Transform child in transform)
            child.gameObject.SetActive(true);

        // Оригинальный маркер нерисуемый: заменяем на текстуру с канвы
        if (markerTextureToUpdate != null)
            gallereyItemList.ForEach((x) => { if (x.PaintedMarkerTexture.name == markerTextureToUpdate.name) x.PaintedMarkerTexture = markerTextureToUpdate; });
    }

    public void Hide()
    {
        enabled = false;

        foreach (Transform child in transform)
            child.gameObject.SetActive(false);
    }

    public int GetItemIndex(CRMarkerGallereyItem gallereyItem)
    {
        return gallereyItemList.IndexOf(gallereyItem);
    }

    public CRMarkerGallereyItem GetItem(int itemIndex)
    {
        // An index outside the list throws, and that includes the -1 that GetItemIndex returns for
        // an item that is not in the list.
        return gallereyItemList[itemIndex];
    }

    public void FillImagePreviews(CRBook book)
    {
        this.book = book;
        int rowLength = CRUtils.GetRowLengthForMarkerPreviews(book.MarkerPreviews.Length);
        // A row of 2 gives scale 0.5, a row of 3 gives 0.35, and any other row length gives 0.25.
        float scale = rowLength == 2 ? 0.5f : rowLength == 3 ? 0.35f : 0.25f;

        foreach (Texture2D markerPreview in book.MarkerPreviews)
        {
            CRMarkerGallereyItem gallereyItem = ((GameObject)Instantiate(Resources.Load("_prefab/CRMarkerGallereyItem"))).GetComponent<CRMarkerGallereyItem>();
            gallereyItem.name = "MarkerPreview_" + markerPreview.name;
            gallereyItem.OriginalMarkerTexture = markerPreview;
            gallereyItem.transform.localScale = new Vector3(scale, scale, 1f);
            // Assigning transform.parent keeps the item's world transform, so the local position
            // is set again on the next line.
            gallereyItem.transform.parent = transform;
            gallereyItem.transform.localPosition = new Vector3(0f, 0f, -0.2f);

            gallereyItemList.Add(gallereyItem);

			// Назначаем превью маркера из сохранения, если таковое имеется
			Texture2D paintedMarker = CRUtils.LoadImageFromApplicationData(markerPreview.name);
			// A saved image stored under the preview's name takes priority; with no save, the
			// untouched preview itself is shown.
			gallereyItem.PaintedMarkerTexture = paintedMarker != null ? paintedMarker : markerPreview;
        }

        // Items are laid out with scale × 1.15 for both spacing arguments, for example 0.35 × 1.15
        // = 0.4025 for a row of three, so neighbouring tiles do not touch.
        CRUtils.PositionMarkerPreviews(gallereyItemList.Select(x => x.transform).ToList(), rowLength, scale * 1.15f, scale * 1.15f, 0f, 0f);
    }
}
