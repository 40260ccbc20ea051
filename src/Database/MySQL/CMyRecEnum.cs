using System.Collections;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Laeuft ueber die Zeilen eines CMyRec; Current ist der CMyRec auf der aktuellen Zeile.
    /// </summary>
    public class CMyRecEnum : IEnumerator
    {
        protected CMyRec m_rec;
        protected bool m_bStarted;

        public CMyRecEnum(CMyRec rec)
        {
            m_rec = rec;
        }

        public object Current { get { return m_rec; } }

        public bool MoveNext()
        {
            if (!m_rec.HasResult)
                return false;

            bool bFirst = !m_bStarted;
            m_bStarted = true;
            return bFirst ? m_rec.MoveFirst() : m_rec.MoveNext();
        }

        public void Reset()
        {
            m_bStarted = false;
        }
    }
}
