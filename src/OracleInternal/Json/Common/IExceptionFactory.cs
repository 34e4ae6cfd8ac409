/*
 * Abstracts how JSON parse and generation errors are built, returning each as a RuntimeException
 * for the caller to throw.
 */
#nullable disable

using OracleInternal.Json.Sql;

namespace OracleInternal.Json.Common
{
    internal interface IExceptionFactory
    {
        RuntimeException CreateJsonException(string message);
        RuntimeException CreateGenerationException(string message);
    }
}
