/*
 * Wraps a TAPI line's device index and its LINEDEVCAPS record so the pair can be stored as one
 * item and shown by name.
 */
using OpenNETCF.Tapi;

namespace mPhoneSchedule
{
    public class LineDescriptor
    {
        private LINEDEVCAPS m_caps;
        private int m_id;

        public LineDescriptor(int id, LINEDEVCAPS caps)
        {
            m_id = id;
            m_caps = caps;
        }

        /// <summary>
        /// Shows the caps' LineName, or "Unknown" when no caps record was supplied.
        /// </summary>
        public override string ToString()
        {
            if (m_caps != null)
            {
                return m_caps.LineName;
            }
            else
            {
                return "Unknown";
            }
        }

        public LINEDEVCAPS Caps
        {
            get
            {
                return m_caps;
            }
        }

        public int ID
        {
            get
            {
                return m_id;
            }
        }
    }
}
