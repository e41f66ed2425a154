// Stand-in for Fabric Answers (Fabric.Answers.Answers): events are only logged.
using System.Collections.Generic;

namespace Fabric.Answers
{
    public class Answers
    {
        /// <summary>
        /// Only logs; Fabric Answers sends events to its service.
        /// </summary>
        public static void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null)
        {
            UnityEngine.Debug.Log("[Answers] LogLevelStart " + levelName);
        }

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            UnityEngine.Debug.Log("[Answers] LogCustom " + eventName);
        }
    }
}
