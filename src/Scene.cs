/*
 * Shows a loading screen that loads LoginScene asynchronously, fills a slider and rotates random
 * loading texts. It fires one-time Firebase events guarded by PlayerPrefs keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Scene : MonoBehaviour
{
    public Slider bar;
    public Text loadingText;
    private int listCount;

    void Start()
    {
      bar.value = 0;
      listCount = Constants.LOADING_TEXT_LIST.Count;

      StartCoroutine(AsynchronousLoad("LoginScene"));
      // Used as the suffix of the minimize event name in OnApplicationPause.
      Util.curScreen = 16;
    }

    IEnumerator AsynchronousLoad(string scene)
    {
        // Waits one frame so the loading screen draws before the load begins.
        yield return null;

        AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
        // With activation held, Unity stops the load's progress at 0.9, which is why the loop
        // below waits for that value.
        ao.allowSceneActivation = false;

        System.Random r = new System.Random();
        loadingText.text = Constants.LOADING_TEXT_LIST[r.Next(0, listCount)];

        if (!PlayerPrefs.HasKey("splash_loading_view"))
        {
          Library.FirebaseEvents.FireFirebaseEvent("splash_loading_view");
          PlayerPrefs.SetInt("splash_loading_view", 1);
          PlayerPrefs.Save();
        }


        while (ao.progress < 0.9f)
        {
            // Maps 0 to 0.9 onto the full bar. Example: progress 0.45 shows as 0.5.
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            bar.value = progress;

            // Re-picks the text on each frame where the tenths digit is 0, 4 or 8, so the text
            // changes during those stretches of the bar.
            if ((int)(progress * 10.0f) % 4 == 0)
            {
                loadingText.text = Constants.LOADING_TEXT_LIST[r.Next(0, listCount)];
            }
            yield return null;
        }

        ao.allowSceneActivation = true;
        if (!PlayerPrefs.HasKey("login_load"))
        {
          Library.FirebaseEvents.FireFirebaseEvent("login_load");
          PlayerPrefs.SetInt("login_load", 1);
          PlayerPrefs.Save();
        }
        

        while (!ao.isDone)
        {
            bar.value = Mathf.Clamp01(ao.progress / 0.9f);
            loadingText.text = Constants.LOADING_TEXT_LIST[r.Next(0, listCount)];
            yield return null;
        }

        bar.value = ao.progress;
    }

    private void OnApplicationPause(bool pause)
    {
        // The saved key means this event fires only on the first pause ever, not on each pause.
        if (pause && (!PlayerPrefs.HasKey("minimize")))
        {
            Library.FirebaseEvents.FireFirebaseEvent("minimize" + Util.curScreen);
            PlayerPrefs.SetInt("minimize", 1);
            PlayerPrefs.Save();

            // the app is sent to background
        }      
    }
}
