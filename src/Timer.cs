/*
 * Counts down to finalTime, a Unix time in seconds, by advancing a local clock each frame.
 * OnEnable resets finalTime to now, so it must be set after enabling. When the countdown ends with
 * forBotMove set, it fires a local notification and dismisses the bot move UI once.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
    public Text timerLabel;

    [HideInInspector]
    public double finalTime;
    private double curTime;

    [HideInInspector]
    public bool forBotMove=false;

    private void OnEnable()
    {
        curTime = finalTime = Convert.ToDouble(Util.GetCurrentTimestamp());
    }

    void Update()
    {
        curTime += Time.deltaTime;
        if (finalTime > curTime)
        {
            // Whole seconds left, e.g. 125.7 left shows "2min 5 sec"; the minutes part is left out
            // under a minute.
            long minutes = (long)(finalTime - curTime) / 60;            
            long seconds = (long)(finalTime - curTime) % 60;            
            string text = "Next move in ";
            if (minutes > 0)
                text += minutes + "min ";

            text += seconds + " sec";

            timerLabel.text = text;
        }
        else
        {
            timerLabel.text = "Next move in 0 sec";
            if (forBotMove)
            {
                forBotMove = false;
                Debug.Log("Iterating over move");
                LocalNotifHandler.instance.TriggerLocalNotif();
                GameController.data.DismissBotMoveUI();
            }
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            // Time.deltaTime does not count time spent paused, so on resume the clock is reset to
            // the wall clock.
            curTime = Util.GetCurrentTimestamp();
        }
    }


    
}
