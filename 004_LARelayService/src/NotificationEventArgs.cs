using System;

namespace LARelayService
{
    /// <summary>
    /// What a relay control or a port row reports to its owner: a changed destination, a changed
    /// listen port (PortOld to PortNew), a changed relay address (AddressOld to AddressNew), or a
    /// request to delete or update it.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(NotificationType notification)
        {
            Notification = notification;
        }

        /// <summary>The relay's address changed from addressOld to addressNew.</summary>
        public NotificationEventArgs(string addressOld, string addressNew)
            : this(NotificationType.ChangedDestination)
        {
            AddressOld = addressOld;
            AddressNew = addressNew;
        }

        /// <summary>The listen port changed from portOld to portNew.</summary>
        public NotificationEventArgs(int portOld, int portNew)
            : this(NotificationType.ChangedListeningPort)
        {
            PortOld = portOld;
            PortNew = portNew;
        }

        public NotificationType Notification { get; private set; }
        public string AddressOld { get; private set; }
        public string AddressNew { get; private set; }
        public int PortOld { get; private set; }
        public int PortNew { get; private set; }
    }
}
