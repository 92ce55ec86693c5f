// Stand-in for the host program's UI controller: the status messages that app screens show in
// the host's window (the Host shows StatusText in its status line) and the current contact.
using System;
using System.Collections.Generic;
using Agilent.InstrDiag.Common.Interfaces;

namespace Agilent.InstrDiag.Common.Interfaces
{
    /// <summary>How a status message reads: for information, a success, a problem, a failure.</summary>
    public enum NotificationSeverity
    {
        Informational,
        Good,
        Error,
        Critical
    }
}

namespace Agilent.InstrDiag.Ctrl
{
    /// <summary>The person the host's user has signed in as.</summary>
    public class Contact
    {
        public string Name { get; set; }
    }

    public class UIController
    {
        private class StatusMessage
        {
            public string Key;
            public string Text;
            public NotificationSeverity Severity;
            public DateTime Until;
        }

        private static readonly UIController instance = new UIController();
        private readonly List<StatusMessage> messages = new List<StatusMessage>();

        public static UIController Instance { get { return instance; } }

        /// <summary>Raised when a status message is shown or removed.</summary>
        public event EventHandler StatusChanged;

        public Contact CurrentContact { get; set; }

        /// <summary>Shows a message for duration milliseconds; key names it for RemoveStatusMsg.</summary>
        public void ShowStatusMsg(string text, NotificationSeverity severity, int duration, string key)
        {
            lock (messages)
                messages.Add(new StatusMessage { Key = key, Text = text, Severity = severity, Until = DateTime.Now.AddMilliseconds(duration) });
            OnStatusChanged();
        }

        public void RemoveStatusMsg(string key)
        {
            lock (messages)
                messages.RemoveAll(m => m.Key == key);
            OnStatusChanged();
        }

        /// <summary>The newest message whose time has not run out, with its severity; else empty.</summary>
        public string StatusText
        {
            get
            {
                lock (messages)
                {
                    messages.RemoveAll(m => m.Until < DateTime.Now);
                    return messages.Count == 0 ? "" : messages[messages.Count - 1].Severity + ": " + messages[messages.Count - 1].Text;
                }
            }
        }

        private void OnStatusChanged()
        {
            EventHandler handler = StatusChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
