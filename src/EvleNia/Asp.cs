using System;

namespace EvleNia
{
    public static class Asp
    {
        /// <summary>Raised with the type and content of each packet a data-only push carries.</summary>
        public static event Action<int, string> NotificationPacketReceived;

        /// <summary>Hands the packet of a data-only push to the app.</summary>
        public static void ProcessNotificationPacket(int type, string packet)
        {
            NotificationPacketReceived?.Invoke(type, packet);
        }
    }
}
