/*
 * Checks whether a text is a comma-separated list of single dates or date-date ranges, and returns
 * only true or false. IsValidRange resets the cursor and text, then Range drives a one-token
 * lookahead through SimpleDate. ReadNextToken classifies the next character, and for a leading
 * digit IsDate scans a shape of one or two digits, a dot, one or two digits, a dot and two or four
 * digits, then confirms it with CDateTime.TryParse.
 */
using System;
using CALROREX.Standard.CALROREXDateTime;

namespace CALROREX.Database.MySQL
{
    internal class CDateRangeParser
    {
        /// <summary>
        /// Position of the next unread character in m_sText; both ReadNextToken and IsDate advance
        /// it.
        /// </summary>
        int m_iCurrentIndex;
        int m_iStringLength;
        enum eToken
        {
            eEmpty,
            eDate,
            eMinus,
            eComma,
            eError
        }

        /// <summary>
        /// Lookahead token: each parsing method expects it already read and leaves it on the token
        /// after what it consumed.
        /// </summary>
        eToken m_CurrentToken;

        void ReadNextToken()
        {
            // Stays eError when the character matches no case below or IsDate rejects it, which
            // makes SimpleDate and so Range fail.
            m_CurrentToken = eToken.eError;
            // Only plain spaces are skipped; a tab becomes an error token.
            SkipWhiteSpace();

            if (m_iCurrentIndex >= m_iStringLength)
            {
                m_CurrentToken = eToken.eEmpty;
                return;
            }

            Char c = m_sText[m_iCurrentIndex++];

            if (c == '-')
            {
                m_CurrentToken = eToken.eMinus;
                return;
            }

            if (c == ',')
            {
                m_CurrentToken = eToken.eComma;
                return;
            }

            if (IsDate())
            {
                m_CurrentToken = eToken.eDate;
                return;
            }

        }

        string m_sText = "";

        /// <summary>
        /// One or more items separated by commas, with the text required to end right after the
        /// last; an empty text or a trailing comma fails because SimpleDate then sees eEmpty.
        /// </summary>
        bool Range()
        {
            bool OK = false;

            do
            {
                ReadNextToken();
                OK = SimpleDate();
            } while (OK && m_CurrentToken == eToken.eComma);

            return (OK && m_CurrentToken == eToken.eEmpty);
        }

        /// <summary>
        /// Matches a date or date-date; the two dates are not compared, so a reversed range passes.
        /// </summary>
        bool SimpleDate()
        {
            if (m_CurrentToken != eToken.eDate) return false;

            ReadNextToken();

            if (m_CurrentToken == eToken.eMinus)
            {
                ReadNextToken();
                if (m_CurrentToken == eToken.eDate)
                {
                    ReadNextToken();
                    return true;
                }
                return false;
            }

            return true;
        }

        char GetChar(int index)
        {
            if (index >= 0 && index < m_iStringLength)
                return m_sText[index];

            return '\0';
        }
        bool IsDate()
        {
            // ReadNextToken already consumed the first digit, so the date starts one position
            // back.
            int StartIndex = m_iCurrentIndex - 1;
            Char c = GetChar(m_iCurrentIndex - 1);
            if (!Char.IsDigit(c)) return false;

            // One or two digits: when a second digit is present the next character is fetched, so
            // c is always the character that must be the dot.
            c = GetChar(m_iCurrentIndex++);
            if (Char.IsDigit(c))
                c = GetChar(m_iCurrentIndex++);

            if (c != '.') return false;

            c = GetChar(m_iCurrentIndex++);
            if (!Char.IsDigit(c)) return false;

            c = GetChar(m_iCurrentIndex++);
            if (Char.IsDigit(c))
                c = GetChar(m_iCurrentIndex++);

            if (c != '.') return false;
            c = GetChar(m_iCurrentIndex++);
            if (!Char.IsDigit(c)) return false;
            c = GetChar(m_iCurrentIndex++);
            if (!Char.IsDigit(c)) return false;
            // After two year digits a non-digit ends a two-digit year; GetChar returns '\0' past
            // the end, so the end of the text counts too.
            c = GetChar(m_iCurrentIndex++);
            if (!Char.IsDigit(c))
            {
                // Excludes that non-digit: for "1.2.23-..." from index 0 the cursor is at 7 and
                // the length is 6, giving "1.2.23".
                String tst = m_sText.Substring(StartIndex, m_iCurrentIndex - StartIndex - 1);
                CDateTime dtTst = new CDateTime();
                if (!CDateTime.TryParse(tst, out dtTst))
                    return false;

                // Steps back so the terminating character, such as a minus or comma, is read as
                // the next token.
                m_iCurrentIndex--;
                return true;
            }

            c = GetChar(m_iCurrentIndex++);
            if (!Char.IsDigit(c)) return false;

            // A four-digit year includes its fourth digit; the character after it is left for
            // ReadNextToken.
            String TestDate = m_sText.Substring(StartIndex, m_iCurrentIndex - StartIndex);
            CDateTime datetime = new CDateTime();
            return CDateTime.TryParse(TestDate, out datetime);
        }

        void SkipWhiteSpace()
        {
            while (m_iCurrentIndex < m_iStringLength && m_sText[m_iCurrentIndex] == ' ')
                m_iCurrentIndex++;
        }
        public CDateRangeParser()
        {
            m_CurrentToken = eToken.eEmpty;
            m_iCurrentIndex = 0;
        }

        /// <summary>
        /// Resets cursor and token so one instance can check several texts in turn.
        /// </summary>
        public bool IsValidRange(String Text)
        {
            m_iCurrentIndex = 0;
            m_CurrentToken = eToken.eEmpty;

            m_sText = Text;
            m_iStringLength = m_sText.Length;

            return Range();
        }
    }
}
