// Stand-in for the Adjust Unity SDK (com.adjust.sdk): events are only logged.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        internal readonly string eventToken;
        internal readonly List<string> partnerParameters = new List<string>();

        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

        public void addPartnerParameter(string key, string value) { partnerParameters.Add(key + "=" + value); }
    }

    public class Adjust
    {
        /// <summary>
        /// Only logs; the Adjust SDK sends the event to Adjust's servers.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            UnityEngine.Debug.Log("[Adjust] trackEvent " + adjustEvent.eventToken + " " + string.Join(",", adjustEvent.partnerParameters));
        }
    }
}
