/*
 * Contract for objects that write themselves to, and read themselves from, a stream, each call
 * returning an int.
 */
namespace OracleInternal.SqlAndPlsqlParser
{
    internal interface IStreamable
    {
        int WriteToStream(OutputStream ostrm);

        int ReadFromStream(InputStream istrm);
    }
}
