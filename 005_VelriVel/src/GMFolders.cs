using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

namespace VelriVel
{
    /// <summary>
    /// General Map List need to be save/load
    /// </summary>
    [Serializable]
    public class GMFolders : ISerializable
    {
        public ArrayList ServerNames = new ArrayList();
        public ArrayList FolderFullNames = new ArrayList();
        public ArrayList UserNames = new ArrayList();
        public ArrayList Passwords = new ArrayList();
        public ArrayList Status = new ArrayList();

        public GMFolders()
        {
        }
        /// <summary>
        /// ISerializable requires this constructor to rebuild the object. The key names must match
        /// those written in GetObjectData, or loading fails.
        /// </summary>
        public GMFolders(SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Deserialize fields here
            ServerNames = (ArrayList)info.GetValue("ServerNames", typeof(ArrayList));
            FolderFullNames = (ArrayList)info.GetValue("FolderFullNames",typeof(ArrayList));
            UserNames = (ArrayList)info.GetValue("UserNames", typeof(ArrayList));
            Passwords = (ArrayList)info.GetValue("Passwords", typeof(ArrayList));
            Status = (ArrayList)info.GetValue("Status", typeof(ArrayList));
        }
        public void GetObjectData(SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Serialize fields here
            info.AddValue("ServerNames", ServerNames);
            info.AddValue("FolderFullNames", FolderFullNames);
            info.AddValue("UserNames", UserNames);
            info.AddValue("Passwords", Passwords);
            info.AddValue("Status", Status);
        }
    }
}
