/*
 * Keeps one conversation's messages in two lists keyed by timestamp and sorted newest first.
 * msgList holds messages filled in by callers, and tmpMsgList holds messages written locally.
 * addChatMessage stamps a new message, files it in tmpMsgList under a free key and calls
 * syncNewMesssages. That method pushes each unsynced message to both participants' nodes under
 * chats/chat_st and then saves the chat file. Load restores both lists from that file and drops
 * pending entries that were already synced. The static database reference must be set through
 * setDatabaseRef before any sync runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
namespace Firebase
{
    public class Chat
    {
        /// <summary>
        /// Shared by every chat instance; it is set once, at database setup.
        /// </summary>
        static DatabaseReference dbRef;
        bool subscribedForNewMessages = false;
        /// <summary>
        /// The reversed comparer puts the largest timestamp at index 0, which
        /// getMaxTimestampInMessageList relies on.
        /// </summary>
        SortedList<long, Message> msgList = new SortedList<long, Message>(new ReverseComparer<long>());
        SortedList<long, Message> tmpMsgList = new SortedList<long, Message>(new ReverseComparer<long>());
        /// <summary>
        /// In this class it is only saved and restored, under the key "lsm".
        /// </summary>
        long lastServerMessageReceived = -1;
        long lastMessageWritten = -1;
        string chatId = string.Empty;
        string o_refId = string.Empty;

        public Chat(string refid)
        {
            o_refId = refid;
            // The chat id is derived from the other participant's refid, which is kept as o_refId
            // for the push path.
            chatId = Util.GetChatId(o_refId);
        }

        public bool SubscribedForNewMessages { get => subscribedForNewMessages; set => subscribedForNewMessages = value; }
        public string ChatId { get => chatId; set => chatId = value; }
        public SortedList<long, Message> MsgList { get => msgList; set => msgList = value; }

        public static void setDatabaseRef(DatabaseReference dbRef)
        {
            Chat.dbRef = dbRef;
        }

        public void loadAndStartMonitoring()
        {
            Load();
        }

        public void addChatMessage(Message msg)
        {
            msg.ChatId = chatId;
            // The server timestamp placeholder is replaced by the database's own time once the
            // message is written.
            msg.st = ServerValue.Timestamp;
            // The clock gives whole seconds: a second message within one takes the next free key.
            while (tmpMsgList.ContainsKey(msg.Ts) || msgList.ContainsKey(msg.Ts))
            {
                ++msg.Ts;
            }
            tmpMsgList.Add(msg.Ts, msg);
            lastMessageWritten = msg.Ts;
            // The notification is sent before the upload is attempted.
            Game.SendNotifForMessage(o_refId, msg.msg);
            syncNewMesssages();
        }
        /// <summary>
        /// Returns the timestamp of the newest stored message, or 0 when the list is empty; with
        /// keys 100 and 250, index 0 holds 250.
        /// </summary>
        public long getMaxTimestampInMessageList()
        {
            IList<Message> list = msgList.Values;
            if (list.Count == 0)
            {
                return 0;
            }
            return list[0].Ts;
        }

        public bool Load()
        {
            // Returns false when no file exists, and then both lists stay as they were.
            object loadedObject = Util.LoadFromFile("chat_" + chatId);
            if (loadedObject != null)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)loadedObject;
                chatId = dict["id"].ToString();
                msgList = (SortedList<long, Message>)dict["list"];
                tmpMsgList = (SortedList<long, Message>)dict["tmpList"];

                // Indexes are collected first and removed from the highest down, so each removal
                // leaves the earlier indexes valid: with indexes 1 and 3, index 3 goes first, then
                // index 1.
                List<int> indexesToRemove = new List<int>();
                int index = 0;
                foreach (KeyValuePair<long, Message> entry in tmpMsgList)
                {
                    if (entry.Value.Synced)
                    {
                        indexesToRemove.Add(index);
                    }
                    ++index;
                }

                for (int i = indexesToRemove.Count - 1; i >= 0; --i)
                {
                    tmpMsgList.RemoveAt(indexesToRemove[i]);
                }


                lastServerMessageReceived = (long)dict["lsm"];
                // This is taken from msgList, not from the pending list.
                lastMessageWritten = getMaxTimestampInMessageList();
                return true;
            }
            return false;
        }

        public void Save()
        {
            Debug.Log("save message called");
            Dictionary<string, object> save = new Dictionary<string, object>();
            save.Add("id", chatId);
            save.Add("list", msgList);
            save.Add("lsm", lastServerMessageReceived);
            save.Add("tmpList", tmpMsgList);
            Util.WriteToFile("chat_" + chatId, save);
        }

        public void syncNewMesssages()
        {
            Debug.Log("Synching New Messages");
            bool needSave = false;
            // The loop walks from newest to oldest and stops at the first of the user's messages
            // that is already synced.
            foreach (KeyValuePair<long, Message> entry in tmpMsgList)
            {
                Message msg = entry.Value;
                // Entries from any other sender are logged and skipped.
                if (msg.refId == User.RefId)
                {
                    if (!msg.Synced)
                    {
                        JSONObject msgJson = new JSONObject();
                        msgJson.AddField("encoded", msg.getMinimalMessage());
                        JSONObject value = new JSONObject();
                        // {".sv":"timestamp"} is the Firebase server-value placeholder, which the
                        // server replaces with its own time in milliseconds.
                        value.AddField(".sv", "timestamp");
                        msgJson.AddField("st", value);


                        string encoded = msgJson.ToString();
                        // The same encoded value goes under a new push key in both the recipient's
                        // node and the sender's node. The message is marked synced as soon as the
                        // writes are issued, without waiting for their tasks.
                        DatabaseReference child_ref = dbRef.Child("chats/chat_st/").Child(o_refId).Push();
                        child_ref.SetRawJsonValueAsync(encoded);
                        DatabaseReference sender_ref = dbRef.Child("chats/chat_st/").Child(User.RefId).Push();
                        sender_ref.SetRawJsonValueAsync(encoded);

                        msg.Synced = true;
                        needSave = true;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    Debug.LogError("issue raised while syncing");
                }


            }

            // The file is rewritten only when at least one message was uploaded.
            if (needSave)
            {
                Save();
            }
        }
    }
}
