/*
 * Shows or hides a mesh renderer depending on how near the player is. A coroutine started on
 * enable polls every few seconds and turns the squared distance into a level from 0 to 11. It
 * compares that level with the material's LOD level and, when the result changes, starts a fade in
 * or out that turns the renderer on or off. The original shader is kept so it can be put back on
 * destroy.
 */
using UnityEngine;
using System.Collections;

public class MapTileLOD : MonoBehaviour {
    public float LODUpdateTreshold = 2f;
    public float LODDistance = 14f;
    public float LODFadeAmount = 1f; // percentage to fade per second (0.0 - 1.0)
    /// <summary>
    /// The tile is shown while this is at or below the computed level; Start fills it from
    /// MaterialManager unless SetLODLevel ran first.
    /// </summary>
    public float materialLOD = -1f;
    public bool detectMaterialLOD = true;
    public bool useBounds = true;

    private MeshRenderer tileRenderer;
    private MeshFilter meshFilter;
    public bool useParent;

    /// <summary>
    /// Starts false so that the first check finding the tile near fades it in.
    /// </summary>
    private bool prevEnabled = false;

    private float currentFade;

    private Shader origShader;

    private Shader alphaShader;

    private void Start() {
        tileRenderer = GetComponent<MeshRenderer>();
        if (tileRenderer == null) {
            GADebug.Error("MapTileLOD failed to start! Reason: No MeshRenderer attached.");
            Destroy(this);
            return;
        }

        // Kept so that OnDestroy can restore the shader on the shared material, which other
        // renderers may also use.
        origShader = tileRenderer.sharedMaterial.shader;

        meshFilter = GetComponent<MeshFilter>();

        if (detectMaterialLOD) {
            materialLOD = MaterialManager.instance.GetMaterialLodLevel(tileRenderer.sharedMaterial);
        }

        prevEnabled = false;
    }

    private void OnEnable() {
        // OnEnable runs before Start, so the coroutine first waits until Start has found the
        // renderer and the filter.
        StartCoroutine(LODUpdate());
    }

    private void OnDestroy() {
        if (tileRenderer != null && tileRenderer.sharedMaterial != null) {
            tileRenderer.sharedMaterial.shader = origShader;
        }
        StopAllCoroutines();
    }

    public void SetLODLevel(int lodLevel) {
        materialLOD = lodLevel;
        // With detection off, Start no longer overwrites this level.
        detectMaterialLOD = false;
    }

    private IEnumerator LODUpdate() {
        while (tileRenderer == null || tileRenderer.sharedMaterial == null || meshFilter == null || meshFilter.sharedMesh == null) {
            // Checks again every one to two seconds.
            yield return new WaitForSeconds(1 + 1 * Random.value);
        }

        // The random offset keeps many tiles from polling in the same frame.
        yield return new WaitForSeconds(.5f + .5f * Random.value);

        while (true) {
            while (PlayerController.instance == null) {
                yield return null;
            }

            var lodTransform = PlayerController.instance.transform;

            var dist = 0f;

            if (useBounds) {
                if (meshFilter != null && meshFilter.sharedMesh != null) {
                    var b = meshFilter.sharedMesh.bounds;
                    dist = b.SqrDistance(lodTransform.position);
                }
            } else {
                Transform currentTransform = transform;

                if (useParent) {
                    currentTransform = transform.parent;
                }

                dist = (lodTransform.position - currentTransform.position).sqrMagnitude;
            }

            // The level drops by one for each LODDistance squared of squared distance. With
            // LODDistance 14, a squared distance of 980 gives 11 - 5 = 6, so a material level of 6
            // is still shown and a level of 7 is hidden. Level -1 is never hidden, because LOD is
            // at least 0.
            var LOD = Mathf.Max(11f - dist / (LODDistance * LODDistance), 0f);

            if (materialLOD > LOD && !Configuration.cfg.disableTileLOD) {
                if (prevEnabled) {
                    Fade(false);
                    prevEnabled = false;
                }
            } else {
                if (!prevEnabled) {
                    Fade(true);
                    prevEnabled = true;
                }
            }

            // The next check comes after one to two times LODUpdateTreshold seconds.
            yield return new WaitForSeconds(LODUpdateTreshold + Random.value * LODUpdateTreshold);
        }
    }

    private void Fade(bool fadeIn) {
        // Only one fade runs at a time: both are stopped by name before the new one starts, so
        // they must also be started by name.
        StopCoroutine("FadeOut");
        StopCoroutine("FadeIn");

        if (fadeIn) {
            StartCoroutine("FadeIn");
        } else {
            StartCoroutine("FadeOut");
        }
    }

    private IEnumerator FadeOut() {
        if (alphaShader != null) {
            tileRenderer.sharedMaterial.shader = alphaShader;
        }

        while (currentFade > 0) {
            // LODFadeAmount is a fraction per second, so the default of 1 fades fully in one
            // second. Because currentFade starts at 0, a fade out before any fade in hides the
            // renderer at once.
            currentFade -= LODFadeAmount * Time.deltaTime;
            if (currentFade < 0) {
                currentFade = 0;
            }
            UpdateMaterialFade();
            yield return null;
        }

        tileRenderer.enabled = false;
    }

    private IEnumerator FadeIn() {
        if (alphaShader != null) {
            tileRenderer.sharedMaterial.shader = alphaShader;
        }

        tileRenderer.enabled = true;

        while (currentFade < 1) {
            currentFade += LODFadeAmount * Time.deltaTime;
            if (currentFade > 1) {
                currentFade = 1;
            }

            UpdateMaterialFade();
            yield return null;
        }

        if (alphaShader != null) {
            tileRenderer.sharedMaterial.shader = origShader;
        }
    }

    private void UpdateMaterialFade() {
        Color col = Color.white;
    }
}
