/*
 * Times elapsed milliseconds with a Stopwatch that starts at construction; Split reads without
 * stopping, Stop freezes the count, and Start zeroes and restarts it.
 */
namespace CALROREX.Standard.BasicFunc {
    using System.Diagnostics;

    public class CTimer {
        Stopwatch m_timer = new Stopwatch();

        public CTimer() {
            Start();
        }

        ~CTimer() {
        }

        public void Start() {
            m_timer.Reset();
            m_timer.Start();
        }

        public int Stop() {
            m_timer.Stop();
            return (int)m_timer.ElapsedMilliseconds;
        }

        public int Split() {
            m_timer.Stop();
            var t = (int)m_timer.ElapsedMilliseconds;
            // Start without Reset resumes from the accumulated total, so splits keep counting from
            // the last Start.
            m_timer.Start();
            return t;
        }

        public override string ToString() {
            // For example, 1234 ms prints as "1.23 sec".
            return ((Split() / 1000.0).ToString("###,##0.00") + " sec");
        }
    }
}
