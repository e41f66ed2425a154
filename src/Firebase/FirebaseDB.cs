/*
 * Sets up the realtime database when the component starts. It points the editor at the database
 * URL, takes the root reference, keeps the whole tree synced locally, and hands the reference to
 * Chat and Messenger. getNewChatMessages attaches childAdded to a chat's node, ordered by "ts"
 * from startTime. childAdded logs either the error or the child's "msg" field.
 */
using System.Collections.Generic;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using UnityEngine;

namespace Firebase
{
    public class FirebaseDB : MonoBehaviour
    {

        private static DatabaseReference dbRef;
        // Start is called before the first frame update
        void Start()
        {
            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://chat-db.example/");

            dbRef = FirebaseDatabase.DefaultInstance.RootReference;
            // Keeps a local copy of the data under this reference up to date even when nothing is
            // listening.
            dbRef.KeepSynced(true);
            // Chat sync and Messenger both depend on this reference, so this step must run before
            // either of them is used.
            Chat.setDatabaseRef(dbRef);
            Messenger.DbRef = dbRef;
        }

        public static DatabaseReference getDBRef()
        {
            return dbRef;
        }

        void getNewChatMessages(string chatId, long startTime)
        {
            FirebaseDatabase.DefaultInstance
            .GetReference("chats/" + chatId)
            .OrderByChild("ts")
            .StartAt(startTime)
            .ChildAdded += childAdded;
        }

        public void childAdded(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.Log(args.DatabaseError.Message);
                return;
            }
            DataSnapshot snapshot = args.Snapshot;
            // The cast expects each child to be an object with a "msg" key.
            Dictionary<string, object> dict = (Dictionary<string, object>)snapshot.Value;
            Debug.Log(dict["msg"]);
        }
    }
}
