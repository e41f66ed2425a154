// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): each player gets a token kept in
// StandIns.Settings.PlayerDataDir (fcm-token.txt); TokenReceived is raised once a run, on the
// first frame after the first handler subscribed, as the token arrives once; about once per game second the pushes that the game-server
// stand-in queued for that token (GameServer.RestServer.TakePushes) are raised as MessageReceived.
// While the app is paused (EngineHost.Paused) they wait, as in the phone's tray, and are raised on
// the first frame after it resumes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; }
        internal FirebaseMessage(IDictionary<string, string> data) { Data = data; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        internal TokenReceivedEventArgs(string token) { Token = token; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        internal MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public static class FirebaseMessaging
    {
        static bool tokenSent;
        static EventHandler<TokenReceivedEventArgs> tokenHandlers;
        static EventHandler<MessageReceivedEventArgs> messageHandlers;
        static float sincePoll;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { tokenHandlers += value; Hook(); }
            remove { tokenHandlers -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { messageHandlers += value; Hook(); }
            remove { messageHandlers -= value; }
        }

        static void Hook()
        {
            EngineHost.FrameStarted -= OnFrame;
            EngineHost.FrameStarted += OnFrame;
        }

        static string Token()
        {
            string path = Path.Combine(StandIns.Settings.PlayerDataDir, "fcm-token.txt");
            if (!File.Exists(path))
                File.WriteAllText(path, "fcm-" + Guid.NewGuid().ToString("N"));
            return File.ReadAllText(path).Trim();
        }

        static void OnFrame()
        {
            if (!tokenSent && tokenHandlers != null)
            {
                tokenSent = true;
                tokenHandlers(null, new TokenReceivedEventArgs(Token()));
            }
            sincePoll += EngineHost.FrameStep;
            if (sincePoll < 1f || messageHandlers == null || EngineHost.Paused)
                return;
            sincePoll = 0;
            foreach (Dictionary<string, string> data in GameServer.RestServer.TakePushes(Token()))
            {
                Debug.Log("[Firebase Messaging] message received: " + string.Join(", ", data));
                messageHandlers?.Invoke(null, new MessageReceivedEventArgs(new FirebaseMessage(data)));
            }
        }
    }
}
