/*
 * Loads the Game scene asynchronously and raises the menu-loaded event when it finishes, or
 * switches to the Reset scene; the object survives scene loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class ScenesController : MonoBehaviour
{
    static ScenesController s_instance = null;
    public static bool Exists() { return s_instance != null; }

    AsyncOperation _current_load = null;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        // The instance is set in Start, so a LoadGame call before this object's Start finds none
        // and logs an error.
        s_instance = this;
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    public static void LoadGame()
    {
        if (s_instance == null)
        {
            DebugTool.LogError("ScenesController doesn't exists.");
            return;
        }

        s_instance.StartCoroutine(s_instance._LoadLevelAsync());
    }

    public static void ResetGame()
    {
        // Needs no instance.
        SceneManager.LoadScene("Reset");
    }

    IEnumerator _LoadLevelAsync()
    {
        _current_load = SceneManager.LoadSceneAsync("Game");

        // Polled once per frame. The coroutine keeps running after the switch because this object
        // survives scene loads.
        while (!_current_load.isDone)
        {
            yield return null;
        }

        EventController.OnMenuLoaded();
    }
}
