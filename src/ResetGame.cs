/*
 * Clears the running game and restarts it from the Loading scene.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SceneManagement;

public class ResetGame : MonoBehaviour
{
    bool startReset;

    private void Start()
    {
        DebugTool.LogError("GAME RESET");

        // Destroy every other game object
        List<GameObject> Objs = new List<GameObject>(FindObjectsOfType<GameObject>());

        List<GameObject> cleanedVersion = new List<GameObject>();
        for (int i = 0; i < Objs.Count; i++)
        {
            // Only root objects are collected, since destroying a root also destroys its children.
            // This object and the Main Camera are kept.
            if (Objs[i] != null && Objs[i].transform.parent == null && Objs[i] != gameObject && Objs[i].name != "Main Camera")
                cleanedVersion.Add(Objs[i]);
        }

        for (int i = 0; i < cleanedVersion.Count; i++)
        {
            if (cleanedVersion[i] != null)
                Destroy(cleanedVersion[i]);
        }

        if (AlertPop.Exists())
            AlertPop.Destroy();
        if (AdPop.Exists())
            AdPop.Destroy();

        cleanedVersion.Clear();
        cleanedVersion = null;

        Resources.UnloadUnusedAssets();
        // Unity applies Destroy at the end of the frame, so the scene load waits for the next
        // Update, after the objects are gone.
        startReset = true;
    }

    private void Update()
    {
        if (startReset)
        {
            startReset = false;

            SceneManager.LoadScene("Loading");
        }
    }
}
