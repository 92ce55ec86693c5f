/*
 * Declares four notification kinds as a plain enumeration.
 */
using Agilent.InstrDiag.Common;

namespace LARelayService
{
    public enum NotificationType
    {
        /// <summary>
        /// Implicit values run 0 to 3 in order, so reordering renumbers them.
        /// </summary>
        ChangedDestination,
        ChangedListeningPort,
        DeleteMe,
        UpdateMe
    }
}
