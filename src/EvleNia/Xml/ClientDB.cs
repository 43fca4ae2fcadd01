using System.Collections.Generic;

namespace Xamarin.Forms.Xml
{
    /// <summary>The clients the app knows, by user id, and their type.</summary>
    public static class ClientDB
    {
        static readonly Dictionary<string, CLIENT_TYPE> clients = new Dictionary<string, CLIENT_TYPE>();

        /// <summary>The app adds each client it learns of.</summary>
        public static void Add(string userid, CLIENT_TYPE type)
        {
            lock (clients)
                clients[userid] = type;
        }

        public static bool IsValidUserID(string userid)
        {
            lock (clients)
                return !string.IsNullOrEmpty(userid) && clients.ContainsKey(userid);
        }

        /// <summary>The type of a known client; one the app does not know is a stranger.</summary>
        public static CLIENT_TYPE ClientTypeByID(string userid)
        {
            lock (clients)
                return userid != null && clients.TryGetValue(userid, out var type) ? type : CLIENT_TYPE.STRANGER;
        }
    }

    /// <summary>The data the app exchanges with a client.</summary>
    public class DataPackage
    {
    }
}
