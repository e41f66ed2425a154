namespace Library
{
    /// <summary>
    /// A player that a new game can be started with: a friend, a random player or a bot.
    /// </summary>
    public class FriendListInfo
    {
        public string name;
        public string fbId;
        public string refId;

        public FriendListInfo(string name, string fbId, string refId)
        {
            this.name = name;
            this.fbId = fbId;
            this.refId = refId;
        }
    }
}
