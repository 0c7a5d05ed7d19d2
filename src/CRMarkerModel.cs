/*
 * Drives a marker's 3D scene through its own child camera, which draws only layer 11 on top of
 * lower-depth cameras. While the scene is enabled, mouse drags pan that camera within a square
 * limit with decaying inertia, and the camera keeps aiming at a fixed focus point. Enable resets
 * the view, turns colliders, renderers and the action handler on, restores explosion components
 * and writes the given texture into the renderers' main textures; Disable turns those parts off.
 * Outside test mode, Awake disables the scene straight away, so it stays hidden until Enable is
 * called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CRMarkerModel : MonoBehaviour
{
    private bool isEnabled = true;

    List<Collider> colliderList;
    List<Renderer> rendererList;
    List<ClickOrTapToExplode> explosionList;
  
    Camera sceneCamera;

    CRActionHandler actionHandler;

    public int IndexInGallerey;

    public float MotionSensitive = 0.25f;
    public float MotionIntertion = 0.9f;
    public float FocusDistance = 50f;
    public float MaxSideDisplacement = 10f;
    public float TouchEpsilon = 0.03f;

    Vector3 sceneCameraDefaultPosition;
    Vector3 sceneCameraDefaultRight;
    Vector3 sceneCameraDefaultUp;
    Vector3 sceneCameraDefaultForward;
    Vector3 sceneCameraDeltaPosition;
    Vector3 sceneCameraOffsetPosition;

    Vector3 deltaTouch;
    Vector3 beginTouchPosition;
    Vector3 endTouchPosition;

    public bool IsTest;
    public AudioClip IdleMusic;

    void Awake()
    {
        colliderList = GetComponentsInChildren<Collider>().ToList();
        rendererList = GetComponentsInChildren<Renderer>().ToList();
        explosionList = GetComponentsInChildren<ClickOrTapToExplode>().ToList();

        // Every child renderer is moved to layer 11 so that only this scene's camera, whose
        // culling mask is 1 << 11, draws it; the two numbers must match.
        rendererList.ForEach((x) => { x.gameObject.layer = 11; });

        sceneCamera = GetComponentInChildren<Camera>();
        sceneCamera.cullingMask = 1 << 11;
        // Depth 2 makes this camera render after cameras with lower depth. Outside test mode it
        // clears only depth, so their image stays underneath.
        sceneCamera.depth = 2;
        // The starting position and axes are captured once here, and all panning and focusing
        // afterwards is measured from them.
        sceneCameraDefaultPosition = sceneCamera.transform.position;
        sceneCameraDefaultRight = sceneCamera.transform.right;
        sceneCameraDefaultUp = sceneCamera.transform.up;
        sceneCameraDefaultForward = sceneCamera.transform.forward;
        sceneCameraDeltaPosition = Vector3.zero;
        sceneCameraOffsetPosition = Vector3.zero;

        actionHandler = GetComponentInChildren<CRActionHandler>();

        // IsTest is read in Awake, so it has to be set before the object wakes, for example in the
        // inspector.
        if (IsTest)
        {
            CRNoiseFade noiseFade = GetComponent<CRNoiseFade>();
            if (noiseFade != null)
                noiseFade.enabled = false;
        }
        else
        {
		    sceneCamera.clearFlags = CameraClearFlags.Depth;
		
		    Disable();
        }
    }

    void Start()
    {
        if (IsTest)
        {
            // Test models are shown fully faded in by setting _Fade to 1 on each renderer's main
            // material.
            rendererList.ForEach((x) =>
                {
                    if (x.material.HasProperty("_Fade"))
                        x.material.SetFloat("_Fade", 1.0f);
                });
        }
    }

    void Update()
    {
        if (!isEnabled)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            beginTouchPosition = sceneCamera.ScreenToViewportPoint(Input.mousePosition);
        }

        // While the button is held within TouchEpsilon of the press point (viewport units, so 0.03
        // is 3% of the view), the whole frame is skipped, including inertia. A tap therefore
        // leaves the camera where it is.
        if (Input.GetMouseButton(0))
        {
            endTouchPosition = sceneCamera.ScreenToViewportPoint(Input.mousePosition);

            if (Vector3.Distance(beginTouchPosition, endTouchPosition) <= TouchEpsilon)
                return;
        }

        deltaTouch = Vector3.zero;

        if (Input.GetMouseButton(0))
        {
            deltaTouch.x = Input.GetAxis("Mouse X");
            deltaTouch.y = Input.GetAxis("Mouse Y");

            // Small axis movements at or below TouchEpsilon are treated as no movement.
            if (Mathf.Abs(deltaTouch.x) <= TouchEpsilon)
                deltaTouch.x = 0;

            if (Mathf.Abs(deltaTouch.y) <= TouchEpsilon)
                deltaTouch.y = 0;
        }

        // The drag is subtracted, so dragging right moves the camera left. The velocity keeps
        // accumulating while the button is held.
        sceneCameraDeltaPosition.x -= deltaTouch.x * MotionSensitive;
        sceneCameraDeltaPosition.y -= deltaTouch.y * MotionSensitive;

        sceneCameraOffsetPosition += sceneCameraDeltaPosition;

        // The velocity decays by MotionIntertion each frame. A single push of -0.05 (Mouse X 0.2 ×
        // 0.25) adds up to about -0.05 / (1 − 0.9) = -0.5 of total offset.
        sceneCameraDeltaPosition *= MotionIntertion;

        // The offset is clamped to ±MaxSideDisplacement on x and y separately; z is never changed.
        if (sceneCameraOffsetPosition.x < -MaxSideDisplacement)
            sceneCameraOffsetPosition.x = -MaxSideDisplacement;
        else if (sceneCameraOffsetPosition.x > MaxSideDisplacement)
            sceneCameraOffsetPosition.x = MaxSideDisplacement;

        if (sceneCameraOffsetPosition.y < -MaxSideDisplacement)
            sceneCameraOffsetPosition.y = -MaxSideDisplacement;
        else if (sceneCameraOffsetPosition.y > MaxSideDisplacement)
            sceneCameraOffsetPosition.y = MaxSideDisplacement;

        // The starting right and up axes are used, not the current ones, so the camera pans in its
        // original plane even though LookAt turns it.
        Vector3 newSceneCameraPosition = sceneCameraDefaultPosition + sceneCameraDefaultRight * sceneCameraOffsetPosition.x + sceneCameraDefaultUp * sceneCameraOffsetPosition.y;

        sceneCamera.transform.position = newSceneCameraPosition;
        // Looks at the world point FocusDistance in front of the starting position, so the camera
        // turns toward one spot while it pans.
        sceneCamera.transform.LookAt(sceneCameraDefaultPosition + sceneCameraDefaultForward * FocusDistance);
    }

    public void Enable(Texture2D mainTexture)
    {
        isEnabled = true;

        // Each Enable starts the view from the default position with no leftover offset or
        // inertia.
        if (sceneCamera != null)
        {
			sceneCamera.enabled = true;
			
			sceneCamera.transform.position = sceneCameraDefaultPosition;
            sceneCamera.transform.LookAt(sceneCameraDefaultPosition + sceneCameraDefaultForward * FocusDistance);
            sceneCameraDeltaPosition = Vector3.zero;
            sceneCameraOffsetPosition = Vector3.zero;
        }

        if (actionHandler != null)
            actionHandler.enabled = true;

        colliderList.ForEach((x) => 
        {
            x.enabled = true;
        });

        explosionList.ForEach((x) =>
            {
                x.Restore();
            });

        foreach (Renderer childRenderer in rendererList) 
        {
            childRenderer.enabled = true;
			
			// Если рендерер не нуждается в обработке, пропускаем его
			if (childRenderer.GetComponent<CRExcludeObjectFromPatchTextured>() != null)
				continue;
						
			// Назначаем текстуру рендерера, если он не в списке исключения
			CRMarkerModelExcludedMaterials excludedMaterials = childRenderer.GetComponent<CRMarkerModelExcludedMaterials>();
            // Here i is the material slot index, the same numbering that
            // CRMarkerModelExcludedMaterials lists.
            for (int i = 0; i < childRenderer.materials.Length; i++)
            {
                if (excludedMaterials != null && excludedMaterials.CheckMaterialOnExcludedList(i))
                    continue;

                // Многие материалы не имеют возможности для назначения текстуры
                if (childRenderer.materials[i].HasProperty("_MainTex"))
                    childRenderer.materials[i].SetTexture("_MainTex", mainTexture);
            }
        }
    }

    /// <summary>
    /// Disable does not reset the camera offset or touch the explosion components; Enable takes
    /// care of both.
    /// </summary>
    public void Disable()
    {
        isEnabled = false;

        if (sceneCamera != null)
			sceneCamera.enabled = false;

        if (actionHandler != null)
            actionHandler.enabled = false;

        colliderList.ForEach((x) => 
        {
            x.enabled = false;
        });

        rendererList.ForEach((x) => { x.enabled = false; });
    }
}
