/*
 * Hides or shows a list of renderers together, depending on how far the main camera is from one
 * shared center point. AddObject registers objects that have a MeshRenderer and moves the center.
 * StartLOD must be called to begin polling, which repeats every half second to one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectLOD : MonoBehaviour {
    private Vector3 origo = Vector3.zero;

    public float LODDistance = 16f;

    public List<GameObject> objectList = new List<GameObject>();

    public void StartLOD() {
        StartCoroutine(LODUpdate());
    }

    public void AddObject(GameObject go) {
        if (go.GetComponent<MeshRenderer>() != null) {
            objectList.Add(go);

            // Moves the center halfway toward the new object, so later objects weigh more:
            // starting from zero, an object at (10,0,0) puts the center at (5,0,0).
            origo = (origo + go.transform.position) / 2;
        } else {
            GADebug.Error("Tried to add a GameObject to ObjectLOD without MeshRenderer attached.");
        }
    }

    private IEnumerator LODUpdate() {
        // Renderers start enabled, so the first check far away hides them.
        bool prevEnabled = true;

        while (true) {
            var mainCamera = GameController.instance.mainCamera;
            var dist = (mainCamera.transform.position - origo).sqrMagnitude;

            // A level below 9 means a squared distance above 2 * LODDistance squared, which is
            // about 22.6 units at the default of 16.
            int LOD = (int)Mathf.Max(11 - dist / (LODDistance * LODDistance), 0);

            if (LOD < 9) {
                if (prevEnabled) {
                    foreach (GameObject go in objectList) {
                        go.GetComponent<MeshRenderer>().enabled = false;
                    }

                    prevEnabled = false;
                }
            } else {
                if (!prevEnabled) {
                    foreach (GameObject go in objectList) {
                        go.GetComponent<MeshRenderer>().enabled = true;
                    }

                    prevEnabled = true;
                }
            }

            yield return new WaitForSeconds(0.5f + Random.value * 0.5f);
        }
    }
}
