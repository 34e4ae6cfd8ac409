/*
 * Supplies a single shared factory that hands out new Oracle provider objects through the generic
 * DbProviderFactory API: commands, command builders, connections, connection string builders, data
 * adapters, data source enumerators, parameters and permissions. Every Create method follows the
 * same pattern. It writes an entry trace when the public trace flag in ProviderConfig is set, then
 * constructs and returns a fresh object. If construction throws, it passes the exception to
 * OracleException.HandleError and rethrows it. An exit trace is written in a finally block. The
 * methods share no state beyond the static Instance and the trace flag they read.
 */
using System;
using System.Data.Common;
using System.Security.Permissions;

using OracleInternal.Common;


namespace Oracle.ManagedDataAccess.Client
{
  /// <summary>
  /// ComVisible exposes the factory and its Create methods to COM clients.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public sealed class OracleClientFactory : DbProviderFactory
  {
    /// <summary>
    /// DbProviderFactories finds a provider's factory by reflecting on a public static field named
    /// Instance, so this field is the entry point for generic ADO.NET code; every call on it
    /// creates new objects rather than sharing them.
    /// </summary>
    public static readonly OracleClientFactory Instance = new OracleClientFactory();

    /// <summary>
    /// Always true, which tells generic callers that CreateDataSourceEnumerator returns an
    /// enumerator instead of null.
    /// </summary>
    override public bool CanCreateDataSourceEnumerator
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Returns a new OracleCommand from its parameterless constructor, so callers must still attach
    /// a connection and command text.
    /// </summary>
    override public DbCommand CreateCommand()
    {
      // The entry trace is written only when the public trace flag is set, and it is checked
      // before the call so no trace arguments are passed otherwise.
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateCommand);

      try
      {
        return new OracleCommand();
      }
      catch (Exception e)
      {
        // HandleError records the failure at the public level under this method's tag; the bare
        // throw that follows rethrows the same exception object with its stack intact, so callers
        // see the constructor's own exception.
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateCommand,
          e,
          null);
        throw;
      }
      finally
      {
        // Being in finally, the exit trace runs whether the constructor returned or threw, so each
        // entry record gets a matching exit record.
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateCommand);
      }
    }

    /// <summary>
    /// Same trace and error pattern as CreateCommand; each call returns a separate
    /// OracleCommandBuilder.
    /// </summary>
    override public DbCommandBuilder CreateCommandBuilder()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateCommandBuilder);

      try
      {
        return new OracleCommandBuilder();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateCommandBuilder,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateCommandBuilder);
      }
    }

    /// <summary>
    /// Returns a new, unopened OracleConnection; callers set its connection string and open it
    /// themselves.
    /// </summary>
    override public DbConnection CreateConnection()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateConnection);

      try
      {
        return new OracleConnection();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateConnection,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateConnection);
      }
    }

    /// <summary>
    /// Returns a fresh OracleConnectionStringBuilder so generic code can compose provider-specific
    /// connection strings.
    /// </summary>
    override public DbConnectionStringBuilder CreateConnectionStringBuilder()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateConnectionStringBuilder);

      try
      {
        return new OracleConnectionStringBuilder();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateConnectionStringBuilder,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateConnectionStringBuilder);
      }
    }


    /// <summary>
    /// Same trace and rethrow pattern; each call returns a new OracleDataAdapter with no commands
    /// assigned by this method.
    /// </summary>
    override public DbDataAdapter CreateDataAdapter()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateDataAdapter);

      try
      {
        return new OracleDataAdapter();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateDataAdapter,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateDataAdapter);
      }
    }

    /// <summary>
    /// Returns a new OracleDataSourceEnumerator, matching the true reported by
    /// CanCreateDataSourceEnumerator.
    /// </summary>
    public override DbDataSourceEnumerator CreateDataSourceEnumerator()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateDataSourceEnumerator);

      try
      {
        return new OracleDataSourceEnumerator();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateDataSourceEnumerator,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateDataSourceEnumerator);
      }
    }

    /// <summary>
    /// Returns a new OracleParameter for generic code that builds parameter collections without
    /// naming the provider.
    /// </summary>
    override public DbParameter CreateParameter()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreateParameter);

      try
      {
        return new OracleParameter();
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreateParameter,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreateParameter);
      }
    }

    /// <summary>
    /// The caller's PermissionState goes unchanged to the OraclePermission constructor, and any
    /// exception from it is traced and rethrown like the other Create methods.
    /// </summary>
    override public System.Security.CodeAccessPermission CreatePermission(PermissionState state)
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        Trace.Write(OracleTraceLevel.Public,
                    OracleTraceTag.Entry,
                    OracleTraceClassName.OracleClientFactory,
                    OracleTraceFuncName.CreatePermission);

      try
      {
        return new OraclePermission(state);
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Public,
          OracleTraceTag.Error,
          OracleTraceClassName.OracleClientFactory,
          OracleTraceFuncName.CreatePermission,
          e,
          null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
                      OracleTraceTag.Exit,
                      OracleTraceClassName.OracleClientFactory,
                      OracleTraceFuncName.CreatePermission);
      }
    }

  }
}
