using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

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
        /// <summary>
        /// A password is kept protected for the current user (DPAPI), as base64.
        /// </summary>
        public static string ProtectPassword(string password_)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password_), null, DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Gives the password back; an entry kept before passwords were protected is its own text.
        /// </summary>
        public static string UnprotectPassword(string stored_)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored_), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return stored_;
            }
            catch (CryptographicException)
            {
                return stored_;
            }
        }
    }
}
