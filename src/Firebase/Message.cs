using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

namespace Firebase
{
    /// <summary>
    /// Kept inside Chat's saved lists and sent to the server as a %-joined string.
    /// </summary>
    [System.Serializable]

    public class Message
    {
        public string refId;
        public string chatId;
        public string msg;
        long ts;
        public object st = ServerValue.Timestamp;
        bool synced = false;
        public Message(string msg)
        {
            this.refId = User.RefId;
            this.msg = msg;
            // Uses the same clock as the rest of the chat. Chat.addChatMessage may raise the value
            // to keep keys unique.
            this.ts = Util.GetCurrentTimestamp();
        }
        public Message(string msg, long timestamp)
        {
            this.refId = User.RefId;
            this.msg = msg;
            ts = timestamp;
        }
        public Message(string uid, string msg, long timestamp)
        {
            this.refId = uid;
            this.msg = msg;
            ts = timestamp;
        }
        public Message(string refid, string msg, long timestamp, string chatId)
        {
            this.chatId = chatId;
            this.refId = refid;
            this.msg = msg;
            ts = timestamp;
        }

        public string ChatId { get => chatId; set => chatId = value; }
        public bool Synced { get => synced; set => synced = value; }
        public long Ts { get => ts; set => ts = value; }

        public string toJson()
        {
            // JsonUtility writes no dictionary, so the fields are written as a JSONObject.
            JSONObject msgJson = new JSONObject();
            msgJson.AddField("uid", refId);
            msgJson.AddField("msg", msg);
            msgJson.AddField("ts", ts);

            return msgJson.Print();
        }

        /// <summary>
        /// The fields are chatId, msg, refId, ts in that order; only msg may contain '%'. Example:
        /// chatId "a,b", msg "5%off", refId "b" and ts 1000 give "a,b%5%off%b%1000".
        /// </summary>
        public string getMinimalMessage()
        {
            string delimiter = "%";
            return chatId + delimiter + msg + delimiter + refId + delimiter + ts;
        }

        public static Message decodeAndConstructMessage(string encodedMessage)
        {
            // For that example, last is 4, refId is splits[3], and msg rejoins two parts into
            // "5%off". A last field that is not a number throws a FormatException.
            string[] splits = encodedMessage.Split('%');
            // The text may hold the delimiter itself, so the other fields are read from both ends.
            int last = splits.Length - 1;
            // The sender's timestamp is kept: it is the message's own key, so a burst received in
            // one loop keeps every message and a repeat of the same message is still recognised.
            return new Message(splits[last - 1], string.Join("%", splits, 1, last - 2), System.Convert.ToInt64(splits[last]), splits[0]);

        }
    }

    /// <summary>
    /// Negates the natural order, so a SortedList using it keeps the largest key at index 0.
    /// </summary>
    [Serializable]
    public class ReverseComparer<T>
    : IComparer<T> where T : IComparable<T>
    {
        public int Compare(T obj1, T obj2)
        {
            return -obj1.CompareTo(obj2);
        }
    }
}
