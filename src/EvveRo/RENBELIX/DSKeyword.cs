/*
 * Holds nine shared string lists used as lookup tables: reserved SQL words, SQL and command
 * injection fragments, single special characters, allowed leading characters, and four password
 * character classes. The fields start as empty lists, and BeginKeyWord fills all of them in one
 * pass. A lookup made before that call finds nothing rather than throwing. Nothing is cleared
 * first, so a second call appends every entry again. Only ResrvKeyWord and CMDInjectionKW are
 * sorted once filled; the other lists keep the order written here.
 */
using System;
using System.Collections.Generic;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Has no instance state, and the lists are public mutable fields, so every caller in the
    /// process sees and can change the same contents. List&lt;T&gt; is not safe for concurrent
    /// writes, so the fill should finish before other threads read these lists.
    /// </summary>
    public static class DSKeyword
    {
        /// <summary>
        /// Upper-case reserved SQL words; sorted at the end of the fill, so their position does not
        /// follow the order they are added in.
        /// </summary>
        public static List<string> ResrvKeyWord = new List<string>();
        /// <summary>
        /// One-character strings, including a space and a single backslash.
        /// </summary>
        public static List<string> SpecialKeyWord = new List<string>();
        /// <summary>
        /// Comment markers, a single quote, function names with their opening parenthesis, and a
        /// few keywords; order is kept as added, so searches here are linear.
        /// </summary>
        public static List<string> SQLInjectionKeyWord = new List<string>();
        /// <summary>
        /// Digits and underscore.
        /// </summary>
        public static List<string> StartKeyWord = new List<string>();
        /// <summary>
        /// Upper-case SQL command phrases, some spanning several words; sorted after the fill and
        /// holding repeated entries.
        /// </summary>
        public static List<string> CMDInjectionKW = new List<string>();
        /// <summary>
        /// Punctuation and symbol characters from ASCII and beyond, as one-character strings.
        /// </summary>
        public static List<string> PSWSpecialChar = new List<string>();
        /// <summary>
        /// ASCII lower-case letters only.
        /// </summary>
        public static List<string> PSWLowerChar = new List<string>();
        /// <summary>
        /// ASCII upper-case letters only.
        /// </summary>
        public static List<string> PSWUpperChar = new List<string>();
        /// <summary>
        /// ASCII digits only.
        /// </summary>
        public static List<string> PSWNumberChar = new List<string>();

        /// <summary>
        /// Appends literals to the existing lists, so each call adds to what is there. After two
        /// calls, ResrvKeyWord.Count is 376 rather than 188, and after the second Sort each word
        /// sits next to its copy. All word entries are upper case, so a case-sensitive test on raw
        /// input such as "select" finds nothing. Callers must upper-case the text or compare
        /// ignoring case.
        /// </summary>
        public static void BeginKeyWord()
        {
            // Words are added three at a time from different parts of the alphabet, so insertion
            // order means nothing. Every Add through LOCAL contributes one distinct word, 188 in
            // total.
            ResrvKeyWord.Add("@@IDENTITY");
            ResrvKeyWord.Add("ENCRYPTION");
            ResrvKeyWord.Add("ORDER");
            ResrvKeyWord.Add("ADD");
            ResrvKeyWord.Add("END");
            ResrvKeyWord.Add("OUTER");
            ResrvKeyWord.Add("ALL");
            ResrvKeyWord.Add("TRIM");
            ResrvKeyWord.Add("ERRLVL");
            ResrvKeyWord.Add("OVER");
            ResrvKeyWord.Add("ALTER");
            ResrvKeyWord.Add("ESCAPE");
            ResrvKeyWord.Add("PERCENT");
            ResrvKeyWord.Add("AND");
            ResrvKeyWord.Add("EXCEPT");
            ResrvKeyWord.Add("PLAN");
            ResrvKeyWord.Add("ANY");
            ResrvKeyWord.Add("EXEC");
            ResrvKeyWord.Add("PRECISION");
            // Short entries such as AS, IN, IS, OR, ON, TO, BY, OF and IF occur inside many longer
            // words; ORDER, for example, contains OR. A substring test against this list therefore
            // reports hits that a whole-word comparison would not.
            ResrvKeyWord.Add("AS");
            ResrvKeyWord.Add("EXECUTE");
            ResrvKeyWord.Add("PRIMARY");
            ResrvKeyWord.Add("ASC");
            ResrvKeyWord.Add("EXISTS");
            ResrvKeyWord.Add("PRINT");
            ResrvKeyWord.Add("AUTHORIZATION");
            ResrvKeyWord.Add("EXIT");
            ResrvKeyWord.Add("SAMPLE");
            ResrvKeyWord.Add("AVG");
            ResrvKeyWord.Add("EXPRESSION");
            ResrvKeyWord.Add("PROCEDURE");
            ResrvKeyWord.Add("BACKUP");
            ResrvKeyWord.Add("FETCH");
            ResrvKeyWord.Add("PUBLIC");
            ResrvKeyWord.Add("BEGIN");
            ResrvKeyWord.Add("FILE");
            ResrvKeyWord.Add("RAISERROR");
            ResrvKeyWord.Add("BETWEEN");
            ResrvKeyWord.Add("FILLFACTOR");
            ResrvKeyWord.Add("READ");
            ResrvKeyWord.Add("BREAK");
            ResrvKeyWord.Add("FOR");
            ResrvKeyWord.Add("READTEXT");
            ResrvKeyWord.Add("BROWSE");
            ResrvKeyWord.Add("FOREIGN");
            ResrvKeyWord.Add("RECONFIGURE");
            ResrvKeyWord.Add("FREETEXT");
            ResrvKeyWord.Add("REFERENCES");
            ResrvKeyWord.Add("BY");
            ResrvKeyWord.Add("FREETEXTTABLE");
            ResrvKeyWord.Add("REPLICATION");
            ResrvKeyWord.Add("CASCADE");
            ResrvKeyWord.Add("FROM");
            ResrvKeyWord.Add("RESTORE");
            ResrvKeyWord.Add("CASE");
            ResrvKeyWord.Add("FULL");
            ResrvKeyWord.Add("RESTRICT");
            ResrvKeyWord.Add("CHECK");
            ResrvKeyWord.Add("FUNCTION");
            ResrvKeyWord.Add("RETURN");
            ResrvKeyWord.Add("CHECKPOINT");
            ResrvKeyWord.Add("GOTO");
            ResrvKeyWord.Add("REVOKE");
            ResrvKeyWord.Add("CLOSE");
            ResrvKeyWord.Add("GRANT");
            ResrvKeyWord.Add("RIGHT");
            ResrvKeyWord.Add("CLUSTERED");
            ResrvKeyWord.Add("GROUP");
            ResrvKeyWord.Add("ROLLBACK");
            ResrvKeyWord.Add("COALESCE");
            ResrvKeyWord.Add("HAVING");
            ResrvKeyWord.Add("ROWCOUNT");
            ResrvKeyWord.Add("COLLATE");
            ResrvKeyWord.Add("HOLDLOCK");
            ResrvKeyWord.Add("ROWGUIDCOL");
            ResrvKeyWord.Add("COLUMN");
            ResrvKeyWord.Add("IDENTITY");
            ResrvKeyWord.Add("RULE");
            ResrvKeyWord.Add("COMMIT");
            ResrvKeyWord.Add("IDENTITY_INSERT");
            ResrvKeyWord.Add("SAVE");
            ResrvKeyWord.Add("COMPUTE");
            ResrvKeyWord.Add("IDENTITYCOL");
            ResrvKeyWord.Add("SCHEMA");
            ResrvKeyWord.Add("SCHEMAS");
            ResrvKeyWord.Add("CONSTRAINT");
            ResrvKeyWord.Add("IF");
            ResrvKeyWord.Add("SELECT");
            ResrvKeyWord.Add("CONTAINS");
            ResrvKeyWord.Add("IN");
            ResrvKeyWord.Add("SESSION_USER");
            ResrvKeyWord.Add("CONTAINSTABLE");
            ResrvKeyWord.Add("INDEX");
            ResrvKeyWord.Add("SET");
            ResrvKeyWord.Add("CONTINUE");
            ResrvKeyWord.Add("INNER");
            ResrvKeyWord.Add("SETUSER");
            ResrvKeyWord.Add("CONVERT");
            ResrvKeyWord.Add("INSERT");
            ResrvKeyWord.Add("SHUTDOWN");
            ResrvKeyWord.Add("COUNT");
            ResrvKeyWord.Add("INTERSECT");
            ResrvKeyWord.Add("SOME");
            ResrvKeyWord.Add("CREATE");
            ResrvKeyWord.Add("INTO");
            ResrvKeyWord.Add("STATISTICS");
            ResrvKeyWord.Add("CROSS");
            ResrvKeyWord.Add("IS");
            ResrvKeyWord.Add("SUM");
            ResrvKeyWord.Add("CURRENT");
            ResrvKeyWord.Add("JOIN");
            ResrvKeyWord.Add("SYSTEM_USER");
            ResrvKeyWord.Add("CURRENT_DATE");
            ResrvKeyWord.Add("KEY");
            ResrvKeyWord.Add("TABLE");
            ResrvKeyWord.Add("CURRENT_TIME");
            ResrvKeyWord.Add("KILL");
            ResrvKeyWord.Add("TEXTSIZE");
            ResrvKeyWord.Add("CURRENT_TIMESTAMP");
            ResrvKeyWord.Add("LEFT");
            ResrvKeyWord.Add("THEN");
            ResrvKeyWord.Add("CURRENT_USER");
            ResrvKeyWord.Add("LIKE");
            ResrvKeyWord.Add("TO");
            ResrvKeyWord.Add("CURSOR");
            ResrvKeyWord.Add("LINENO");
            ResrvKeyWord.Add("TOP");
            ResrvKeyWord.Add("DATABASE");
            ResrvKeyWord.Add("LOAD");
            ResrvKeyWord.Add("TRAN");
            ResrvKeyWord.Add("DATABASEPASSWORD");
            ResrvKeyWord.Add("MAX");
            ResrvKeyWord.Add("TRANSACTION");
            ResrvKeyWord.Add("DATEADD");
            ResrvKeyWord.Add("MIN");
            ResrvKeyWord.Add("TRIGGER");
            ResrvKeyWord.Add("DATEDIFF");
            ResrvKeyWord.Add("NATIONAL");
            ResrvKeyWord.Add("TRUNCATE");
            ResrvKeyWord.Add("DATENAME");
            ResrvKeyWord.Add("NOCHECK");
            ResrvKeyWord.Add("TSEQUAL");
            ResrvKeyWord.Add("DATEPART");
            ResrvKeyWord.Add("NONCLUSTERED");
            ResrvKeyWord.Add("UNION");
            ResrvKeyWord.Add("DBCC");
            ResrvKeyWord.Add("NOT");
            ResrvKeyWord.Add("UNIQUE");
            ResrvKeyWord.Add("DEALLOCATE");
            ResrvKeyWord.Add("NULL");
            ResrvKeyWord.Add("UPDATE");
            ResrvKeyWord.Add("DECLARE");
            ResrvKeyWord.Add("NULLIF");
            ResrvKeyWord.Add("UPDATETEXT");
            ResrvKeyWord.Add("DEFAULT");
            ResrvKeyWord.Add("OF");
            ResrvKeyWord.Add("USE");
            ResrvKeyWord.Add("DELETE");
            ResrvKeyWord.Add("OFF");
            ResrvKeyWord.Add("USER");
            ResrvKeyWord.Add("DENY");
            ResrvKeyWord.Add("OFFSETS");
            ResrvKeyWord.Add("VALUES");
            ResrvKeyWord.Add("DESC");
            ResrvKeyWord.Add("ON");
            ResrvKeyWord.Add("VARYING");
            ResrvKeyWord.Add("DISK");
            ResrvKeyWord.Add("OPEN");
            ResrvKeyWord.Add("VIEW");
            ResrvKeyWord.Add("DISTINCT");
            ResrvKeyWord.Add("OPENDATASOURCE");
            ResrvKeyWord.Add("WAITFOR");
            ResrvKeyWord.Add("DISTRIBUTED");
            ResrvKeyWord.Add("OPENQUERY");
            ResrvKeyWord.Add("WHEN");
            ResrvKeyWord.Add("DOUBLE");
            ResrvKeyWord.Add("OPENROWSET");
            ResrvKeyWord.Add("WHERE");
            ResrvKeyWord.Add("DROP");
            ResrvKeyWord.Add("OPENXML");
            ResrvKeyWord.Add("WHILE");
            ResrvKeyWord.Add("DUMP");
            ResrvKeyWord.Add("OPTION");
            ResrvKeyWord.Add("WITH");
            ResrvKeyWord.Add("ELSE");
            ResrvKeyWord.Add("OR");
            ResrvKeyWord.Add("WRITETEXT");
            ResrvKeyWord.Add("LOCAL");

            // List.Sort with no argument uses the default string comparer, which is
            // culture-sensitive. Any BinarySearch over this list must use that same comparer or it
            // can miss entries. Entries with @@ or an underscore may land in a different place
            // than an ordinal sort would put them.
            ResrvKeyWord.Sort();

            // NULL and SHUTDOWN are in ResrvKeyWord as well, and "@@" is a prefix of "@@IDENTITY"
            // there, so one piece of text can match both tables.
            SQLInjectionKeyWord.Add("--");
            SQLInjectionKeyWord.Add("'");
            SQLInjectionKeyWord.Add("/*");
            SQLInjectionKeyWord.Add("*/");
            // Function entries include the opening parenthesis. A plain substring test therefore
            // matches "CHAR(" but not "CHAR (" written with a space.
            SQLInjectionKeyWord.Add("CHAR(");
            SQLInjectionKeyWord.Add("ASCII(");
            SQLInjectionKeyWord.Add("NULL");
            SQLInjectionKeyWord.Add("SHUTDOWN");
            SQLInjectionKeyWord.Add("@@");
            SQLInjectionKeyWord.Add("DB_NAME(");

            // The last entry is written as an escape and stands for a single backslash. The "-"
            // entry is also a prefix of the "--" comment marker in SQLInjectionKeyWord.
            SpecialKeyWord.Add(" ");
            SpecialKeyWord.Add("-");
            SpecialKeyWord.Add("(");
            SpecialKeyWord.Add(")");
            SpecialKeyWord.Add("[");
            SpecialKeyWord.Add("]");
            SpecialKeyWord.Add("{");
            SpecialKeyWord.Add("}");
            SpecialKeyWord.Add("@");
            SpecialKeyWord.Add("#");
            SpecialKeyWord.Add("!");
            SpecialKeyWord.Add("%");
            SpecialKeyWord.Add("&");
            SpecialKeyWord.Add("*");
            SpecialKeyWord.Add("$");
            SpecialKeyWord.Add(":");
            SpecialKeyWord.Add("/");
            SpecialKeyWord.Add("\\");

            // The digits here repeat what PSWNumberChar holds, but they are separate list objects,
            // so changing one does not change the other.
            StartKeyWord.Add("0");
            StartKeyWord.Add("1");
            StartKeyWord.Add("2");
            StartKeyWord.Add("3");
            StartKeyWord.Add("4");
            StartKeyWord.Add("5");
            StartKeyWord.Add("6");
            StartKeyWord.Add("7");
            StartKeyWord.Add("8");
            StartKeyWord.Add("9");
            StartKeyWord.Add("_");

            // Phrases keep their inner spaces, and "UPDATE " has a trailing one. A substring test
            // needs exactly one space between words: "ALTER  TABLE" with two spaces, or a tab or
            // newline between the words, misses "ALTER TABLE". "UPDATE  x" still matches because
            // the trailing space is present.
            CMDInjectionKW.Add("DB_NAME(");
            CMDInjectionKW.Add("EXIT");
            CMDInjectionKW.Add("RECONFIGURE");
            // "BULK INSE" is a prefix of the next entry. The same holds for DROP CO, CREATE DATA,
            // ALTER PROC and CREATE PROC against their longer forms, so text that matches a longer
            // phrase also matches its shorter one.
            CMDInjectionKW.Add("BULK INSE");
            CMDInjectionKW.Add("BULK INSERT");
            CMDInjectionKW.Add("REVOKE");
            CMDInjectionKW.Add("GRANT");
            CMDInjectionKW.Add("COMPUTE");
            CMDInjectionKW.Add("IDENTITYCOL");
            CMDInjectionKW.Add("SCHEMA");
            CMDInjectionKW.Add("SHUTDOWN");
            CMDInjectionKW.Add("INSERT INTO");
            CMDInjectionKW.Add("UPDATE ");
            CMDInjectionKW.Add("DELETE FROM");
            CMDInjectionKW.Add("ALTER COLUMN");
            CMDInjectionKW.Add("ALTER TABLE");
            CMDInjectionKW.Add("ALTER PROCEDURE");
            CMDInjectionKW.Add("ALTER PROC");
            CMDInjectionKW.Add("ALTER VIEW");
            CMDInjectionKW.Add("CREATE DATABASE");
            CMDInjectionKW.Add("CREATE DATA");
            CMDInjectionKW.Add("CREATE INDEX");
            CMDInjectionKW.Add("CREATE VIEW");
            CMDInjectionKW.Add("REPLACE VIEW");
            CMDInjectionKW.Add("CREATE TABLE");
            CMDInjectionKW.Add("CREATE PROCEDURE");
            CMDInjectionKW.Add("CREATE PROC");
            CMDInjectionKW.Add("CREATE UNIQUE INDEX");
            // "CREATE VIEW" is added a second time here, and "INSERT INTO" and "DELETE FROM" are
            // added again at the end. Count therefore exceeds the number of distinct phrases by
            // three, and a loop that counts matches over the list counts each of those phrases
            // twice.
            CMDInjectionKW.Add("CREATE VIEW");
            // This single word also matches any text containing CREATE DATABASE, DROP DATABASE or
            // the shorter phrases built on them.
            CMDInjectionKW.Add("DATABASE");
            CMDInjectionKW.Add("DROP COLUMN");
            CMDInjectionKW.Add("DROP CONSTRAINT");
            CMDInjectionKW.Add("DROP CO");
            CMDInjectionKW.Add("DROP DATABASE");
            CMDInjectionKW.Add("DROP DEFAULT");
            CMDInjectionKW.Add("DROP INDEX");
            CMDInjectionKW.Add("DROP TABLE");
            CMDInjectionKW.Add("DROP VIEW");
            CMDInjectionKW.Add("DROP PROCEDURE");
            CMDInjectionKW.Add("INSERT INTO");
            CMDInjectionKW.Add("DELETE FROM");

            // Sorted with the same culture-sensitive default comparer as ResrvKeyWord. Repeated
            // phrases end up next to each other, and the shorter prefix forms sit beside their
            // longer ones.
            CMDInjectionKW.Sort();

            // This first block holds all 32 ASCII punctuation and symbol characters from "!" to
            // "~", with no space, letters or digits. Underscore also appears in StartKeyWord, and
            // several of these, such as "-", "@" and "#", also appear in SpecialKeyWord.
            PSWSpecialChar.Add("!");
            PSWSpecialChar.Add("\"");
            PSWSpecialChar.Add("#");
            PSWSpecialChar.Add("$");
            PSWSpecialChar.Add("%");
            PSWSpecialChar.Add("&");
            PSWSpecialChar.Add("'");
            PSWSpecialChar.Add("(");
            PSWSpecialChar.Add(")");
            PSWSpecialChar.Add("*");
            PSWSpecialChar.Add("+");
            PSWSpecialChar.Add(",");
            PSWSpecialChar.Add("-");
            PSWSpecialChar.Add(".");
            PSWSpecialChar.Add("/");
            PSWSpecialChar.Add(":");
            PSWSpecialChar.Add(";");
            PSWSpecialChar.Add("<");
            PSWSpecialChar.Add("=");
            PSWSpecialChar.Add(">");
            PSWSpecialChar.Add("?");
            PSWSpecialChar.Add("@");
            PSWSpecialChar.Add("[");
            PSWSpecialChar.Add("\\");
            PSWSpecialChar.Add("]");
            PSWSpecialChar.Add("^");
            PSWSpecialChar.Add("_");
            PSWSpecialChar.Add("`");
            PSWSpecialChar.Add("{");
            PSWSpecialChar.Add("|");
            PSWSpecialChar.Add("}");
            PSWSpecialChar.Add("~");

            // This second block takes characters from the Latin-1 Supplement plus U+0100 at its
            // end, and it includes accented letters. "é", for example, counts as special here and
            // is in neither letter list. The block is not a contiguous range: "¢", "Â" and "â" are
            // absent. Test membership against the list itself, not against code-point bounds.
            PSWSpecialChar.Add("¡");
            PSWSpecialChar.Add("£");
            PSWSpecialChar.Add("¤");
            PSWSpecialChar.Add("¥");
            PSWSpecialChar.Add("¦");
            PSWSpecialChar.Add("§");
            PSWSpecialChar.Add("¨");
            PSWSpecialChar.Add("©");
            PSWSpecialChar.Add("ª");
            PSWSpecialChar.Add("«");
            PSWSpecialChar.Add("¬");
            // Written as an escape because the soft hyphen U+00AD usually shows as nothing in an
            // editor.
            PSWSpecialChar.Add("\u00AD");
            PSWSpecialChar.Add("®"); // Registered
            PSWSpecialChar.Add("¯");
            PSWSpecialChar.Add("°");
            PSWSpecialChar.Add("±");
            PSWSpecialChar.Add("²");
            PSWSpecialChar.Add("³");
            PSWSpecialChar.Add("´");
            PSWSpecialChar.Add("µ");
            PSWSpecialChar.Add("¶");
            PSWSpecialChar.Add("·");
            PSWSpecialChar.Add("¸");
            PSWSpecialChar.Add("¹");
            PSWSpecialChar.Add("º");
            PSWSpecialChar.Add("»");
            PSWSpecialChar.Add("¼");
            PSWSpecialChar.Add("½");
            PSWSpecialChar.Add("¾");
            PSWSpecialChar.Add("¿");
            PSWSpecialChar.Add("À");
            PSWSpecialChar.Add("Á");
            PSWSpecialChar.Add("Ã");
            PSWSpecialChar.Add("Ä");
            PSWSpecialChar.Add("Å");
            PSWSpecialChar.Add("Æ");
            PSWSpecialChar.Add("Ç");
            PSWSpecialChar.Add("È");
            PSWSpecialChar.Add("É");
            PSWSpecialChar.Add("Ê");
            PSWSpecialChar.Add("Ë");
            PSWSpecialChar.Add("Ì");
            PSWSpecialChar.Add("Í");
            PSWSpecialChar.Add("Î");
            PSWSpecialChar.Add("Ï");
            PSWSpecialChar.Add("Ð");
            PSWSpecialChar.Add("Ñ");
            PSWSpecialChar.Add("Ò");
            PSWSpecialChar.Add("Ó");
            PSWSpecialChar.Add("Ô");
            PSWSpecialChar.Add("Õ");
            PSWSpecialChar.Add("Ö");
            PSWSpecialChar.Add("×");
            PSWSpecialChar.Add("Ø");
            PSWSpecialChar.Add("Ù");
            PSWSpecialChar.Add("Ú");
            PSWSpecialChar.Add("Û");
            PSWSpecialChar.Add("Ü");
            PSWSpecialChar.Add("Ý");
            PSWSpecialChar.Add("Þ");
            PSWSpecialChar.Add("ß");
            PSWSpecialChar.Add("à");
            PSWSpecialChar.Add("á");
            PSWSpecialChar.Add("ã");
            PSWSpecialChar.Add("ä");
            PSWSpecialChar.Add("å");
            PSWSpecialChar.Add("æ");
            PSWSpecialChar.Add("ç");
            PSWSpecialChar.Add("è");
            PSWSpecialChar.Add("é");
            PSWSpecialChar.Add("ê");
            PSWSpecialChar.Add("ë");
            PSWSpecialChar.Add("ì");
            PSWSpecialChar.Add("í");
            PSWSpecialChar.Add("î");
            PSWSpecialChar.Add("ï");
            PSWSpecialChar.Add("ð");
            PSWSpecialChar.Add("ñ");
            PSWSpecialChar.Add("ò");
            PSWSpecialChar.Add("ó");
            PSWSpecialChar.Add("ô");
            PSWSpecialChar.Add("õ");
            PSWSpecialChar.Add("ö");
            PSWSpecialChar.Add("÷");
            PSWSpecialChar.Add("ø");
            PSWSpecialChar.Add("ù");
            PSWSpecialChar.Add("ú");
            PSWSpecialChar.Add("û");
            PSWSpecialChar.Add("ü");
            PSWSpecialChar.Add("ý");
            PSWSpecialChar.Add("þ");
            PSWSpecialChar.Add("ÿ");
            PSWSpecialChar.Add("Ā");

            // Entries are one-character strings, not chars. A char taken from a password has to be
            // turned into a string before List.Contains can match it.
            PSWLowerChar.Add("a");
            PSWLowerChar.Add("b");
            PSWLowerChar.Add("c");
            PSWLowerChar.Add("d");
            PSWLowerChar.Add("e");
            PSWLowerChar.Add("f");
            PSWLowerChar.Add("g");
            PSWLowerChar.Add("h");
            PSWLowerChar.Add("i");
            PSWLowerChar.Add("j");
            PSWLowerChar.Add("k");
            PSWLowerChar.Add("l");
            PSWLowerChar.Add("m");
            PSWLowerChar.Add("n");
            PSWLowerChar.Add("o");
            PSWLowerChar.Add("p");
            PSWLowerChar.Add("q");
            PSWLowerChar.Add("r");
            PSWLowerChar.Add("s");
            PSWLowerChar.Add("t");
            PSWLowerChar.Add("u");
            PSWLowerChar.Add("v");
            PSWLowerChar.Add("w");
            PSWLowerChar.Add("x");
            PSWLowerChar.Add("y");
            PSWLowerChar.Add("z");

            // Accented capitals such as "É" are not here; they are in PSWSpecialChar.
            PSWUpperChar.Add("A");
            PSWUpperChar.Add("B");
            PSWUpperChar.Add("C");
            PSWUpperChar.Add("D");
            PSWUpperChar.Add("E");
            PSWUpperChar.Add("F");
            PSWUpperChar.Add("G");
            PSWUpperChar.Add("H");
            PSWUpperChar.Add("I");
            PSWUpperChar.Add("J");
            PSWUpperChar.Add("K");
            PSWUpperChar.Add("L");
            PSWUpperChar.Add("M");
            PSWUpperChar.Add("N");
            PSWUpperChar.Add("O");
            PSWUpperChar.Add("P");
            PSWUpperChar.Add("Q");
            PSWUpperChar.Add("R");
            PSWUpperChar.Add("S");
            PSWUpperChar.Add("T");
            PSWUpperChar.Add("U");
            PSWUpperChar.Add("V");
            PSWUpperChar.Add("W");
            PSWUpperChar.Add("X");
            PSWUpperChar.Add("Y");
            PSWUpperChar.Add("Z");

            // Other Unicode digits, such as superscript "²", are not here; they fall under
            // PSWSpecialChar.
            PSWNumberChar.Add("0");
            PSWNumberChar.Add("1");
            PSWNumberChar.Add("2");
            PSWNumberChar.Add("3");
            PSWNumberChar.Add("4");
            PSWNumberChar.Add("5");
            PSWNumberChar.Add("6");
            PSWNumberChar.Add("7");
            PSWNumberChar.Add("8");
            PSWNumberChar.Add("9");
        }
    }
}
