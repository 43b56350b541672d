/*
 * A bonus clock that flies to the timer and adds five seconds on arrival. iTween calls
 * OnReachTimer by name when the 0.6-second move ends. That method then restarts the countdown,
 * notifies listeners and destroys the clock.
 */
using System;
using UnityEngine;

public class Clock : MonoBehaviour
{
    private const int BONUS_SECONDS = 5;

    public bool isFlying;
    public event Action<Clock> onMoveComplete;

    private TimerText timer;

    /// <summary>
    /// Flies to the timer and adds BONUS_SECONDS to it on arrival.
    /// </summary>
    public void Move2Timer(TimerText timer)
    {
        this.timer = timer;
        isFlying = true;
        iTween.MoveTo(gameObject, iTween.Hash("position", timer.transform.position, "time", 0.6f, "oncomplete", "OnReachTimer"));
    }

    /// <summary>
    /// The method name must match the "oncomplete" string given to iTween.
    /// </summary>
    private void OnReachTimer()
    {
        isFlying = false;
        timer.SetTime(timer.timeValue + BONUS_SECONDS);
        // If the timer is already counting down, Run does nothing, and the added seconds just
        // extend the current countdown.
        timer.Run();
        if (onMoveComplete != null) onMoveComplete(this);
        Destroy(gameObject);
    }
}
