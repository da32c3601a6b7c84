/*
 * Creates an object that survives scene loads, waits delay seconds, then waits nextDelay more if
 * it is set, and loads the named scene. current points at the newest one. Remove clears current
 * only if it still points here, tells OnRemoved and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour
{
    public static Loading current;

    public event Action<Loading> OnRemoved;

    public bool isLaunchLoading;
    public float nextDelay;

    public static Loading Create(string sceneName, float delay = 0f)
    {
        GameObject go = new GameObject("Loading");
        DontDestroyOnLoad(go);
        Loading loading = go.AddComponent<Loading>();
        current = loading;
        loading.StartCoroutine(loading.LoadScene(sceneName, delay));
        return loading;
    }

    IEnumerator LoadScene(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay);
        // nextDelay is read after the first wait, so setting it right after Create still takes
        // effect.
        if (nextDelay > 0f)
        {
            yield return new WaitForSeconds(nextDelay);
        }
        SceneManager.LoadScene(sceneName);
    }

    public void Remove()
    {
        if (current == this)
        {
            current = null;
        }
        if (OnRemoved != null)
        {
            OnRemoved(this);
        }
        Destroy(gameObject);
    }
}
