/*
 * Runs the map loading screen as a scene-wide singleton. StartMapLoading switches to the loading
 * camera and starts a polling coroutine that mirrors the map populator's completion on a progress
 * bar. Once completion passes loadingDoneThreshold, the coroutine marks the player ready, waits
 * for the player controller to exist and switches back to the game cameras. SetMapLoading is the
 * one switch between the two camera sets.
 */
using UnityEngine;
using System.Collections;

public class MapLoading : MonoBehaviour
{
    public static MapLoading instance = null;

    public bool loading = false;

    public Camera uiCamera = null;
    public Camera mainGameCamera = null;
    public Camera mainUiCamera = null;

    public float timer = 0;
    public float loadingDoneThreshold = 10.0f;
    public float mapCameraChangeTime = 5.0f;

    public UIProgressBar progressBar = null;
    public SpriteText debugLoadingLabel = null;
    public SpriteText destinationLabel = null;

    void Awake()
    {
        if (instance != null)
        {
            GADebug.Error("Tried to instantiate multiple instances of MapLoading!");
            return;
        }

        instance = this;
    }

    public void StartMapLoading()
    {
		Flurry.logEvent(Flurry.EV_MAP_LOADING, true);

        SetMapLoading(true);
        // Started by name so that StopMapLoading can stop it with StopCoroutine using the same
        // string.
        StartCoroutine("MapLoadingLoop");
    }

    public void StopMapLoading()
    {
        StopCoroutine("MapLoadingLoop");
		Flurry.endTimedEvent(Flurry.EV_MAP_LOADING);
    }

    private IEnumerator MapLoadingLoop()
    {
        while (true)
        {
            timer += Time.deltaTime;

            if (MapPopulator.instance.completionPercentage > loadingDoneThreshold)
            {
                ApplicationState.instance.PlayerReady(true);

                while (PlayerController.instance == null)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(0.5f);
                SetMapLoading(false);
                StopMapLoading();
            }

            // Shows completion as a ratio of the threshold: with a threshold of 10 and a
            // completion of 4, the bar shows 0.4 and the label shows 40%.
            progressBar.Value = MapPopulator.instance.completionPercentage / loadingDoneThreshold;
            
            if (debugLoadingLabel != null)
            {
                debugLoadingLabel.Text = "" + (int)((MapPopulator.instance.completionPercentage / loadingDoneThreshold) * 100) + "%";
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void SetMapLoading(bool enabled)
    {
        GADebug.Log("SetMapLoading(" + enabled + ")");

        loading = enabled;
        uiCamera.enabled = enabled;
        mainGameCamera.enabled = !enabled;
        mainUiCamera.enabled = !enabled;
        // Turning loading off also deactivates this object and its children.
        gameObject.SetActiveRecursively(enabled);

        if (enabled) {
            // This runs only when loading is switched on, so the player is marked not ready here;
            // the loop sets readiness to true later.
            ApplicationState.instance.PlayerReady(!enabled);
        }
    }

    public void SetDestinationLabel(string text)
    {
        if (destinationLabel != null)
        {
            destinationLabel.Text = text;
        }
    }
}
