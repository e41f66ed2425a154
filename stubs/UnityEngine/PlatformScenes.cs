// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: LoadSceneAsync climbs to 0.9 over
// a few frames, holds there while allowSceneActivation is false, then builds the scene that the
// start program registered (EngineHost.LoadScene) and finishes.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            Action step = null;
            step = () =>
            {
                if (op.progress < 0.9f)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.3f);
                    return;
                }
                if (!op.allowSceneActivation) return;
                EngineHost.FrameStarted -= step;
                EngineHost.LoadScene(sceneName);
                op.progress = 1f;
                op.isDone = true;
            };
            EngineHost.FrameStarted += step;
            return op;
        }
    }
}
