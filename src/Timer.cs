/*
 * Runs a task once after a delay, as a coroutine started on the given behaviour.
 */
using System;
using System.Collections;
using UnityEngine;

public class Timer
{
    public static void Schedule(MonoBehaviour behaviour, float seconds, Action task)
    {
        behaviour.StartCoroutine(Run(seconds, task));
    }

    /// <summary>
    /// The wait is in scaled game time, through WaitForSeconds.
    /// </summary>
    private static IEnumerator Run(float seconds, Action task)
    {
        yield return new WaitForSeconds(seconds);
        task();
    }
}
