/*
 * A preloader that survives scene loads, shows one child object at a time, loads a list of scenes
 * in order and then fires a callback after a delay. Play shows the current child and resets
 * loading state, and LoadScenes chains one coroutine per scene. Update fires
 * OnDurationTimeLeftCallback once loading is done and DurationTime has passed since the last scene
 * finished. Stop hides the child and moves the index on, so the children take turns across plays.
 * The Menu key toggles the main menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CRPreloader : MonoBehaviour
{
    private CRPreloaderSceneSettings preloaderSceneSettings;
    private int currentObjectIndex;
    private List<GameObject> preloaderObjectList;
    /// <summary>
    /// Set when StartObject is assigned. The first Play shows StartObject, and the first Stop
    /// removes it from the rotation.
    /// </summary>
    private bool isFirstPlay;
    private bool isPlaying;
    private bool isDurationTimeLeft;
    // delay time
    private long currentTime;
    // loading scene
    private int loadedScenesCount = 0;
    private bool sceneLoadingComplete = false;
    /// <summary>
    /// In milliseconds, and scaled by Time.timeScale in Update.
    /// </summary>
    public int DurationTime = 3000;
    public GameObject StartObject;
    public System.Action OnDurationTimeLeftCallback;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        preloaderObjectList = new List<GameObject>();

        // Every child starts hidden; Play shows them one at a time.
        foreach (Transform child in transform)
        {
            preloaderObjectList.Add(child.gameObject);
            child.gameObject.SetActive(false);
        }

        if (StartObject != null)
        {
            isFirstPlay = true;
        }
    }

    public void LoadScenes()
    {
        preloaderSceneSettings = FindObjectOfType<CRPreloaderSceneSettings>();
        StartCoroutine("LoadScene");
    }

    private IEnumerator LoadScene()
    {
        if (preloaderSceneSettings.SceneNames.Length > 0)
        {
            // The first scene always replaces the current one. Later scenes are added on top only
            // when IsAdditiveLoading is set.
            AsyncOperation asyncLoad = preloaderSceneSettings.IsAdditiveLoading && loadedScenesCount > 0 ? 
                Application.LoadLevelAdditiveAsync(preloaderSceneSettings.SceneNames[loadedScenesCount]) :
                Application.LoadLevelAsync(preloaderSceneSettings.SceneNames[loadedScenesCount]);

            yield return asyncLoad;

            loadedScenesCount++;

            if (loadedScenesCount < preloaderSceneSettings.SceneNames.Length)
            {
                // Loads the next scene through a new coroutine. LoadScenes looks up the settings
                // object again first.
                LoadScenes();
            }
            else
            {
                sceneLoadingComplete = true;
                // The delay timer restarts here, so the wait counts from the end of loading, not
                // from Play.
                currentTime = DateTime.Now.Ticks;
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("CRPreloader::LoadScene - Scene list to load is empty!");
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Menu))
        {
            CRMainMenu mainMenu = FindObjectOfType<CRMainMenu>();

            if (mainMenu != null)
            {
                if (mainMenu.IsShow)
                {
                    mainMenu.Hide();
                }
                else
                {
                    mainMenu.Show();
                }
            }
        }

        if (isPlaying && sceneLoadingComplete && !isDurationTimeLeft)
        {
            // Ticks are 100 ns, so DurationTime 3000 at timeScale 1 waits 30,000,000 ticks. A
            // timeScale of 0 makes the wait zero.
            if (DateTime.Now.Ticks - currentTime >= TimeSpan.FromMilliseconds(DurationTime * Time.timeScale).Ticks)
            {
                // The settings object is destroyed so it does not linger in later scenes despite
                // DontDestroyOnLoad.
                DestroyImmediate(preloaderSceneSettings.gameObject);
                isDurationTimeLeft = true;

                if (OnDurationTimeLeftCallback != null)
                {
                    OnDurationTimeLeftCallback();
                }
            }
        }
    }

    public bool IsPlaying
    {
        get { return isPlaying; }
    }

    public void Play()
    {
        isPlaying = true;
        currentTime = DateTime.Now.Ticks;
        sceneLoadingComplete = false;
        isDurationTimeLeft = false;
        loadedScenesCount = 0;

        // Wraps the index after Stop has moved it past the last child.
        if (currentObjectIndex >= preloaderObjectList.Count)
        {
            currentObjectIndex = 0;
        }

        if (isFirstPlay)
        {
            currentObjectIndex = preloaderObjectList.IndexOf(StartObject);
        }

        preloaderObjectList[currentObjectIndex].SetActive(true);
    }

    public void Continue()
    {
        currentTime = DateTime.Now.Ticks;
        sceneLoadingComplete = false;
        isDurationTimeLeft = false;
        loadedScenesCount = 0;
    }

    public void Stop()
    {
        isPlaying = false;
        // The index moves on after hiding the child; the next Play wraps it if needed.
        preloaderObjectList[currentObjectIndex].SetActive(false);
        currentObjectIndex++;

        if (isFirstPlay)
        {
            isFirstPlay = false;
            currentObjectIndex = 0;
            // After the first run the start object leaves the list, so it never comes back in the
            // rotation, and the index restarts at 0.
            preloaderObjectList.Remove(StartObject);
        }
    }
}
