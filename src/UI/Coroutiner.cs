using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not a MonoBehaviour (or that may be destroyed before the
/// coroutine ends), on a hidden object kept across scenes.
/// </summary>
public static class Coroutiner
{
    /// <summary>
    /// The component that runs the coroutines.
    /// </summary>
    private class CoroutinerBehaviour : MonoBehaviour
    {
    }

    private static CoroutinerBehaviour runner;

    private static CoroutinerBehaviour Runner
    {
        get
        {
            if (runner == null)
            {
                GameObject go = new GameObject("Coroutiner");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<CoroutinerBehaviour>();
            }
            return runner;
        }
    }

    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        return Runner.StartCoroutine(routine);
    }

    /// <summary>
    /// Calls the method once the delay, in seconds of game time, has passed.
    /// </summary>
    public static void CallMethodWithDelay(Action method, float delay)
    {
        Runner.StartCoroutine(CallAfter(method, delay));
    }

    private static IEnumerator CallAfter(Action method, float delay)
    {
        yield return new WaitForSeconds(delay);
        method();
    }
}
