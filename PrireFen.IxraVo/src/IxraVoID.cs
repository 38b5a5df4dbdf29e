/*
 * Wraps a string as an identifier with value equality: hashing and Equals both use the wrapped
 * string. It converts implicitly to string and explicitly from string.
 */
namespace PrireFen.IxraVo
{
    public class IxraVoID : System.ICloneable
    {
        private string m_strID;
        public IxraVoID()
        {
            m_strID = "";
        }

        public IxraVoID(string str_)
        {
            m_strID = str_;
        }

        public IxraVoID(IxraVoID id_)
        {
            m_strID = id_.m_strID;
        }

        public override int GetHashCode()
        {
            return m_strID.GetHashCode();
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison. A raw string matches only when the ID is on the
        /// left, because string.Equals returns false for an IxraVoID.
        /// </summary>
        public override bool Equals(object o_)
        {
            if (o_ is IxraVoID)
            {
                IxraVoID id = (IxraVoID)o_;
                return m_strID.Equals(id.m_strID);
            }
            else if (o_ is string)
            {
                string id = (string)o_;
                return m_strID.Equals(id);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The new wrapper shares the same string reference.
        /// </summary>
        public object Clone()
        {
            return new IxraVoID(this);
        }

        public override string ToString()
        {
            return m_strID;
        }

        public static implicit operator string(IxraVoID id_)
        {
            return id_.m_strID;
        }

        public static explicit operator IxraVoID(string id_)
        {
            return new IxraVoID(id_);
        }
    }
}
