/*
 * Drives a vertically scrolling list of books shown through this object's camera, and routes taps
 * on book buttons to previews, purchases and painting loads. Awake collects the books and the
 * container they hang under. Start hooks the in-app purchase callbacks, which keep each book's
 * bought state, price text, download progress and payment-in-progress flag current. While the
 * preloader is idle, Update drags the container with the pointer, lets it coast with decaying
 * inertia, clamps it between two viewport bounds, and on a short tap raycasts to find the button
 * hit. BuyBook starts payments, and the payment callbacks later clear the in-progress flag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Menu with books
/// </summary>
public class CRBooksMenu : MonoBehaviour
{
	/// <summary>
	/// Vertical spacing between stacked books in AddBook, in the container's local units; it also
	/// scales the list height estimate.
	/// </summary>
	public float AlignSize = 0.5f;
	public float UpRange = 0.5f;
	/// <summary>
	/// UpRange and DownRange are viewport-y limits for the container: its y is kept at or above
	/// UpRange and at or below DownRange plus the list height.
	/// </summary>
	public float DownRange = 0.25f;
	/// <summary>
	/// Largest viewport distance between press and release for the gesture to count as a tap rather
	/// than a drag.
	/// </summary>
	public float TouchEpsilon = 0.02f;
	/// <summary>
	/// Per-frame decay factor for coasting; Awake clamps it to 0.01–0.99, so the motion always dies
	/// out and never flips direction.
	/// </summary>
	public float MotionInertion = 0.8f;
	public float MotionVelocity = 25;


	private CRPreloader preloader;
	private CRBookMarkerPreview bookMarkerPreview;
	private GameObject booksContainer;
	private List<CRBook> booksUiList;
	/// <summary>
	/// True while a book's purchase or download is under way; BuyBook ignores such books, and taps
	/// on their markers fall through to BuyBook.
	/// </summary>
	private Dictionary<CRBook, bool> booksPaymentProcessDictionary;

	private bool isTouch;
	private Vector3 touchLastPosition;
	private Vector3 touchStartPosition;
	private Vector3 touchEndPosition;
	private float booksContainerCurrentHeight;

	/// <summary>
	/// Container's viewport position at press time minus the press y, so adding the current touch y
	/// gives the dragged position.
	/// </summary>
	private Vector3 booksContainerStartPosition;
	private Vector3 booksContainerCurrentPosition;

	/// <summary>
	/// Accumulated finger travel in viewport y; it is multiplied by MotionVelocity and deltaTime to
	/// move the container after release.
	/// </summary>
	private float currentMotionInertion;

	private CRMainMenu mainMenu;
	private CRBook currentBook;
	private CRInAppPurchase inAppPurchase;

	/// <summary>
	/// Awake Unity method.
	/// </summary>
	private void Awake()
	{
		preloader = FindObjectOfType<CRPreloader>();
		mainMenu = FindObjectOfType<CRMainMenu>();
		// Takes the first preview found, inactive ones included; indexing an empty result throws.
		bookMarkerPreview = transform.GetComponentsInChildren<CRBookMarkerPreview>(true)[0];
		// Only active books are collected, and each starts with no payment in progress.
		booksUiList = GetComponentsInChildren<CRBook>().ToList();
		booksPaymentProcessDictionary = new Dictionary<CRBook, bool>();
		booksUiList.ForEach(x => booksPaymentProcessDictionary.Add(x, false));
		MotionInertion = Mathf.Clamp(MotionInertion, 0.01f, 0.99f);
		booksContainer = transform.FindChild("CRBooksContainer").gameObject;
		// Layer 24 is removed from what this camera renders.
		GetComponent<Camera>().cullingMask = ~(1 << 24);

	}

	/// <summary>
	/// Start Unity method.
	/// </summary>
	private void Start()
	{
		Debug.Log("CRBooksMenu: Start ");
		List<CRInAppPurchaseIdentifier> inAppPurchaseIdentifierList = GetComponentsInChildren<CRInAppPurchaseIdentifier>(true).ToList();
		inAppPurchase = FindObjectOfType<CRInAppPurchase>();
		// Runs once the store answers and sets each book's bought state and price text; the CRBook
		// must sit on the same object as its identifier.
		inAppPurchase.OnRequestProductsFinished = () =>
		{
			Debug.Log("UNITY: OnRequestProductsFinished: ");
			foreach (CRInAppPurchaseIdentifier inAppPurchaseIdentifier in inAppPurchaseIdentifierList)
			{
				CRBook book = inAppPurchaseIdentifier.GetComponent<CRBook>();
				book.SetIsBought(inAppPurchase.IsPurchased(inAppPurchaseIdentifier.AppleIdentifier));
				book.PriceText.text = inAppPurchase.Price(inAppPurchaseIdentifier.AppleIdentifier);
			}
		};

		inAppPurchase.RequestProducts(inAppPurchaseIdentifierList.Select(x => x.AppleIdentifier).ToList());

		inAppPurchase.OnRequestProductsError = (string errorText) =>
		{
			Debug.Log("UNITY: OnRequestProdcutsError: " + errorText);
		};

		inAppPurchase.OnPaymentComplete = (string productIdentifier, bool isDownloadable) =>
		{
			Debug.Log("UNITY: OnPaymentComplete: " + productIdentifier);
			CRBook book = inAppPurchaseIdentifierList.Find(x => x.AppleIdentifier == productIdentifier).GetComponent<CRBook>();
			book.SetDownloadProgress(0f);
			booksPaymentProcessDictionary[book] = false;
			book.SetIsBought(true);
		};

		inAppPurchase.OnPaymentCancel = (string productIdentifier) =>
		{
			Debug.Log("UNITY: OnPaymentCancel: " + productIdentifier);
			CRBook book = inAppPurchaseIdentifierList.Find(x => x.AppleIdentifier == productIdentifier).GetComponent<CRBook>();
			book.SetIsBought(false);
			book.SetDownloadProgress(0f);
			booksPaymentProcessDictionary[book] = false;
		};

		// A download for a book not yet marked bought marks it bought and pending, so its marker
		// taps are ignored until completion, cancel or failure clears the flag.
		inAppPurchase.OnDownloadActive = (string productIdentifier, int secondsRemaining, float progress) =>
		{
			CRBook book = inAppPurchaseIdentifierList.Find(x => x.AppleIdentifier == productIdentifier).GetComponent<CRBook>();
			book.SetDownloadProgress(progress);
			if (!book.IsBought)
			{
				book.SetIsBought(true);
				booksPaymentProcessDictionary[book] = true;
			}
		};

		inAppPurchase.OnDownloadFailed = (string productIdentifier) =>
		{
			CRBook book = inAppPurchaseIdentifierList.Find(x => x.AppleIdentifier == productIdentifier).GetComponent<CRBook>();
			book.SetIsBought(false);
			book.SetDownloadProgress(0f);
			booksPaymentProcessDictionary[book] = false;
		};
	}

	/// <summary>
	/// Update Unity method.
	/// </summary>
	private void Update()
	{
		// While the preloader plays, input is ignored and any coasting is frozen.
		if (preloader.IsPlaying)
		{
			return;
		}

		// Apply inertia when it used
		if (currentMotionInertion != 0)
		{
			// Geometric decay: with the default 0.8 and 0.1 of accumulated travel, the value drops
			// below 0.01 after 11 frames and is zeroed. While a finger is down it still decays but
			// does not move the list.
			currentMotionInertion *= MotionInertion;
			if (!isTouch)
			{
				booksContainerCurrentPosition.y += currentMotionInertion * MotionVelocity * Time.deltaTime;
			}
			
			if (Mathf.Abs(currentMotionInertion) < 0.01f)
			{
				currentMotionInertion = 0;
			}
		}
		
		// Keep text away in main menu
		float desiredAlpha = 1f - mainMenu.OpenInterpolationTerm;
		// Keep text away when preview menu is showed
		desiredAlpha *= 1f - bookMarkerPreview.AlphaInterpolationTerm;
		SetTextAlpha(desiredAlpha);

		if (Input.GetMouseButtonDown(0))
		{
			isTouch = true;
			touchStartPosition = GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);
			touchLastPosition = touchStartPosition;
			// Keeping the offset from the finger makes the list follow the finger without jumping
			// to it.
			booksContainerStartPosition = GetComponent<Camera>().WorldToViewportPoint(booksContainer.transform.position);
			booksContainerStartPosition.y -= touchStartPosition.y;
			// A new press stops any coasting and remeasures the list height used by the bounds
			// check.
			currentMotionInertion = 0;
			booksContainerCurrentHeight = GetBooksContainerHeight();
		}

		// Update list position when use touch
		if (isTouch && Input.GetMouseButton(0))
		{
			Vector3 touchCurrentPosition = GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);

			// Count inertia when list not at the edge
			if (booksContainerCurrentPosition.y != UpRange && booksContainerCurrentPosition.y != DownRange)
			{
				// Only finger movement made while the list is off both bounds adds to inertia; at
				// a bound touchLastPosition is not advanced, so the first move off it adds all
				// travel since the last counted frame.
				currentMotionInertion += touchCurrentPosition.y - touchLastPosition.y;
				touchLastPosition = touchCurrentPosition;
			}

			// Count new container position
			booksContainerCurrentPosition = booksContainerStartPosition;
			booksContainerCurrentPosition.y += touchCurrentPosition.y;
		}

		// Apply new list position
		if (isTouch || currentMotionInertion != 0)
		{
			// Check borders
			if (booksContainerCurrentPosition.y < UpRange)
			{
				// Example: UpRange 0.5, DownRange 0.25 and height 0.6 keep y between 0.5 and 0.85;
				// reaching either bound stops the coast.
				booksContainerCurrentPosition.y = UpRange;
				currentMotionInertion = 0;
			}
			else if (booksContainerCurrentPosition.y - booksContainerCurrentHeight > DownRange)
			{
				booksContainerCurrentPosition.y = DownRange + booksContainerCurrentHeight;
				currentMotionInertion = 0;
			}

			// Apply changes
			booksContainer.transform.position = GetComponent<Camera>().ViewportToWorldPoint(booksContainerCurrentPosition);
		}

		// Release is not handled while a UIParentControl instance exists, so isTouch stays set
		// until a later release.
		if (isTouch && Input.GetMouseButtonUp(0) && UIParentControl.Instance == null)
		{
			isTouch = false;
			touchEndPosition = GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);
			
			// TouchEpsilon is in viewport units; 0.02 is 2% of the screen along an axis.
			if (Vector3.Distance(touchStartPosition, touchEndPosition) <= TouchEpsilon)
			{
				RaycastHit hit;
				if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, GetComponent<Camera>().farClipPlane - GetComponent<Camera>().nearClipPlane))
				{
					CRButton targetButton = hit.collider.GetComponent<CRButton>();
					if (targetButton != null)
					{
						// Buttons are told apart by name; show and hide toggle the parent book's
						// preview and make it currentBook, and opening one closes every other open
						// preview.
						if (targetButton.name == CRBook.ShowButtonName || targetButton.name == CRBook.HideButtonName)
						{
							targetButton.DoTouchAnimation();
							currentBook = targetButton.transform.parent.GetComponent<CRBook>();
							if (currentBook.PreviewIsShowed)
							{
								currentBook.HidePreview();
							}
							else
							{
								currentBook.ShowPreview();
								booksUiList.ForEach(x => { if (x != currentBook && x.PreviewIsShowed) { x.HidePreview(); } });
							}
						}
						else if (targetButton.name == CRBook.BuyButtonName)
						{
							targetButton.DoTouchAnimation();
							// Assigning replaces any earlier handler; the purchase starts only
							// after the press animation ends, for the book two levels above the
							// button.
							targetButton.OnTouchAnimationComplete = (CRButton targetButton2) =>
							{
								CRBook book = targetButton2.transform.parent.parent.GetComponent<CRBook>();
								BuyBook(book);
							};
						}
						else
						{
							// Any other button must be a marker preview item, else the tap is
							// dropped.
							CRMarkerPreviewItem markerPreview = targetButton.GetComponent<CRMarkerPreviewItem>();
							if (markerPreview == null)
							{
								return;
							}

							// Uses currentBook, the book whose show or hide button was last
							// tapped; a bought book with no payment pending opens, anything else
							// goes to BuyBook.
							if (!booksPaymentProcessDictionary[currentBook] && currentBook.IsBought)
							{
								// Load asset bundle of the appropriate book
								CRInAppPurchaseIdentifier inAppPurchaseIdentifier = currentBook.GetComponent<CRInAppPurchaseIdentifier>();
								if (inAppPurchaseIdentifier != null && !inAppPurchaseIdentifier.IsAssetBundleDownloaded)
								{
									// A successful load sets the flag so later taps skip it; a
									// failure only logs, and the code still goes on to LoadPaint.
									if (inAppPurchaseIdentifier.LoadAssetBundle())
									{
										inAppPurchaseIdentifier.IsAssetBundleDownloaded = true;
									}
									else
									{
										Debug.LogError("Error: Asset bundle does not exist: " + inAppPurchaseIdentifier.AppleIdentifier);
									}
								}
								
								// Copied to a local so the callback opens the tapped book even if
								// currentBook changes before the animation ends.
								CRBook tappedBook = currentBook;
								targetButton.DoTouchAnimation();
								targetButton.OnTouchAnimationComplete = (CRButton targetButton2) =>
								{
									tappedBook.HidePreview();
									tappedBook.LoadPaint(preloader, FindObjectOfType<CRPreloaderSceneSettings>(), tappedBook.GetMarkerPreviewIndex(markerPreview));
								};
							}
							else
							{
								CRBook book = markerPreview.transform.parent.parent.GetComponent<CRBook>();
								BuyBook(book);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Set alpha for all texts in menu.
	/// </summary>
	/// <param name="alpha">Alpha value.</param>
	public void SetTextAlpha(float alpha)
	{
		booksUiList.ForEach(x => x.TextAlpha = alpha);
	}

	/// <summary>
	/// Add book to container.
	/// </summary>
	/// <param name="book">Book instance.</param>
	public void AddBook(CRBook book)
	{
		if (booksContainer == null)
		{
			booksContainer = transform.FindChild("CRBooksContainer").gameObject;
		}

		// Set start position and attach to container
		book.transform.parent = booksContainer.transform;
		book.transform.localPosition = Vector3.zero;
		book.transform.localRotation = Quaternion.identity;
		// childCount already includes this book, so the nth book sits (n - 1) × AlignSize below
		// the first: with 0.5, the third lands at -1.0 along the container's up axis.
		book.transform.Translate(0, -booksContainer.transform.childCount * AlignSize + AlignSize, 0);
	}

	/// <summary>
	/// Returns container height in screen units.
	/// </summary>
	/// <returns>Container height in screen units.</returns>
	private float GetBooksContainerHeight()
	{
		// Viewport y of a world point at height AlignSize × booksUiList.Count at the container's
		// depth; 4 books at 0.5 give world y 2.0.
		return GetComponent<Camera>().WorldToViewportPoint(new Vector3(0, AlignSize * booksUiList.Count, booksContainer.transform.position.z)).y;
	}

	/// <summary>
	/// Buy book.
	/// </summary>
	/// <param name="book">Book instance.</param>
	private void BuyBook(CRBook book)
	{
		// A pending payment makes this a no-op; otherwise UIParentControl.Create receives the
		// purchase as a callback, and a true from DoPayment marks the book pending and bought
		// until a payment callback clears the flag.
		if (!booksPaymentProcessDictionary[book])
		{
			CRInAppPurchaseIdentifier inAppPurchaseIdentifier = book.GetComponent<CRInAppPurchaseIdentifier>();
			UIParentControl.Create(delegate
			{
				if (inAppPurchase.DoPayment(inAppPurchaseIdentifier.AppleIdentifier))
				{
					booksPaymentProcessDictionary[book] = true;
					book.SetIsBought(true);
				}
			});
		}
	}
}
