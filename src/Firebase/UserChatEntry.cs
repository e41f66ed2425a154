/*
 * Serializable record of another user's refid and a last-update time, which starts as the current
 * time in milliseconds.
 */
namespace Firebase
{
    [System.Serializable]
    public class UserChatEntry
    {
        public string refid;
        public long lastUpdate;

        public UserChatEntry()
        {
            lastUpdate = Util.GetCurrentTimestampInMs();
        }

        public long LastUpdate { get => lastUpdate; set => lastUpdate = value; }
        public string Refid { get => refid; set => refid = value; }
    }
}
