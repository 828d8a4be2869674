using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyviLin.Util
{
    // This is a simple class that can display text by calling the Display method, it will also reset the message
    // count if it reaches certain value
    public class Console : MonoBehaviour
    {
        // Get a reference to this object instance
        private static Console instance;

        // Function to know if the console is enabled
        public bool Enabled = true;

        // How much space will the single line of console text will occupy
        public int LineSpace = 15;

        // How many messages will accumulate before reset the list
        public int MaxLineCount = 40;

        // For how much time will the messages stay
        public int VisibleFor = 10;

        // A list of current messages
        private readonly List<Message> messages = new List<Message>();

        // Creates a default instance to this object if none can be created
        private void Awake()
        {
            // The first Console becomes the instance, and later ones destroy themselves. The
            // instance is not cleared when it is destroyed.
            if (instance == null)
            {
                instance = this;
            }

            if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        // Get the current instance of this object
        public static Console Instance
        {
            get { return instance; }
        }

        // Display some text and restart the count if needed
        public void Display(string message)
        {
            messages.Add(new Message(this, message));
            // Keeps at most MaxLineCount messages by dropping the oldest.
            if (messages.Count > MaxLineCount)
            {
                messages.RemoveAt(0);
            }
        }

        // Simple drawing of messages
        private void OnGUI()
        {
            if (!Enabled)
            {
                return;
            }
                
            GUI.skin.label.fontSize = LineSpace;
            // Loops backwards so that removing expired messages does not shift indices still to
            // visit. An expired message is still drawn in the frame it expires.
            for (var i = messages.Count - 1; i >= 0; i--)
            {
                GUI.Label(new Rect(50, 50 + i*LineSpace, 1000, 100), messages[i].getMessage());
                if (messages[i].isExpired())
                {
                    messages.RemoveAt(i);
                }
            }
        }

        // A simple class to hold a single message with a time to expire
        private class Message
        {
            // Immutable creation time
            private readonly DateTime created;

            // Immutable message text
            private readonly string message;

            // Keep a reference to the parent console object
            private Console console;

            // Create a new Message object with creation time defined as now
            public Message(Console console, string message)
            {
                this.console = console;
                this.message = message;
                created = DateTime.Now;
            }

            // Get if the message is old enough to be considered expired
            public bool isExpired()
            {
                // Reads VisibleFor on each call, so changing it affects messages already shown.
                // DateTime.Now is wall clock time, not game time.
                return DateTime.Now - created > TimeSpan.FromSeconds(console.VisibleFor);
            }

            // Get the text of this message
            public string getMessage()
            {
                return message;
            }
        }
    }
}
