/*
 * Singleton registry of the current user's chats, keyed by chat id. It is persisted in
 * messenger.dat as the list of ids plus the server time of the last received message. Load
 * restores the ids with null placeholders, which getChatForUser replaces on demand by loading each
 * chat from its own file. Load then subscribes to the user's node under chats/chat_st, ordered by
 * "st" and starting just after the last received time. Each added child is decoded, filed into its
 * chat and saved, and shown live or as a notice depending on the current screen, after which the
 * registry is saved. DbRef must be set first, which FirebaseDB.Start does.
 */
using System.Collections.Generic;
using System.Security;
using Firebase.Database;
using Library;

namespace Firebase
{
    public class Messenger
    {
        static DatabaseReference dbRef;
        const string FILENAME = "messenger.dat";
        static Messenger messenger = null;
        Dictionary<string, Chat> chatsMap = new Dictionary<string, Chat>();
        /// <summary>
        /// Holds the server "st" value of the newest message received; the subscription resumes
        /// after it.
        /// </summary>
        long lastMessageRecieved = 0;

        private Messenger()
        {

        }

        /// <summary>
        /// Created on the first call, and the same instance is returned afterwards.
        /// </summary>
        public static Messenger getMessenger()
        {
            if (messenger != null)
            {
                return messenger;
            }
            else
            {
                messenger = new Messenger();
            }
            return messenger;
        }

        public static DatabaseReference DbRef { get => dbRef; set => dbRef = value; }

        public void Save()
        {
            // Only the ids are written; each chat's messages are stored separately through
            // Chat.Save.
            List<string> chatIds = new List<string>();
            foreach (KeyValuePair<string, Chat> entry in chatsMap)
            {
                chatIds.Add(entry.Key);
            }
            Dictionary<string, object> savedDict = new Dictionary<string, object>();
            savedDict.Add("list", chatIds);
            savedDict.Add("ts", lastMessageRecieved);
            Util.WriteToFile(FILENAME, savedDict);
        }

        public void Load()
        {
            object loadedValue = Util.LoadFromFile(FILENAME);
            if (loadedValue != null)
            {
                Dictionary<string, object> savedDict = (Dictionary<string, object>)loadedValue;
                List<string> chatIds = (List<string>)savedDict["list"];
                // Ids already in the map keep their entries; new ids get null until a chat is
                // requested.
                foreach (string chatId in chatIds)
                {
                    if (!chatsMap.ContainsKey(chatId))
                    {
                        chatsMap.Add(chatId, null);
                    }
                }
                lastMessageRecieved = (long)savedDict["ts"];
            }
            // Subscribes even when no file was found, starting from 0.
            subscribeForNewData();
        }

        public bool isChatPresentWithUser(string refid)
        {
            string chatId = Util.GetChatId(refid);
            return chatsMap.ContainsKey(chatId);
        }
        public bool isChatPresent(string chatId)
        {
            return chatsMap.ContainsKey(chatId);
        }

        /// <summary>
        /// Expects two refids separated by a comma and picks the one that is not the current user,
        /// so "A,B" seen by user B gives A.
        /// </summary>
        public Chat getChatForUserWithChatId(string chatId)
        {
            string[] splits = chatId.Split(',');
            string other_id = string.Empty;
            if (splits[0] == User.RefId)
            {
                other_id = splits[1];
            } else
            {
                other_id = splits[0];
            }
            return getChatForUser(other_id);
        }

        /// <summary>
        /// Has three cases. A present, loaded chat is returned as is. A present but null entry is
        /// built, loaded from its file and cached. An absent chat is created, which also saves the
        /// registry.
        /// </summary>
        public Chat getChatForUser(string other_refid)
        {
            string chatId = Util.GetChatId(other_refid);
            Chat chat = null;
            if (isChatPresent(chatId))
            {
                if (chatsMap[chatId] != null)
                {
                    return chatsMap[chatId];
                }
                chat = new Chat(other_refid);
                chat.Load();
                chatsMap[chatId] = chat;
                return chat;
            }
            else
            {
                chat = createNewChat(other_refid);
                return chat;
            }
        }

        Chat createNewChat(string refid)
        {
            Chat newChat = null;
            string chatId = Util.GetChatId(refid);
            // If the chat is already registered, the existing entry is returned and nothing is
            // saved.
            if (chatsMap.ContainsKey(chatId))
            {
                UnityEngine.Debug.LogError("chat already present");
                newChat = chatsMap[chatId];
            } else
            {
                newChat = new Chat(refid);
                chatsMap[chatId] = newChat;
                Save();
            }
            return newChat;
        }

        public void subscribeForNewData()
        {
            UnityEngine.Debug.Log("Subscribe new data");

        // StartAt(lastMessageRecieved + 1) skips the message already received: with a stored value
        // of 5000, the query begins at 5001.
        FirebaseDatabase.DefaultInstance
           .GetReference("chats/chat_st//" + User.RefId)
           .OrderByChild("st")
           .StartAt(lastMessageRecieved + 1)
           .ChildAdded += childAdded;
        }

        public void childAdded(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                UnityEngine.Debug.Log(args.DatabaseError.Message);
                return;
            }
            DataSnapshot snapshot = args.Snapshot;
            Dictionary<string, object> dict = (Dictionary<string, object>)snapshot.Value;
            string minimalMessage = dict["encoded"].ToString();
            // The stored resume point is updated before the message is decoded, from the
            // server-filled "st".
            lastMessageRecieved = (long)dict["st"];
            Message newMsg = Message.decodeAndConstructMessage(minimalMessage);
            // It came from the server, so it is marked synced.
            newMsg.Synced = true;

            // The user's own messages also arrive here, since they are written to the sender's
            // node too. The key check keeps SortedList.Add from throwing on a timestamp that is
            // already stored.
            Chat chat = getChatForUserWithChatId(newMsg.ChatId);
            if (chat.MsgList.ContainsKey(newMsg.Ts))
            {
                UnityEngine.Debug.Log("messages already contains message at this timestamp, omitting current message. Need to debug why this happens");
            } else
            {
                chat.MsgList.Add(newMsg.Ts, newMsg);
                chat.Save();
            }

            // No notice is shown for the user's own message. With the home canvas active, a chat
            // notice is shown. On the game or possible-words screen, the open chat screen gets the
            // message live, and a notice is shown only on the game screen. On any other screen,
            // nothing is shown.
            if (newMsg.refId == User.RefId)
            {
                UnityEngine.Debug.Log("No need to send notif, as message from current user only");
            }
            else if (UIController.instance.homeCanvas.activeSelf)
            {
				Track.TrackCounter ("local", "sent", "chat", "", "", "text", "", "", "");
                UIController.instance.ShowInPlayNotif(newMsg.refId, "chat");
            }
            else if (Util.curScreen == Util.GAME || Util.curScreen == Util.POSSIBLEWORDS)
            {
                if (ChatScreen.instance != null)
                {
                    ChatScreen.instance.showRealTimeMessage(chat.ChatId, newMsg);
                }

                if (Util.curScreen != Util.POSSIBLEWORDS)
                {
					Track.TrackCounter ("local", "sent", "chat", "", "", "text", "", "", "");
                    UIController.instance.ShowInPlayNotif(newMsg.refId, "chat");
                }
            }

            // Persists the updated resume time after every message.
            Save();
        }
    }
}
