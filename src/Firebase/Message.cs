using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

namespace Firebase
{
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
            Dictionary<string, object> gun_data =
                new Dictionary<string, object>();
            gun_data.Add("uid", refId);
            gun_data.Add("msg", msg);
            gun_data.Add("ts", ts);

            string json_string = JsonUtility.ToJson(gun_data);
            return json_string;
        }

        public string getMinimalMessage()
        {
            string data = string.Empty;
            string delimiter = "%";
            data = chatId + delimiter + msg + delimiter + refId + delimiter + ts;
            return data;
        }

        public static Message decodeAndConstructMessage(string encodedMessage)
        {
            string[] splits = encodedMessage.Split('%');
            Message newMessage = new Message(splits[2], splits[1], System.Convert.ToInt64(splits[3]), splits[0]);
            if (newMessage.refId != User.RefId)
            {
                newMessage.Ts = Util.GetCurrentTimestampInMs();
            }

            return newMessage;

        }
    }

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
