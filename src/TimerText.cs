/*
 * A countdown label for timed levels. Run starts it, SetTime changes it, and completion is
 * reported through onCountDownComplete.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TimerText : MonoBehaviour
{
    public int timeValue;
    public Action onCountDownComplete;

    private bool isRunning;

    /// <summary>
    /// Counts down one a second; at 0 it stops and calls onCountDownComplete.
    /// </summary>
    public void Run()
    {
        // This guard keeps a second Run, such as the one Clock makes, from starting a parallel
        // countdown.
        if (isRunning) return;
        isRunning = true;
        StartCoroutine(CountDown());
    }

    private IEnumerator CountDown()
    {
        SetTime(timeValue);
        // timeValue is re-read on each pass, so time added mid-count extends the loop. Starting
        // from 3, the label shows 2, 1 and 0 a second apart, and then the callback runs.
        while (timeValue > 0)
        {
            yield return new WaitForSeconds(1);
            SetTime(timeValue - 1);
        }
        isRunning = false;
        if (onCountDownComplete != null) onCountDownComplete();
    }

    public void SetTime(int value)
    {
        // Negative values are clamped to 0.
        timeValue = Mathf.Max(0, value);
        GetComponent<Text>().text = timeValue.ToString();
    }
}
