/*
 * Paints onto a texture with a brush by rendering into an off-screen render target. Awake finds
 * the child planes and builds a hidden orthographic camera that sees only layer 4 and writes into
 * canvasTexture without clearing, so each frame's brush stamp piles onto earlier ones.
 * AssignTexture and Clear first copy a source texture into that target through
 * CRPaintCamera.FillByPureCanvas. Update turns mouse rays on the brush plane into UV positions in
 * the brush material, and BeginDraw and EndDraw switch the camera on and off around a stroke.
 * GetPaintedTexture reads the result back into a Texture2D.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class CRPaint : MonoBehaviour
{
	public float MinBrushSize = 0.075f;
	public float MaxBrushSize = 0.3f;
	public int RenderTargetSize = 1024;

	GameObject brushPlane;
	GameObject brushMarker;
	GameObject canvasPlane;
	GameObject pureCanvasPlane;
	GameObject brushCanvasBackgroundPlane;
	List<GameObject> canvasBorderList;
	GameObject canvasCamera;
	
	RenderTexture canvasTexture;

	float canvasMask;
	bool canvasWasModified;
	bool isEnabled;

	public Texture2D OriginalTexture;
	public Texture2D PaintTexture;

	void Awake()
	{
		brushPlane = transform.FindChild("Brush").gameObject;
		// Layer 4 is the only layer the canvas camera renders, and the parent camera leaves it
		// out, so the brush shows up only inside the render target.
		brushPlane.layer = 4;
		brushPlane.GetComponent<Renderer>().enabled = false;

		brushMarker = transform.FindChild("BrushMarker").gameObject;
		// The marker stays on layer 0, so the screen camera draws it directly as a size and
		// position preview.
		brushMarker.layer = 0;
		brushMarker.GetComponent<Renderer>().enabled = false;

		canvasPlane = transform.FindChild("Canvas").gameObject;
		// The canvas plane is on a layer the parent camera draws, so it is what the user actually
		// sees.
		canvasPlane.layer = 5;
		
		pureCanvasPlane = transform.FindChild("PureCanvas").gameObject;
		pureCanvasPlane.layer = 4;
		pureCanvasPlane.GetComponent<Renderer>().enabled = false;
		
		canvasBorderList = transform.FindChild("CanvasBorder").GetComponentsInChildren<Renderer>().Select(x => x.gameObject).ToList();

		// Square with no depth buffer or mips; its side sets the resolution strokes are stored at,
		// 1024 by default.
		canvasTexture = new RenderTexture(RenderTargetSize, RenderTargetSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		canvasTexture.filterMode = FilterMode.Bilinear;
		canvasTexture.isPowerOfTwo = true;
		canvasTexture.anisoLevel = 1;
		canvasTexture.generateMips = false;
		canvasTexture.useMipMap = false;
		
		canvasCamera = new GameObject("CanvasCamera", typeof(Camera));
		canvasCamera.transform.parent = transform;
		canvasCamera.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
		canvasCamera.transform.localRotation = Quaternion.identity;
		canvasCamera.AddComponent<CRPaintCamera>();
		// No clearing keeps earlier contents, so strokes accumulate, and an orthographicSize of
		// 0.5 gives a 1-unit vertical span matching the canvas at scale 1 (see CanvasScale).
		canvasCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
		canvasCamera.GetComponent<Camera>().orthographic = true;
		canvasCamera.GetComponent<Camera>().orthographicSize = 0.5f;
		canvasCamera.GetComponent<Camera>().aspect = 1.0f;
		canvasCamera.GetComponent<Camera>().nearClipPlane = 0.01f;
		canvasCamera.GetComponent<Camera>().farClipPlane = 5.0f;
		canvasCamera.GetComponent<Camera>().cullingMask = 1 << 4;
		canvasCamera.GetComponent<Camera>().targetTexture = canvasTexture;
		canvasCamera.GetComponent<Camera>().enabled = false;

		// Needs a Camera on the parent; excluding layers 4 and 11 keeps the brush and pure canvas
		// planes off screen.
		transform.parent.GetComponent<Camera>().cullingMask = ~((1 << 4) | (1 << 11));

		isEnabled = true;
	}

	void OnDestroy()
	{
		// canvasTexture is created in Awake, so it is released here.
		Destroy(canvasTexture);
	}

	void Update ()
	{
		if(!isEnabled)
			return;

		// A stroke starts only when the press lands on the brush plane's collider; the ray length
		// is the main camera's clip range.
		if (Input.GetMouseButtonDown(0))
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Camera.main.farClipPlane - Camera.main.nearClipPlane) && hit.collider == brushPlane.GetComponent<Collider>())
				BeginDraw(hit.textureCoord.x, hit.textureCoord.y);
		}

		// Each held frame moves the brush centre (x and y of _BrushProperties) to the hit UV on
		// both brush and marker, leaving the size in z and w untouched.
		if (Input.GetMouseButton(0))
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Camera.main.farClipPlane - Camera.main.nearClipPlane))
			{
				if (hit.collider == brushPlane.GetComponent<Collider>())
				{
					var properties = brushPlane.GetComponent<Renderer>().material.GetVector("_BrushProperties");
					properties.x = hit.textureCoord.x;
					properties.y = hit.textureCoord.y;
					
					brushPlane.GetComponent<Renderer>().material.SetVector("_BrushProperties", properties);
					brushMarker.GetComponent<Renderer>().material.SetVector("_BrushProperties", properties);
				}
			}
		}

		// Runs on every release, whether or not BeginDraw ran for this press.
		if (Input.GetMouseButtonUp(0))
			EndDraw();
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}

	public Color BrushColor
	{
		get { return brushPlane.GetComponent<Renderer>().material.GetColor("_Color"); }
		set { brushPlane.GetComponent<Renderer>().material.SetColor("_Color", value); }
	}

	public float BrushLevel
	{
		get { return brushPlane.GetComponent<Renderer>().material.GetFloat("_Level"); }
		set { brushPlane.GetComponent<Renderer>().material.SetFloat("_Level", value); }
	}

	public float BrushModulation
	{
		get { return brushPlane.GetComponent<Renderer>().material.GetFloat("_Modulation"); }
		set { brushPlane.GetComponent<Renderer>().material.SetFloat("_Modulation", value); }
	}

	public float BrushSize
	{
		// The size is written into both z and w; the getter reads z.
		get { return brushPlane.GetComponent<Renderer>().material.GetVector("_BrushProperties").z; }
		set 
		{ 
			var brushProperties = brushPlane.GetComponent<Renderer>().material.GetVector("_BrushProperties");
			brushProperties.z = value;
			brushProperties.w = value;
			brushPlane.GetComponent<Renderer>().material.SetVector("_BrushProperties", brushProperties);

			var markerProperties = brushMarker.GetComponent<Renderer>().material.GetVector("_BrushProperties");
			// The marker is centred from the canvas offset: a canvas at x 0.2 gives u = 0.5 - 0.1
			// = 0.4.
			markerProperties.x = 0.5f - canvasPlane.transform.localPosition.x * 0.5f;
			markerProperties.y = 0.5f - canvasPlane.transform.localPosition.y * 0.5f;
			markerProperties.z = value;
			markerProperties.w = value;
			brushMarker.GetComponent<Renderer>().material.SetVector("_BrushProperties", markerProperties);
		}
	}

	public float LinearBrushSize
	{
		// Inverts the setter: the minimum reads back as 0 and the maximum as 1.
		get { return (BrushSize - MinBrushSize) / (MaxBrushSize - MinBrushSize); }
		// Mathf.Lerp clamps value to 0..1; with the default limits 0.5 gives 0.075 + 0.5 * 0.225 =
		// 0.1875.
		set { BrushSize = Mathf.Lerp(MinBrushSize, MaxBrushSize, value); }
	}

	public float CanvasScale
	{
		get { return canvasPlane.transform.localScale.x; }
		set 
		{
			canvasPlane.transform.localScale = new Vector3(value, value, 1.0f);
			brushPlane.transform.localScale = new Vector3(value, value, 1.0f);
			brushMarker.transform.localScale = new Vector3(value, value, 1.0f);
			pureCanvasPlane.transform.localScale = new Vector3(value, value, 1.0f);
			// An orthographic camera spans twice its orthographicSize vertically, so the span
			// equals the scale value and the render target keeps covering the scaled planes.
			canvasCamera.GetComponent<Camera>().orthographicSize = value * 0.5f;	
		}
	}

	public Vector2 CanvasPosition
	{
		get { return new Vector2(canvasPlane.transform.localPosition.x, canvasPlane.transform.localPosition.y); }
		set 
		{
			// All planes take the canvas plane's z, while the camera keeps its own z.
			var canvasPosition = canvasPlane.transform.localPosition;
			canvasPosition.x = value.x;
			canvasPosition.y = value.y;
			canvasPlane.transform.localPosition = canvasPosition;
			brushPlane.transform.localPosition = canvasPosition;
			brushMarker.transform.localPosition = canvasPosition;
			pureCanvasPlane.transform.localPosition = canvasPosition;
			var cameraPosition = canvasCamera.transform.localPosition;
			cameraPosition.x = value.x;
			cameraPosition.y = value.y;
			canvasCamera.transform.localPosition = cameraPosition;
		}
	}

	/// <summary>
	/// Set by BeginDraw and Clear; only AssignTexture resets it.
	/// </summary>
	public bool CanvasWasModified
	{
		get { return canvasWasModified; }
	}

	public void ShowBrushSize()
	{
		brushMarker.GetComponent<Renderer>().enabled = true;
		// Centres the brush at UV 0.5, 0.5 for the size preview, keeping the size stored in z and
		// w.
		var properties = brushPlane.GetComponent<Renderer>().material.GetVector("_BrushProperties");
		properties.x = 0.5f;
		properties.y = 0.5f;
		brushPlane.GetComponent<Renderer>().material.SetVector("_BrushProperties", properties);
		brushMarker.GetComponent<Renderer>().material.SetVector("_BrushProperties", properties);
	}
	
	public void HideBrushSize()
	{
		brushMarker.GetComponent<Renderer>().enabled = false;
	}

	public void AssignTexture(Texture2D originalTexture, Texture2D paintedTexture)
	{
		OriginalTexture = originalTexture;
		PaintTexture = paintedTexture;
		// The original's alpha becomes the brush mask, sampled again for each stroke in BeginDraw.
		brushPlane.GetComponent<Renderer>().material.SetTexture("_CanvasMaskMap", OriginalTexture);
		canvasPlane.GetComponent<Renderer>().material.SetTexture("_MainTex", PaintTexture);
		pureCanvasPlane.GetComponent<Renderer>().material.SetTexture("_MainTex", PaintTexture);

		// Copies PaintTexture into canvasTexture on the canvas camera's next render.
		canvasCamera.GetComponent<CRPaintCamera>().FillByPureCanvas(pureCanvasPlane.GetComponent<Renderer>());
		// Keeps the camera over the planes, wherever the canvas was moved.
		canvasCamera.transform.localPosition = new Vector3(canvasPlane.transform.localPosition.x, canvasPlane.transform.localPosition.y, canvasCamera.transform.localPosition.z);
		canvasWasModified = false;
	}

	public Texture2D GetPaintedTexture()
	{
		var texture = canvasPlane.GetComponent<Renderer>().material.GetTexture("_MainTex");

		// _MainTex stays a Texture2D until the first stroke after AssignTexture or Clear, so in
		// that case the displayed texture is returned as is.
		if(texture as Texture2D)
			return texture as Texture2D;

		// Otherwise _MainTex is canvasTexture; each call reads it into a new Texture2D the size of
		// PaintTexture, which the caller then owns.
		var newTexture = new Texture2D(PaintTexture.width, PaintTexture.height, TextureFormat.ARGB32, false);
		newTexture.name = PaintTexture.name;
		newTexture.filterMode = FilterMode.Bilinear;
		newTexture.wrapMode = TextureWrapMode.Clamp;

		// ReadPixels reads from the active render texture, so the previous one is restored
		// afterwards.
		var currentRenderTexture = RenderTexture.active;
		RenderTexture.active = texture as RenderTexture;
		newTexture.ReadPixels(new Rect(0.0f, 0.0f, PaintTexture.width, PaintTexture.height), 0, 0);
		newTexture.Apply();
		RenderTexture.active = currentRenderTexture;

		return newTexture;
	}

	public void Clear()
	{
		// Shows OriginalTexture and refills the render target with it, so the next stroke paints
		// over the original.
		canvasPlane.GetComponent<Renderer>().material.SetTexture("_MainTex", OriginalTexture);
		pureCanvasPlane.GetComponent<Renderer>().material.SetTexture("_MainTex", OriginalTexture);
		canvasCamera.GetComponent<CRPaintCamera>().FillByPureCanvas(pureCanvasPlane.GetComponent<Renderer>());
		if(!canvasWasModified)
			canvasWasModified = true;
	}

	void BeginDraw(float u, float v)
	{
		canvasCamera.GetComponent<Camera>().enabled = true;
		brushMarker.GetComponent<Renderer>().enabled = true;
		brushPlane.GetComponent<Renderer>().enabled = true;

		// The UV is scaled to pixel coordinates, e.g. u 0.5 on a 512-wide texture gives column
		// 256; the alpha there becomes _CanvasMask for the whole stroke, and GetPixel needs a
		// readable texture.
		canvasMask = OriginalTexture.GetPixel((int)(u * OriginalTexture.width), (int)(v * OriginalTexture.height)).a;
		brushPlane.GetComponent<Renderer>().material.SetFloat("_CanvasMask", canvasMask);

		// From here on the canvas displays the render target, and it keeps doing so after EndDraw.
		canvasPlane.GetComponent<Renderer>().material.SetTexture("_MainTex", canvasTexture);

		if(!canvasWasModified)
			canvasWasModified = true;

		isDrawing = true;
	}

	void EndDraw()
	{	 
		isDrawing = false;

		// Disabling the camera stops stamping; the canvas still shows the accumulated render
		// texture.
		canvasCamera.GetComponent<Camera>().enabled = false;
		brushMarker.GetComponent<Renderer>().enabled = false;
		brushPlane.GetComponent<Renderer>().enabled = false;

		canvasMask = 0.0f;
	}

	bool isDrawing;
	
	Texture2D rt;
}

/// <summary>
/// FillByPureCanvas turns on the camera with a solid-colour clear and shows the pure canvas plane;
/// after that single render OnPostRender switches back to no clearing and disables both, leaving
/// the copied texture in the target.
/// </summary>
public class CRPaintCamera : MonoBehaviour
{
	bool updateOnPostRender;
	Renderer pureCanvasRenderer;

	void OnPostRender()
	{
		// The flag limits this reset to the fill frame, so ordinary stroke frames leave the camera
		// running.
		if (updateOnPostRender)
		{
			GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
			GetComponent<Camera>().enabled = false;
			pureCanvasRenderer.enabled = false;
			updateOnPostRender = false;
		}
	}

	public void FillByPureCanvas(Renderer renderer)
	{
		GetComponent<Camera>().enabled = true;
		GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		updateOnPostRender = true;
		pureCanvasRenderer = renderer;
		pureCanvasRenderer.enabled = true;
	}
}
