/*
 * Checks whether a text is a comma-separated list of numbers or number ranges such as "1-3, 5.5".
 * IsValidRange resets the state, Range loops over the items, SimpleRange matches a number or
 * number-number with one token of lookahead, and ReadNextToken scans each token.
 */
using System;

namespace CALROREX.Database.MySQL
{
    internal class CNumericRangeParser
    {
        int m_iCurrentIndex;
        int m_iStringLength;
        enum eToken
        {
            eEmpty,
            eNumber,
            eMinus,
            eComma,
            eError
        }

        eToken m_CurrentToken;

        void ReadNextToken()
        {
            // Remains eError for any character other than a minus, comma or digit, e.g. the
            // leading dot of ".5".
            m_CurrentToken = eToken.eError;

            SkipWhiteSpace();

            if (m_iCurrentIndex >= m_iStringLength)
            {
                m_CurrentToken = eToken.eEmpty;
                return;
            }

            Char c = m_sText[m_iCurrentIndex++];

            // A minus is always a range separator, so a negative number such as "-5" fails.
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

            if (Char.IsDigit(c))
            {
                m_CurrentToken = eToken.eNumber;
                SkipDigits();
                // Optional fraction: one dot and any digits, so "5." is a number; in "1.2.3" the
                // second dot becomes an error token.
                if (m_iCurrentIndex < m_iStringLength && m_sText[m_iCurrentIndex] == '.')
                {
                    m_iCurrentIndex++;
                    SkipDigits();
                }
            }

        }

        string m_sText = "";

        bool Range()
        {
            bool OK = false;

            do
            {
                ReadNextToken();
                OK = SimpleRange();
            } while (OK && m_CurrentToken == eToken.eComma);

            // True only when every item matched and the whole text was consumed; an empty text or
            // a trailing comma fails.
            return (OK && m_CurrentToken == eToken.eEmpty);
        }

        bool SimpleRange()
        {
            if (m_CurrentToken != eToken.eNumber) return false;

            ReadNextToken();

            // The bounds are not compared, so "5-1" passes.
            if (m_CurrentToken == eToken.eMinus)
            {
                ReadNextToken();
                if (m_CurrentToken == eToken.eNumber)
                {
                    ReadNextToken();
                    return true;
                }
                return false;
            }

            return true;
        }

        void SkipDigits()
        {
            while (m_iCurrentIndex < m_iStringLength && Char.IsDigit(m_sText[m_iCurrentIndex]))
                m_iCurrentIndex++;
        }

        void SkipWhiteSpace()
        {
            while (m_iCurrentIndex < m_iStringLength && m_sText[m_iCurrentIndex] == ' ')
                m_iCurrentIndex++;
        }

        public CNumericRangeParser()
        {
            m_CurrentToken = eToken.eEmpty;
            m_iCurrentIndex = 0;
        }

        /// <summary>
        /// Resets the state so the instance can be reused for another text.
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
