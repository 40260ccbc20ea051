/*
 * Turns a user's free-text search input into a MySQL WHERE-clause fragment in which "###" stands
 * for the column. SplitWords cuts the text into words, quoted phrases and operators, given in one
 * of three languages or as symbols. CreateWhereClause then turns each word into a condition chosen
 * by the field type in m_eFieldType, and joins neighbouring words with AND unless an operator
 * stands between them. Parse and ParseField set the field type, text and begin mode on the
 * instance before that call, then replace "###" with the real column names and restore the begin
 * mode. Static helpers build numeric-range, date-range and phone-digit conditions from the text
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALROREX.Standard.CALROREXDateTime;
using CALROREX.Database.DBDefs;

namespace CALROREX.Database.MySQL
{
    public class CMyParser
    {
        /// <summary>
        /// Operator words per language: one row for each IDX_ constant below and one column for
        /// each language, chosen by m_nSprache. SplitWords maps these words to AND, OR, NOT, AND
        /// NOT and EMPTY. The entries must stay upper case, as that mapping compares the
        /// upper-cased word with ==.
        /// </summary>
        protected string[,] KEY_WORDS = new string[,] {
                {"UND","ET", "E" },
                {"ODER", "OU", "OPPURE"},
                {"NICHT", "NE PAS", "NON"},
                {"OHNE", "SANS", "SENZA" },
                {"LEER", "VIDE", "VUOTO" }
            };
        /// <summary>
        /// Row indexes into KEY_WORDS; IDX_ANDNOT maps to the two-word operator AND NOT and
        /// IDX_LEER to EMPTY.
        /// </summary>
        protected const int IDX_AND = 0;
        protected const int IDX_OR = 1;
        protected const int IDX_NOT = 2;
        protected const int IDX_ANDNOT = 3;
        protected const int IDX_LEER = 4;

        /// <summary>
        /// Column index into KEY_WORDS; only 0, 1 and 2 are columns of the table, and another value
        /// throws IndexOutOfRangeException when the table is read.
        /// </summary>
        protected int m_nSprache;
        protected eSQLType  m_eFieldType = eSQLType.String;
        protected string m_sText = "";
        /// <summary>
        /// Optional; when set it supplies the character classes and escaping used by
        /// MakeRegExpString, otherwise char.IsLetterOrDigit and the static MyDB.MakeEscapeString
        /// are used.
        /// </summary>
        protected CMyDatabase m_pMyDB = null;
        /// <summary>
        /// In begin mode a '-' splits a range into BETWEEN, from, to, and runs of plain words
        /// become one "^...%" begins-with phrase; Parse and ParseField switch it on for date and
        /// time fields.
        /// </summary>
        protected bool m_bBeginMode = false;
        /// <summary>
        /// When true, plain string words without a ^ or ~ prefix are matched as whole words through
        /// MakeRegExpString instead of by equality.
        /// </summary>
        protected bool m_bAutoWildcard = true;

        public CMyParser( 
            CMyDatabase db,
            int Sprache, 
            bool bBeginMode, 
            bool bAutoWildcard)
        {
            // -1 selects the first language; other values are stored unchecked.
            if (Sprache == -1)
                Sprache = 0;
            m_nSprache = Sprache;
            m_pMyDB = db;
            m_eFieldType = eSQLType.String;
            m_bBeginMode = bBeginMode;
            m_bAutoWildcard = bAutoWildcard;
        }
        public CMyParser() : this(null,0, false, true)
        {
        }
        public CMyParser(bool bAutoWildcard) : this( null, 0, false, bAutoWildcard)
        {
        }
        ~CMyParser()
        {
        }

        /// <summary>
        /// Builds the condition for InputText and puts each comma-separated field into a copy of
        /// it, ORing the copies. The instance fields set here are read by CreateWhereClause and its
        /// helpers, so they must be in place before that call.
        /// </summary>
        public string Parse(
            string InputText, 
            string FieldNames,
            eSQLType FieldType)
        {
            string where_clause;

            // A name in double quotes is taken as one field, commas included, and bypasses the
            // splitting below.
            if( !string.IsNullOrEmpty(FieldNames) && FieldNames[0] == '"' &&
                FieldNames[FieldNames.Length-1] == '"')
            {
                FieldNames = FieldNames.Substring(1, FieldNames.Length - 2);
                return ParseField(InputText, FieldNames, FieldType);
            }
            bool bMode = m_bBeginMode;
            // Date, time and datetime input always runs in begin mode so that "from-to" becomes a
            // BETWEEN; the caller's setting is saved in bMode and restored at the end.
            if ( FieldType == eSQLType.Date ||
                 FieldType == eSQLType.DateTime ||
                FieldType == eSQLType.Time)
                m_bBeginMode = true;
            m_eFieldType = FieldType;
            m_sText = InputText;
            where_clause = CreateWhereClause( m_sText);
            if ( !string.IsNullOrEmpty(where_clause) &&
                !string.IsNullOrEmpty(FieldNames))
            {
                string one_field = "";
                string all_fields = "";
                string tmp_where_clause = "";
                string[] fields;

                // Example: the clause "(### = 'x')" with fields "a, b" gives "(a = 'x') OR (b =
                // 'x')", wrapped below into "((a = 'x') OR (b = 'x'))". With no field names the
                // "###" placeholders are returned unchanged.
                fields = FieldNames.Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    one_field = fields[i].Trim();
                    tmp_where_clause = where_clause;
                    tmp_where_clause = tmp_where_clause.Replace("###", one_field);
                    if (!string.IsNullOrEmpty(all_fields))
                        all_fields += " OR ";
                    all_fields += tmp_where_clause;
                }
                // The brackets keep the OR of several fields together when the result is joined
                // with other conditions, as the five-argument CreateWhereClause does with AND.
                if ( fields.Length > 1)
                    all_fields = "(" + all_fields + ")";
                where_clause = all_fields;
            }
            // Restores the caller's begin mode, which a date field may have switched on above.
            m_bBeginMode = bMode;
            return where_clause;
        }

        public string Parse(
            string InputText,
            string FieldNames)
        {
            return Parse(InputText, FieldNames, eSQLType.String);
        }
        /// <summary>
        /// Persistent begin-mode switch. Parse only changes it for the length of one call, while
        /// the five-argument CreateWhereClause sets it and leaves it set.
        /// </summary>
        public bool BeginMode
        {
            set
            {
                m_bBeginMode = value;
            }
            get
            {
                return m_bBeginMode;
            }
        }

        /// <summary>
        /// Turns the text into a condition with "###" for the column, reading m_eFieldType,
        /// m_bBeginMode and m_bAutoWildcard. Keywords are copied as SQL operators and every other
        /// word becomes a bracketed condition. bNot records that a value was just written, so the
        /// next value is joined with AND, and bBetween tracks an open (#1# BETWEEN #2# AND #3#)
        /// template whose markers the next two values fill.
        /// </summary>
        protected string CreateWhereClause( 
            string str)
        {
            str = str.Trim();
            if (string.IsNullOrEmpty(str))
                return str;
            switch (m_eFieldType)
            {
                case eSQLType.Byte:
                case eSQLType.Int16:
                case eSQLType.Int32:
                case eSQLType.Currency:
                case eSQLType.Double:
                case eSQLType.Int64:
                    {
                        // For numeric fields, text that CNumericRangeParser accepts as a whole is
                        // handled by MakeNumericRangeClause and skips the word loop.
                        if (IsNumericRange(str))
                            return MakeNumericRangeClause(str);
                        break;
                    }
            }

            List<string> words = new List<string>();
            string result = "";
            string word = "";
            bool bNot = false;
            bool bBetween = false;
            SplitWords(str, ref words);
            for( int i = 0; i < words.Count; i++ )
            {
                word = words[i];
                // IsKeyWord leaves a trailing operator to be searched for as text, while EMPTY
                // counts wherever it stands.
                if (IsKeyWord(word, i, words.Count - 1))
                {
                    // Keywords are compared in upper case below, and a space separates them from
                    // the text before.
                    word = word.ToUpper();
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (result[result.Length - 1] != ' ')  // leerze hinzufgen falls noch nicht vorhanden
                            result += " ";
                    }
                    if (string.Compare(word, "BETWEEN", true) == 0)
                        bBetween = true;
                    else if (bBetween)
                    {
                        // An AND after BETWEEN belongs to the range and is dropped, since the
                        // template already has its AND; any other keyword ends the open range.
                        if (string.Compare(word, "AND", true) == 0)
                        {
                            bNot = false;
                            continue;
                        }
                        else
                            bBetween = false;
                    }
                    // Example: "a NOT b" gives the words a, NOT, b. After a, bNot is true, so NOT
                    // is written as "AND NOT" and the result reads "(condition for a) AND NOT
                    // (condition for b)".
                    if (bNot && string.Compare(word, "NOT", true) == 0)
                        result += "AND ";
                    bNot = false;
                    // bBetween can only be true here for the BETWEEN keyword itself, which writes
                    // the template; the value branches below fill #1# with the column expression
                    // and #2#, #3# with the bounds.
                    if (bBetween)
                        result += "(#1# BETWEEN #2# AND #3#)";
                    else if (string.Compare(word, "EMPTY", true) == 0)
                        result += "((### IS NULL) OR (### = '" + "'))";
                    else
                        result += word;
                    continue;
                }
                if (!string.IsNullOrEmpty(word))
                {
                    // The quotes that SplitWords keeps around a quoted phrase are removed here; an
                    // empty quoted phrase is skipped.
                    if (word[0] == '"')
                        word = word.Remove(0, 1);
                    if (word[word.Length - 1] == '"')
                        word = word.Remove(word.Length - 1, 1);
                    if (string.IsNullOrEmpty(word))
                        continue;
                }

                if (!string.IsNullOrEmpty(result))
                {
                    if (result[result.Length - 1] != ' ')  // leerze hinzufgen falls noch nicht vorhanden
                        result += " ";
                }
                // Two values in a row are joined with AND.
                if (bNot)
                    result += "AND ";

                if (m_eFieldType == eSQLType.Date ||
                    m_eFieldType == eSQLType.Time ||
                    m_eFieldType == eSQLType.DateTime)
                {
                    // Date values ignore wildcard and begin-mode markers. A begin-mode phrase can
                    // contain the word BETWEEN when fewer than two words followed it, and
                    // GetDateField splits such a word at BETWEEN.
                    word = word.Trim(new char[] { '*', '%', '^' });
                    if (word.IndexOf("BETWEEN") != -1)
                        bBetween = true;
                }

                eSQLType FType = m_eFieldType;
                
                // A word for which MyDB.HasSearchJoker is true is matched as a string, whatever
                // the column type.
                if( MyDB.HasSearchJoker( word))
                    FType = eSQLType.String;  // nicht richtig mit den zahlen!

                switch (FType)
                {
                    case eSQLType.Byte:
                    case eSQLType.Int16:
                    case eSQLType.Int32:
                    case eSQLType.Currency:
                    case eSQLType.Double:
                    case eSQLType.Int64:
                        {
                            // A numeric range puts the bare column in #1#, the first bound in #2#
                            // and the second in #3#, which closes the range.
                            if (bBetween)
                            {
                                result = result.Replace("#1#", "###");
                                if (result.IndexOf("#2#") != -1)
                                    result = result.Replace("#2#", "'" + MyDB.CheckMySQLString(word, true) + "'");
                                else
                                {
                                    result = result.Replace("#3#", "'" + MyDB.CheckMySQLString(word, true) + "'");
                                    bBetween = false;
                                }
                            }
                            else
                                result += "(### = '" + MyDB.CheckMySQLString(word, true) + "')";
                            break;
                        }
                    case eSQLType.DateTime:
                    case eSQLType.Time:
                    case eSQLType.Date:
                        {
                            // oneDate[, ...]
                            // fromDate-toDate[, ...]
                            if (result.IndexOf("#3#") != -1)
                            {
                                // "from-to" typed without spaces came as BETWEEN, from, to: the
                                // bounds fill the template, and the first decides DATE() or TIME().
                                string date = GetDateString(word, ref FType);
                                result = result.Replace("#1#", FType == eSQLType.Date ? "DATE(###)" : (FType == eSQLType.Time ? "TIME(###)" : "###"));
                                if (result.IndexOf("#2#") != -1)
                                    result = result.Replace("#2#", date);
                                else
                                {
                                    result = result.Replace("#3#", date);
                                    bBetween = false;
                                }
                            }
                            else
                                result += GetDateField(word, FType);
                            break;
                        }
                    case eSQLType.String:
                    default:
                        {
                            if (bBetween)
                            {
                                if (result.IndexOf("#1#") != -1)
                                {
                                    // For strings the column is cut to the length of the first
                                    // bound, so the bounds "Ma" and "Mz" compare SUBSTR(###,1,2)
                                    // with both and find every value whose first two letters lie
                                    // in that range.
                                    string sub = string.Format("SUBSTR(###,1,{0})", word.Length);
                                    result = result.Replace("#1#", sub);
                                }
                                if (result.IndexOf("#2#") != -1)
                                    result = result.Replace("#2#", "'" + MyDB.CheckMySQLString(word, true) + "'");
                                else
                                {
                                    result = result.Replace("#3#", "'" + MyDB.CheckMySQLString(word, true) + "'");
                                    bBetween = false;
                                }
                            }
                            else if (word[0] == '^')
                            {
                                word = word.Remove(0, 1);
                                result += "(### LIKE '" + MyDB.CheckMySQLString(word, false) + "')";
                            }
                            else if (word[0] == '~')
                            {
                                word = word.Remove(0, 1);
                                result += "(### SOUNDS LIKE '" + MyDB.CheckMySQLString(word, true) + "')";
                            }
                            else if (m_bAutoWildcard || MyDB.HasSearchJoker(word))
                            {
                                result += MakeRegExpString(word);
                            }
                            else
                                result += "(### = '" + MyDB.CheckMySQLString(word, false) + "')";
                            break;
                        }

                }
                // After a value, bNot makes the next value start with "AND ", so adjacent terms
                // are joined with AND. The bounds of an open BETWEEN must not be joined this way,
                // hence !bBetween, taken after the value, which may have closed the BETWEEN.
                bNot = !bBetween;
            }
            // A result built from several words is bracketed as one condition.
            if (words.Count > 1)
            {
                if (!string.IsNullOrEmpty(result))
                { 
                    result = result.Insert(0, "(");
                    result += ")";
                }
            }
            // Spaces added between brackets are squeezed out, so "( (" becomes "((" and ") )"
            // becomes "))". Overlapping runs such as "( ( (" need the loop to repeat until no pair
            // is left.
            while (result.IndexOf("( (") != -1 )           // brace finden
                result = result.Replace("( (", "((");
            while (result.IndexOf(") )") != -1) 
                result = result.Replace(") )", "))");
            return result;
        }

        /// <summary>
        /// Formats a date, time or datetime literal for the type asked for. A DateTime request is
        /// narrowed to Date or Time when the parsed value has only that part, so callers can wrap
        /// the column in DATE() or TIME(). Text that CDateTime cannot parse, or that lacks the part
        /// the type needs, is returned as a quoted string literal checked by MyDB.CheckMySQLString.
        /// </summary>
        protected string GetDateString(string word, ref eSQLType type)
        {
            CDateTime date = new CDateTime();
            if (!CDateTime.TryParse(word, out date))
                return "'" + MyDB.CheckMySQLString(word, true) + "'";

            if (type == eSQLType.Date && date.HasDate)
                return date.ToString(eDateFormats.MYSQL_DATE);
            else if (type == eSQLType.Time && date.HasTime)
                return date.ToString(eDateFormats.MYSQL_TIME);
            else if (type == eSQLType.DateTime)
            {
                if (date.HasTime && date.HasDate)
                    return date.ToString(eDateFormats.MYSQL_DATETIME);
                else if (date.HasDate)
                {
                    type = eSQLType.Date;
                    return date.ToString(eDateFormats.MYSQL_DATE);
                }
                else if (date.HasTime)
                {
                    type = eSQLType.Time;
                    return date.ToString(eDateFormats.MYSQL_TIME);
                }
            }
            return "'" + MyDB.CheckMySQLString(word, true) + "'";
        }
        /// <summary>
        /// Builds one date condition from a word, which may be "from BETWEEN to" as produced by a
        /// begin-mode phrase. The column is wrapped in DATE() or TIME() according to the type that
        /// GetDateString leaves behind.
        /// </summary>
        protected string GetDateField(string word, eSQLType type)
        {
            int between = word.IndexOf("BETWEEN");
            bool bBetween = (between != -1);

            string result = "";
            if (bBetween)
            {
                string from = word.Substring(0, between).Trim();
                // 7 is the length of "BETWEEN"; the text after it is the upper bound.
                string to = word.Substring(between + 7, word.Length - between - 7).Trim();
                from = GetDateString(from, ref type);
                // type is passed on by reference, so a narrowing made for the lower bound also
                // applies when the upper bound is formatted, and the last narrowing picks the
                // wrapper below.
                to = GetDateString(to, ref type);
                if (type == eSQLType.Date)
                    result = string.Format("(DATE(###) BETWEEN {0} AND {1})", from, to);
                else if (type == eSQLType.Time)
                    result = string.Format("(TIME(###) BETWEEN {0} AND {1})", from, to);
                else
                    result = string.Format("(### BETWEEN {0} AND {1})", from, to);
            }
            else
            {
                word = GetDateString(word, ref type);
                if( type == eSQLType.Date)
                    result = string.Format( "(DATE(###) = {0})", word);
                else if( type == eSQLType.Time)
                    result = string.Format("(TIME(###) = {0})", word);
                else
                    result = string.Format("(### = {0})", word);
            }
            return result;
        }
        /// <summary>
        /// Builds a REGEXP condition that finds Text as whole words, using MySQL's [[:&lt;:]] and
        /// [[:&gt;:]] word-start and word-end markers. Example: "ab" gives (### REGEXP
        /// '[[:&lt;:]]ab[[:&gt;:]]') and "%ab" gives (### REGEXP '[[:&lt;:]].*ab[[:&gt;:]]'). Text
        /// must not be empty, as its first and last characters are read.
        /// </summary>
        protected string MakeRegExpString(string Text)
        {
            string result = "(### REGEXP " + "'[[:<:]]";
            // Only the outermost % signs become .* wildcards: Trim removes every % at both ends,
            // and a % inside the text is escaped like any other non-word character.
            bool bLeadingWildcard = (Text[0] == '%');
            bool bTrailingWildcard = (Text[Text.Length - 1] == '%');
            Text = Text.Trim(new char[] { '%' });
            if (bLeadingWildcard)
                result += ".*";
            for (int i = 0; i < Text.Length; i++)
            {
                char c = Text[i];
                // Letters, digits and underscore are copied as they are; with no database object
                // the .NET letter-or-digit test decides.
                if ((m_pMyDB != null ?
                      m_pMyDB.IsInCharacterClass(eCharacterClass.alnum, c) :
                      char.IsLetterOrDigit(c)) ||
                      c == '_')
                {
                    result += c.ToString();
                }
                else
                {
                    // Any other character ends the current word, is written in escaped form after
                    // two backslash characters, and starts a new word, so "a-b" is searched as the
                    // words a and b joined by the escaped character.
                    result += "[[:>:]]";
                    result += "\\\\";
                    result += (m_pMyDB != null ? m_pMyDB.MakeRealEscapeString(c) : MyDB.MakeEscapeString(c));
                    result += "[[:<:]]";
                }
            }
            if (bTrailingWildcard)
                result += ".*";
            result += "[[:>:]]')";
            // A start marker directly followed by an end marker appears where two non-word
            // characters meet or one stands at an end; that pair can never match, so it is
            // removed.
            result = result.Replace("[[:<:]][[:>:]]", "");     // fehler im regeexp behandeln
            return result;
        }
        /// <summary>
        /// Decides whether the word at index pos of a list ending at last_pos is an operator rather
        /// than a search value. Brackets and EMPTY count anywhere, BETWEEN and NOT only with
        /// something after them, and binary operators only at odd positions between two operands.
        /// </summary>
        protected bool IsKeyWord( string word, int pos, int last_pos)
        {
            if( string.Compare( word, "EMPTY", true) == 0 ||
                string.Compare( word, KEY_WORDS[IDX_LEER, m_nSprache], true) == 0)
                return true;
            if (word == "(" || word == ")")
                return true;
            if (string.Compare(word, "BETWEEN", true) == 0)
                return (pos < last_pos);

            if (string.Compare(word, "NOT", true) == 0 || word == "!" ||
                string.Compare(word, KEY_WORDS[IDX_NOT, m_nSprache], true) == 0)
                return (pos < last_pos);

            // Example: in "a OR b" the OR stands at 1 and is an operator; in "OR b" or "a b OR c"
            // it stands at 0 or 2 and is searched for as text.
            if (pos == 0 || pos >= last_pos || pos % 2 != 1)
                return false;
            return string.Compare(word, "AND", true) == 0 ||
                   string.Compare(word, "OR", true) == 0 ||
                   string.Compare(word, "AND NOT", true) == 0 ||
                   word == "&&" ||
                   word == "||" ||
                   string.Compare(word, KEY_WORDS[IDX_AND, m_nSprache], true) == 0 ||
                   string.Compare(word, KEY_WORDS[IDX_OR, m_nSprache], true) == 0 ||
                   string.Compare(word, KEY_WORDS[IDX_ANDNOT, m_nSprache], true) == 0;
        }

        /// <summary>
        /// Adds a non-empty word, turning each * into the % wildcard unless the word came from
        /// quotes, and returns "" so the caller resets its buffer with the same assignment.
        /// </summary>
        protected string AddWord(string word, bool bHochKommas, ref List<string> words)
        {
            if (!string.IsNullOrEmpty(word))
            {
                if (!bHochKommas)
                    word = word.Replace('*', '%');
                words.Add(word);
            }
            return "";
        }
        /// <summary>
        /// Cuts txt into words, translates operators to their SQL names and, in begin mode, merges
        /// runs of plain words into begins-with phrases; returns whether any word was found. Spaces
        /// and control characters separate words.
        /// </summary>
        protected bool SplitWords(
            string txt, 
            ref List<string> words)
        {
            string one_word = "";
            for (int i = 0; i < txt.Length; i++)
            {
                char c = txt[i];
                if (c <= ' ')
                    one_word = AddWord(one_word, false, ref words);
                else if (c == '-' && m_bBeginMode )
                {
                    // In begin mode a '-' writes BETWEEN before the word typed so far, so "10-20"
                    // yields BETWEEN, 10, 20, the order CreateWhereClause expects for its
                    // template.
                    AddWord( "BETWEEN", false, ref words);
                    one_word = AddWord(one_word, false, ref words);
                    continue;
                }
                else if (c == '"')
                {
                    // Characters up to the closing quote are collected into the current word,
                    // which may already hold unquoted text typed directly before the quote.
                    i++;
                    for (; i < txt.Length; i++)
                    {
                        c = txt[i];
                        if (c == '"')
                        {
                            // Two quotes in a row stand for one quote character inside the phrase.
                            if (i + 1 < txt.Length &&
                                txt[i + 1] == c)
                            {
                                one_word += c;
                                i++;
                                continue;
                            }
                            break;
                        }
                        else
                            one_word += c;
                    }
                    // Keeping the quotes on the word stops a quoted OR or NOT from being taken for
                    // an operator; CreateWhereClause strips them later.
                    one_word = one_word.Insert(0, "\"");
                    one_word += "\"";

                    one_word = AddWord(one_word, true, ref words);
                }
                else
                    one_word += c;
            }
            one_word = AddWord(one_word, false, ref words);

            // A keyword of two words, as the French "NE PAS", is joined back into one word.
            for (int i = words.Count - 2; i >= 0; i--)
            {
                // Walking backwards lets a merge remove words[i + 1] without skipping a pair still
                // to be checked.
                if (string.Compare(words[i] + " " + words[i + 1], KEY_WORDS[IDX_NOT, m_nSprache], true) == 0)
                {
                    words[i] += " " + words[i + 1];
                    words.RemoveAt(i + 1);
                }
            }

            // Outside begin mode every operator in its table or symbol form is replaced by its SQL
            // name, and all other words stay as they are.
            if (!m_bBeginMode)
            {
                for (int i = 0; i < words.Count; i++)
                {
                    one_word = words[i];
                    if (IsKeyWord(one_word, i, words.Count - 1))
                    {
                        one_word = one_word.ToUpper();
                        // The word is already upper case here, so these exact comparisons match
                        // the upper-case table entries whatever case was typed.
                        if (one_word == KEY_WORDS[IDX_AND, m_nSprache])
                            one_word = "AND";
                        else if (one_word == KEY_WORDS[IDX_OR, m_nSprache])
                            one_word = "OR";
                        else if (one_word == KEY_WORDS[IDX_NOT, m_nSprache])
                            one_word = "NOT";
                        else if (one_word == KEY_WORDS[IDX_ANDNOT, m_nSprache])
                            one_word = "AND NOT";
                        else if (one_word == KEY_WORDS[IDX_LEER, m_nSprache])
                            one_word = "EMPTY";
                        else if (one_word == "!")
                            one_word = "NOT";
                        else if (one_word == "&&")
                            one_word = "AND";
                        else if (one_word == "||")
                            one_word = "OR";
                    }
                    words[i] = one_word;
                }
            }
            else
            {
                // Begin mode rewrites the list in place: iNew is the write index, and tmp_word
                // collects plain words into a phrase that starts with ^, so a length above one
                // means it holds a word. Example: Meier OR Schmidt becomes "^Meier%", OR,
                // "^Schmidt%".
                int iNew = 0;
                bool bKeyWord = false;
                string tmp_word = "^";
                for (int i = 0; i < words.Count; i++)
                {
                    one_word = words[i];
                    bKeyWord = false;
                    if (IsKeyWord(one_word, i, words.Count - 1))
                    {
                        one_word = one_word.ToUpper();
                        if (one_word == KEY_WORDS[IDX_AND, m_nSprache] || one_word == "&&" || one_word == "AND")
                        {
                            one_word = "AND";
                            bKeyWord = true;
                        }
                        else if (one_word == KEY_WORDS[IDX_OR, m_nSprache] || one_word == "||" || one_word == "OR")
                        {
                            one_word = "OR";
                            bKeyWord = true;
                        }
                        else if (one_word == KEY_WORDS[IDX_NOT, m_nSprache] || one_word == "!" || one_word == "NOT")
                        {
                            one_word = "NOT";
                            bKeyWord = true;
                        }
                        else if (one_word == KEY_WORDS[IDX_ANDNOT, m_nSprache])
                        {
                            one_word = "AND NOT";
                            bKeyWord = true;
                        }
                        else if (one_word == KEY_WORDS[IDX_LEER, m_nSprache] || one_word == "EMPTY")
                        {
                            one_word = "EMPTY";
                            bKeyWord = true;
                        }
                        else if (string.Compare(one_word, "BETWEEN", true) == 0)
                        {
                            // A BETWEEN with two words after it is copied together with both
                            // bounds untouched; with fewer, it falls through and joins the phrase
                            // as a plain word.
                            if (i + 2 < words.Count)
                            {
                                words[iNew++] = one_word;
                                words[iNew++] = words[++i];
                                words[iNew++] = words[++i];
                                tmp_word = "^";
                                continue;
                            }
                        }
                    }
                    if (bKeyWord)
                    {
                        if (tmp_word.Length > 1)
                        {
                            tmp_word = tmp_word.TrimEnd();
                            // TrimEnd strips the space added after the last word. The "%" then
                            // makes the phrase a begins-with pattern: Meier Hans becomes
                            // "^Meier Hans%", which the string branch turns into
                            // (### LIKE 'Meier Hans%').
                            tmp_word += "%";
                            words[iNew++] = tmp_word;
                        }
                        words[iNew++] = one_word;
                        tmp_word = "^";
                    }
                    else
                    {
                        // Quotes are dropped so a quoted phrase joins the surrounding words.
                        one_word = one_word.Trim(new char[] { '"' });
                        tmp_word += one_word;
                        tmp_word += " ";
                    }
                }
                // The last phrase is flushed the same way as before a keyword.
                if (tmp_word.Length > 1)
                {
                    tmp_word = tmp_word.TrimEnd();
                    tmp_word += "%";
                    words[iNew++] = tmp_word;
                }
                // Entries past the write index are left over from the compaction and are removed.
                while (words.Count > iNew)
                    words.RemoveAt(words.Count - 1);
            }
            return (words.Count > 0);
        }

        /// <summary>
        /// Single-field form of Parse: the same begin-mode handling, but FieldName replaces every
        /// "###" as given, without splitting at commas or adding brackets.
        /// </summary>
        public string ParseField(
            string InputText,
            string FieldName, 
            eSQLType FieldType)
        {
            bool bMode = m_bBeginMode;
            if (FieldType == eSQLType.Date ||
                FieldType == eSQLType.DateTime ||
               FieldType == eSQLType.Time)
                m_bBeginMode = true;
            m_eFieldType = FieldType;
            m_sText = InputText;
            string where_clause = CreateWhereClause(m_sText);
            if ( !string.IsNullOrEmpty(where_clause) &&
                !string.IsNullOrEmpty(FieldName))
            {
                where_clause = where_clause.Replace("###", FieldName);
            }
            m_bBeginMode = bMode;
            return where_clause;
        }
        public string ParseField(string InputText, string FieldName)
        {
            return ParseField( InputText, FieldName, eSQLType.String);
        }
        public string ParseField(string InputText)
        {
            // Passing "###" as the field leaves the placeholder in the result, for callers that
            // substitute the column themselves.
            return ParseField(InputText, "###", eSQLType.String);
        }

        /// <summary>
        /// Splits InputText at its first comma: the part before is searched in Fields1 with
        /// bBeginMode1, the part after in Fields2 with bBeginMode2, and two non-empty results are
        /// joined with AND. Example: "Meier, Berlin" searches Meier in Fields1 and Berlin in
        /// Fields2, while ", Berlin" searches only Fields2.
        /// </summary>
        public string CreateWhereClause(
            string InputText,
            bool bBeginMode1,
            string Fields1,
            bool bBeginMode2,
            string Fields2 )
        {
            string tmp1 = InputText.Trim();
            string tmp2 = "";
            if (string.IsNullOrEmpty(tmp1))
                return "";


            if (tmp1.Length > 0 &&
                tmp1[0] == ',')
            {
                tmp2 = tmp1.Substring(1);
                tmp1 = "";
            }
            else
            {
                int pos = tmp1.IndexOf(',');
                if (pos != -1)
                {
                    tmp2 = tmp1.Substring(pos + 1, tmp1.Length - pos - 1).Trim();
                    tmp1 = tmp1.Substring(0, pos).Trim();
                }
            }

            string whereClause1 = "";
            string whereClause2 = "";

            if (!string.IsNullOrEmpty(Fields1))
            {
                // BeginMode is set through the property and stays set after this method returns.
                BeginMode = bBeginMode1;
                whereClause1 = this.Parse(tmp1, Fields1);
            }
            if (!string.IsNullOrEmpty(Fields2))
            {
                BeginMode = bBeginMode2;
                whereClause2 = this.Parse(tmp2, Fields2);
            }
            if( string.IsNullOrEmpty( whereClause2))
                return whereClause1;
            if( string.IsNullOrEmpty( whereClause1))
                return  whereClause2;
            // With both parts given, both conditions must hold.
            whereClause1 = string.Format("({0} AND {1})", whereClause1, whereClause2);
            return whereClause1;
        }

        // static methoden    zur #besonderen behandlung von sonderbedingungen
        static public bool IsNumericRange(
            string InputText)
        {
            // Validity is decided entirely by CNumericRangeParser.
            CNumericRangeParser parser = new CNumericRangeParser();
            return parser.IsValidRange(InputText);
        }
        static public bool IsDateRange(
            string InputText)
        {
            CDateRangeParser parser = new CDateRangeParser();
            return parser.IsValidRange(InputText);
        }
        /// <summary>
        /// Builds a numeric condition from a list such as "1-5,8,10": single numbers go into one IN
        /// list, or = for a single one, and each range becomes a BETWEEN, all joined with OR. That
        /// example gives ((### BETWEEN 1 AND 5) OR (### IN (8,10))). Text that IsNumericRange
        /// rejects gives "", and bUseHochkommas quotes every number.
        /// </summary>
        static public string MakeNumericRangeClause(
            string txt, 
            bool bUseHochkommas)
        {
            string result = "";
            // Spaces are removed before validation, so "1 - 5" is read as "1-5".
            txt = txt.Replace(" ", "");
            if (!IsNumericRange(txt))
                return result;
            string tmp = "";
            string numbers = "";
            string[] vals = txt.Split(new char[] { ',' });
            int anz_numbers = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                tmp = vals[i];
                if (tmp.IndexOf('-') == -1)
                {
                    if (string.IsNullOrEmpty(numbers))
                        numbers = "";
                    if (bUseHochkommas)
                        numbers += "'" + tmp + "'";
                    else
                        numbers += tmp;
                    anz_numbers++;
                    numbers += ",";
                }
                else
                {
                    // Every '-' in the entry becomes the AND of the BETWEEN; with quotes, 1-5
                    // gives '1' AND '5'.
                    if (bUseHochkommas)
                        tmp = "'" + tmp.Replace("-", "' AND '") + "'";
                    else
                        tmp = tmp.Replace("-", " AND ");
                    if (string.IsNullOrEmpty(result))
                        result += string.Format("(### BETWEEN {0})", tmp);
                    else
                        result += string.Format( " OR (### BETWEEN {0})", tmp);
                }
            }
            numbers = numbers.TrimEnd(new char[] { ',' });
            if (!string.IsNullOrEmpty(numbers))
            {
                if (string.IsNullOrEmpty(result))
                {
                    if (anz_numbers > 1)
                        result += string.Format("(### IN ({0}))", numbers);
                    else
                        result += string.Format("(### = {0})", numbers);
                }
                else
                {
                    // When ranges came first, the number condition is appended with an extra
                    // closing bracket and an opening one is inserted at the front, bracketing the
                    // whole OR. Ranges alone are joined with OR and get no outer brackets.
                    if (anz_numbers > 1)
                        result += string.Format(" OR (### IN ({0})))", numbers);
                    else
                        result += string.Format(" OR (### = {0}))", numbers);
                    result = result.Insert(0, "(");
                }
            }
            return result;
        }
        static public string MakeNumericRangeClause(string txt)
        {
            return MakeNumericRangeClause(txt, false);
        }
        /// <summary>
        /// Date counterpart of MakeNumericRangeClause: each entry is converted by
        /// ConvertToMySQLDate, ranges compare DATE(###) with BETWEEN, and single dates always go
        /// into an IN list, even when there is only one. Ranges and single dates together are
        /// joined as (ranges OR dates).
        /// </summary>
        static public string MakeDateRangeClause(string txt)
        {
            string result = "";
            txt = txt.Replace(" ", "");
            if (!IsDateRange(txt))
                return result;
            string tmp = "";
            string dates = "";
            string[] vals = txt.Split(new char[] { ',' });
            for (int i = 0; i < vals.Length; i++)
            {
                tmp = vals[i];
                // Only the first '-' splits an entry into from and to.
                int pos = tmp.IndexOf('-');
                if (pos == -1)
                {
                    if (string.IsNullOrEmpty(dates))
                        dates = "";
                    dates += ConvertToMySQLDate(tmp);
                    dates += ",";
                }
                else
                {
                    string from = ConvertToMySQLDate(tmp.Substring(0, pos));
                    string to = ConvertToMySQLDate(tmp.Substring(pos + 1, tmp.Length - pos - 1));
                    tmp = string.Format("(DATE(###) BETWEEN {0} AND {1})", from, to);
                    if (string.IsNullOrEmpty(result))
                        result += tmp;
                    else
                        result += " OR " + tmp;
                }
            }
            dates = dates.TrimEnd(new char[] { ',' });
            if (!string.IsNullOrEmpty(dates))
            {
                dates = "(DATE(###) IN (" + dates + "))";
                if (string.IsNullOrEmpty(result))
                    result = dates;
                else
                    result = string.Format("({0} OR {1})", result, dates);
            }
            return result;
        }


        /// <summary>
        /// Returns the value in MYSQL_DATE format, or "" when CDateTime cannot parse it or the
        /// result is not Valid.
        /// </summary>
        private static string ConvertToMySQLDate(string date_string)
        {
            CDateTime cdate = new CDateTime();
            if (CDateTime.TryParse(date_string, out cdate))
            {
                if (cdate.Valid)
                    return cdate.ToString(eDateFormats.MYSQL_DATE);
            }
            return "";
        }

        /// <summary>
        /// Builds a REGEXP condition that finds the digits of a phone number however they are
        /// separated. Digits are read until the first letter, a % is kept only as the first
        /// character, and any run of non-digits is allowed between digits. Example: "089 12" with
        /// bBegin gives (### REGEXP
        /// '^[^[:digit:]]*0[^[:digit:]]*8[^[:digit:]]*9[^[:digit:]]*1[^[:digit:]]*2[^[:digit:]]*$'),
        /// matching "089/12" or "(089) 12". Rejected text, or text without digits, gives "".
        /// </summary>
        static public string MakePhoneDigitsSearchString(
            string PhoneNoSearchText,
            bool bBegin)
        {
            string result = "";
            string str = PhoneNoSearchText;
            string nur_digits = "";

            str = str.Trim(new char[] { ' '});
            str = MyDB.ReplaceSearchJoker(str);
            if (!IsPhoneSearchString(str))
                return "";
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (Char.IsDigit(c) ||
                    (c == '%' && i == 0))
                    nur_digits += c;
                if (Char.IsLetter(c))
                    break;
            }
            if (string.IsNullOrEmpty(nur_digits) || (nur_digits.Length == 1 && nur_digits[0] == '%'))
                return "";

            // With bBegin the digits must start the value unless the input began with %.
            if (bBegin && nur_digits[0] != '%')
                result += "^";

            if (nur_digits[0] == '%')
                nur_digits = nur_digits.Remove(0, 1);
            for (int i = 0; i < nur_digits.Length; i++)
            {
                char c = nur_digits[i];
                if (c == '%')
                    break;
                result += "[^[:digit:]]*";
                result += c;

            }
            // With bBegin and no trailing % in the input, nothing but non-digits may follow the
            // last digit; the check reads the trimmed input, not only the collected digits.
            if (bBegin && str[str.Length - 1] != '%')
                result += "[^[:digit:]]*$";
            result = string.Format("(### REGEXP '{0}')", result);

            return result;
        }

        static public string MakePhoneDigitsSearchString(string PhoneNoSearchText)
        {
            return MakePhoneDigitsSearchString(PhoneNoSearchText, false);
        }

        /// <summary>
        /// Accepts text that starts with a digit or % and has no letter before its first space
        /// after the second character. Whatever follows that space is not checked, so "089 Meier"
        /// passes and "08a" does not.
        /// </summary>
        static public bool IsPhoneSearchString(string PhoneNo)
        {
            PhoneNo = PhoneNo.Trim(new char[] { ' ' });
            PhoneNo = MyDB.ReplaceSearchJoker(PhoneNo);
            if (string.IsNullOrEmpty(PhoneNo))
                return false;
            char c = PhoneNo[0];
            if (c != '%' && !Char.IsDigit(c))
                return false;

            for (int i = 0; i < PhoneNo.Length; i++)
            {
                c = PhoneNo[i];
                if (c == ' ' && i > 1)
                    return true;
                if (Char.IsLetter(c))
                    return false;
            }
            return true;
        }
    }
}
