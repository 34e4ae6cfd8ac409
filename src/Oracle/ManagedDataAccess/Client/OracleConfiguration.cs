/*
 * Exposes process-wide driver settings as static properties that copy each assignment into shared
 * ConfigBaseClass tables and fields, where connection code reads them. Most setters go through
 * HandleSet, which refuses changes once a connection has opened, records the property name in
 * propertySetByOcfg, and writes the value into the general parameter table and, when one is
 * passed, into the sqlnet or LDAP table. The trace setters skip that guard, and DumpInfo later
 * reports only the names recorded in propertySetByOcfg. The ONS mode and file setters also parse
 * an ONS config file through GetPropertyFromONSConfig, GetName and GetValue, all under the same
 * s_syncObj lock.
 */
namespace Oracle.ManagedDataAccess.Client
{
  using System;
  using System.Collections.Generic;
  using System.Collections;
  using System.Linq;
  using System.Text;
  using System.IO;
  using System.Security;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;
  using OracleInternal;
  using OracleInternal.Common;
  using OracleInternal.Security.Kerberos;
  

  /// <summary>
  /// Every member is static and there is no instance state, so each setting is shared by the whole
  /// process. Once OracleConnection.m_bAtLeastOneConOpen is true, setters that go through
  /// HandleSet, or repeat its guard, throw InvalidOperationException instead of changing anything.
  /// </summary>
  [ComVisibleAttribute(true)]
  public static class OracleConfiguration
  {
    /// <summary>
    /// Lock shared by nearly all getters and setters and by the ONS file parser. A C# lock can be
    /// re-entered by the thread that holds it, so OnsConfigFile and OnsMode can call
    /// GetPropertyFromONSConfig, which locks again, while already inside the lock.
    /// </summary>
    internal static object                    s_syncObj  = new Object();
    /// <summary>
    /// The single data-source collection handed out by OracleDataSources. It is created during type
    /// initialization and is never reassigned, because it is private and only set here.
    /// </summary>
    private  static OracleDataSourceCollection s_orclDataSources = new OracleDataSourceCollection();

    /// <summary>
    /// Built over the shared m_configParameters table. The SSL, token, LDAP and network properties
    /// read and write through this object, while HandleSet updates the underlying table itself.
    /// </summary>
    internal static OracleInternal.Common.SqlNetOraConfig SNOConfig = new SqlNetOraConfig(OracleInternal.Common.ConfigBaseClass.m_configParameters);
    /// <summary>
    /// LdapCP and SqlnCP hold references to the same Hashtable objects that ConfigBaseClass owns,
    /// so HandleSet writing through them changes the shared tables directly rather than a copy.
    /// </summary>
    private static Hashtable LdapCP =  ConfigBaseClass.m_LDAPconfigParameters;
    /// <summary>
    /// Passed as theParams by the setters whose values belong in the sqlnet-style table, such as
    /// SSLVersion or TcpConnectTimeout.
    /// </summary>
    private static Hashtable SqlnCP = OracleInternal.Common.ConfigBaseClass.m_configParameters;    
    
    /// <summary>
    /// Computed once during type initialization, from the platform reported by the runtime.
    /// </summary>
    internal static bool m_bIsWindows = System.Environment.OSVersion.Platform == PlatformID.Win32NT;
    
    private static string m_TnsAdmin = null;
    private static string m_LdpAdmin = null;
    private static bool   m_ldaporaFrTnsAdmin = false;

    /// <summary>
    /// Backing value returned by WalletLocation and printed by DumpInfo. The setter also stores the
    /// same text in the tables under wallet_location.
    /// </summary>
    internal static string s_walletLocation = ""; 

    /// <summary>
    /// Keys are the property names recorded by the setters. HandleSet and the ONS setters store
    /// true, while the trace setters store the assigned value. DumpInfo only tests whether a key is
    /// present, so a name stays reported once it has been added.
    /// </summary>
    public static Hashtable propertySetByOcfg = new Hashtable();

    /// <summary>
    /// Keys into the LDAP parameter table. DirectoryServers, DirectoryServerType and
    /// DefaultAdminContext read and write their values under these keys.
    /// </summary>
    internal static String DIRECTORY_SERVERS           = "DIRECTORY_SERVERS";
    internal static String DIRECTORY_SERVER_TYPE       = "DIRECTORY_SERVER_TYPE";
    internal static String DEFAULT_ADMIN_CONTEXT       = "DEFAULT_ADMIN_CONTEXT";

    /// <summary>
    /// ONS server collection returned by OracleOnsServers. Like s_orclDataSources, it is created
    /// once during type initialization.
    /// </summary>
    private static OracleOnsServerCollection s_onsServers = new OracleOnsServerCollection();

    /// <summary>
    /// Only writes entry and exit trace records, tagged with the OracleConnection class name and
    /// the ctor function name, when public tracing is on. It runs before the first access to any
    /// member of this class.
    /// </summary>
    static OracleConfiguration()
    {
      if (ProviderConfig.m_bTraceLevelPublic)
        OracleInternal.Common.Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleConnection, OracleTraceFuncName.ctor);
      if (ProviderConfig.m_bTraceLevelPublic)
        OracleInternal.Common.Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleConnection, OracleTraceFuncName.ctor);
    }
    
    //For internal getter setters
    private static void HandleSet(Hashtable theParams,string propName,string paramName, Object value, bool checknull = false)
    {
      // Checked before any state changes, so a rejected assignment leaves every table and flag
      // untouched. The ONS setters, which don't call this method, repeat the same guard by hand.
      if (OracleConnection.m_bAtLeastOneConOpen)
      {
        throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CANNOT_MODIFY_ORACONFIG));
      }
      
      
      // Reached only by setters that pass checknull = true, all of which pass strings. A null or
      // zero-length value raises a bare ArgumentException before anything is recorded.
      if (checknull && string.IsNullOrEmpty((string)value))
      {
        throw new ArgumentException();
      }

      // Records that the property was set through this class. The ContainsKey guard is needed
      // because Hashtable.Add throws on a key that is already present, so setting the same
      // property a second time must not call Add again.
      if (!propertySetByOcfg.ContainsKey(propName))
      {
        propertySetByOcfg.Add(propName, true);
      }

      
      // Drops any entry for this parameter key from m_configParamFrSqlnetora. Hashtable.Remove
      // does nothing when the key is absent, so the first assignment passes through quietly.
      ConfigBaseClass.m_configParamFrSqlnetora.Remove(paramName);
      
      // theParams is null for properties that keep their value in a typed ConfigBaseClass field.
      // Those callers assign the field themselves after this method returns.
      if (theParams!=null)
      {
        theParams[paramName] = value;
      }

      // Every successful call also writes the general table, keyed by paramName. For example,
      // SSLVersion lands under "ssl_version" and CommandTimeout under "CommandTimeout".
      ConfigBaseClass.m_oracleConfigParameters[paramName] = value;
 
    }
    
    /// <summary>
    /// Builds one Config-level trace entry that lists the settings changed through this class, plus
    /// every configured data source and ONS server, one line each. The text is gathered under
    /// s_syncObj and written after the lock is released.
    /// </summary>
    internal static void DumpInfo()
    {
      StringBuilder traceSb = new StringBuilder();
      
      // Holding the lock keeps all printed values from one moment. The getters called inside lock
      // s_syncObj again, which the re-entrant lock allows.
      lock (s_syncObj)
      {
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TraceFileLocation.ToString()))
          traceSb.AppendLine(string.Format(" TraceFileLocation : {0}", TraceFileLocation));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TraceLevel.ToString()))
          traceSb.AppendLine(string.Format(" TraceLevel : {0}", TraceLevel & 0x0fffffff));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TraceOption.ToString()))
          traceSb.AppendLine(string.Format(" TraceOption : {0}", TraceOption));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TraceFileMaxSize.ToString()))
          traceSb.AppendLine(string.Format(" TraceFileMaxSize : {0}", TraceFileMaxSize));

        if (propertySetByOcfg.ContainsKey (OracleTraceFuncName.CommandTimeout.ToString ()))
          traceSb.AppendLine (string.Format (" CommandTimeout : {0}", CommandTimeout));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.DbNotificationPort.ToString()))
          traceSb.AppendLine(string.Format(" DbNotificationPort : {0}", DbNotificationPort));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.DbNotificationAddress.ToString()))
          traceSb.AppendLine(string.Format(" DbNotificationAddress: {0}", DbNotificationAddress));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.BindByName.ToString()))
          traceSb.AppendLine(string.Format(" BindByName : {0}", BindByName ));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.FetchSize.ToString()))
          traceSb.AppendLine(string.Format(" FetchSize : {0}", FetchSize));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.MaxStatementCacheSize.ToString()))
          traceSb.AppendLine(string.Format(" MaxStatementCacheSize : {0}", MaxStatementCacheSize));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SelfTuning.ToString()))
          traceSb.AppendLine(string.Format(" SelfTuning : {0}", SelfTuning));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.StatementCacheSize.ToString()))
          traceSb.AppendLine(string.Format(" StatementCacheSize : {0}", StatementCacheSize));
        // The TnsAdmin setter records the fixed key "TNS_ADMIN" rather than its property name, so
        // this check uses that key.
        if (propertySetByOcfg.ContainsKey("TNS_ADMIN"))
          traceSb.AppendLine(string.Format(" TnsAdmin : {0}", TnsAdmin));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.ServiceRelocationConnectionTimeout.ToString()))
          traceSb.AppendLine(string.Format(" ServiceRelocationConnectionTimeout : {0}", ServiceRelocationConnectionTimeout));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.ChunkMigrationConnectionTimeout.ToString()))
          traceSb.AppendLine(string.Format(" ChunkMigrationConnectionTimeout : {0}", ChunkMigrationConnectionTimeout));        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.HAEvents.ToString()))
          traceSb.AppendLine(string.Format(" HAEvents : {0} ", HAEvents));
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.LoadBalancing.ToString()))
          traceSb.AppendLine(string.Format(" LoadBalancing : {0}", LoadBalancing));        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.DrcpConnectionClass.ToString()))
          traceSb.AppendLine(string.Format(" DrcpConnectionClass : {0}", DrcpConnectionClass));
        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.DatabaseEditionName.ToString()))
          traceSb.AppendLine(string.Format(" DatabaseEditionName : {0}", DatabaseEditionName));        
        // Each sqlnet entry from here on needs two conditions to print: the key must exist in
        // m_configParameters, and the property name must be recorded in propertySetByOcfg.
        if (ConfigBaseClass.m_configParameters.ContainsKey("ssl_server_dn_match"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SSLServerDNMatch.ToString()))
            traceSb.AppendLine(string.Format(" SSLServerDNMatch : {0}", SSLServerDNMatch));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("ssl_version"))
        {
          if (propertySetByOcfg.ContainsKey (OracleTraceFuncName.SSLVersion.ToString ()))
            traceSb.AppendLine(string.Format(" SSLVersion : {0}", SSLVersion));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.authentication_services"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetAuthenticationServices.ToString())) 
            traceSb.AppendLine(string.Format(" SqlNetAuthenticationServices : {0}", SqlNetAuthenticationServices));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.encryption_types_client"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetEncryptionTypesClient.ToString()))
            traceSb.AppendLine(string.Format(" SqlNetEncryptionTypesClient : {0}", SqlNetEncryptionTypesClient));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.encryption_client"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetEncryptionClient.ToString()))
            traceSb.AppendLine(string.Format(" SqlNetEncryptionClient : {0}", SqlNetEncryptionClient));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.crypto_checksum_types_client"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetCryptoChecksumTypesClient.ToString()))
            traceSb.AppendLine(string.Format(" SqlNetCryptoChecksumTypesClient : {0}", SqlNetCryptoChecksumTypesClient));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.crypto_checksum_client"))
        {
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetCryptoChecksumClient.ToString()))
            traceSb.AppendLine(string.Format(" SqlNetCryptoChecksumClient : {0}", SqlNetCryptoChecksumClient));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.wallet_override"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SqlNetWalletOverride.ToString()))
            traceSb.AppendLine(string.Format(" SqlNetWalletOverride : {0}", SqlNetWalletOverride));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("wallet_location"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.WalletLocation.ToString()))
            traceSb.AppendLine(string.Format(" WalletLocation : {0}", s_walletLocation));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("names.directory_path"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.NamesDirectoryPath.ToString()))
            traceSb.AppendLine(string.Format(" NamesDirectoryPath : {0}", NamesDirectoryPath));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("tcp.connect_timeout"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TcpConnectTimeout.ToString()))
            traceSb.AppendLine(string.Format(" TcpConnectTimeout : {0}", TcpConnectTimeout));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("disable_oob"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.DisableOOB.ToString()))
            traceSb.AppendLine(string.Format(" DisableOOB : {0}", DisableOOB));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("nodelay"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.TcpNoDelay.ToString()))
            traceSb.AppendLine(string.Format(" TcpNoDelay : {0}", TcpNoDelay));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("send_buf_size"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.SendBufferSize.ToString()))
            traceSb.AppendLine(string.Format(" SendBufferSize : {0}", SendBufferSize));        
        }
        if (ConfigBaseClass.m_configParameters.ContainsKey("recv_buf_size"))
        {        
          if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.ReceiveBufferSize.ToString()))
            traceSb.AppendLine(string.Format(" ReceiveBufferSize : {0}", ReceiveBufferSize));        
        }
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsConfigFile.ToString()))
          traceSb.AppendLine(string.Format(" OnsConfigFile : {0}", OnsConfigFile));        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsMode.ToString()))
          traceSb.AppendLine(string.Format(" OnsMode : {0}", OnsMode));        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsProtocol.ToString()))
          traceSb.AppendLine(string.Format(" OnsProtocol : {0}", OnsProtocol));        
        if (propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsWalletLocation.ToString()))
          traceSb.AppendLine(string.Format(" OnsWalletLocation : {0}", OnsWalletLocation));             
        
        // The LDAP entries are keyed by the names their setters derive by reflection, such as
        // "DirectoryServerType".
        if (propertySetByOcfg.ContainsKey("DirectoryServerType" ))
          traceSb.AppendLine(string.Format(" DirectoryServerType : {0}", DirectoryServerType));

        if (propertySetByOcfg.ContainsKey("DirectoryServers"))
          traceSb.AppendLine(string.Format(" DirectoryServers : {0}", DirectoryServers));

        if (propertySetByOcfg.ContainsKey("DefaultAdminContext"))
          traceSb.AppendLine(string.Format(" DefaultAdminContext : {0}", DefaultAdminContext));

        if (propertySetByOcfg.ContainsKey("NamesLdapAuthenticateBind"))
          traceSb.AppendLine(string.Format(" NamesLdapAuthenticateBind : {0}", NamesLdapAuthenticateBind));

        // NamesLdapAuthenticateBindMethod records its parameter key as its property name, so this
        // line looks up "names.ldap_authenticate_bind_method".
        if (propertySetByOcfg.ContainsKey("names.ldap_authenticate_bind_method"))
          traceSb.AppendLine(string.Format(" NamesLdapAuthenticateBindMethod : {0}", NamesLdapAuthenticateBindMethod));

        if (propertySetByOcfg.ContainsKey("NamesLdapConnTimeout"))
          traceSb.AppendLine(string.Format(" NamesLdapConnTimeout : {0}", NamesLdapConnTimeout));

        if (propertySetByOcfg.ContainsKey("LdapAdmin"))
          traceSb.AppendLine(string.Format(" LdapAdmin : {0}", LdapAdmin));

        if (propertySetByOcfg.ContainsKey("sqlnet.uri"))
          traceSb.AppendLine(string.Format(" SQLNET_URI : {0}", SqlNetURI));
        if (propertySetByOcfg.ContainsKey("SQLNET.cloud_user"))
          traceSb.AppendLine(string.Format(" SQLNET_CLOUD_USER : {0}", SqlNetCloudUser));

        // Data sources and ONS servers are listed from the ConfigBaseClass maps whether or not
        // propertySetByOcfg mentions them.
        foreach (string dataSourceName in ConfigBaseClass.m_configDataSourcesMap.Keys)
          traceSb.AppendLine(string.Format(" OracleDataSources : {0} : {1}", dataSourceName, ConfigBaseClass.m_configDataSourcesMap[dataSourceName]));

        // Server names come from the keys of m_ONSMapping, and each printed value is looked up
        // under the same name in OracleOnsServerCollection.s_userCopyOfEntries.
        foreach (string onsServerName in ConfigBaseClass.m_ONSMapping.Keys)
          traceSb.AppendLine(string.Format(" OracleOnsServers : {0} : {1}", onsServerName, OracleOnsServerCollection.s_userCopyOfEntries[onsServerName]));

      }
    
      // Written at the Config level with the DumpInfo function tag. When no property was recorded,
      // the entry still carries any data-source and ONS lines.
      Trace.Write(OracleTraceLevel.Config, OracleTraceTag.Config, 
        OracleTraceClassName.OracleConfiguration, OracleTraceFuncName.DumpInfo, traceSb.ToString());
    }
    
    //-------------------------------------------------------------------------
    //  OracleDataSources
    //-------------------------------------------------------------------------
    public static OracleDataSourceCollection OracleDataSources
    {
      get
      {
        // The lock covers only fetching the reference. Callers add to or remove from the returned
        // collection after the lock is released.
        lock (s_syncObj)
        {
          return OracleConfiguration.s_orclDataSources;
        }
      }
    }

    //-------------------------------------------------------------------------
    //  CommandTimeout
    //-------------------------------------------------------------------------
    public static int CommandTimeout
    {
      get
      {
        lock (s_syncObj)
        {
          // The value lives in a typed field, so this property passes a null table to HandleSet
          // and assigns the field itself.
          return OracleInternal.Common.ConfigBaseClass.m_commandTimeout;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Reflection returns "set_CommandTimeout", and stripping "set_" gives
            // "CommandTimeout". That string matches OracleTraceFuncName.CommandTimeout.ToString(),
            // which DumpInfo looks for, and it also becomes the key in the general table.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Must run before the field assignment: if a connection is open it throws, and the
            // field keeps its old value.
            HandleSet (null, funcName, funcName, value);
          OracleInternal.Common.ConfigBaseClass.m_commandTimeout = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.CommandTimeout,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  DbNotificationPort
    //-------------------------------------------------------------------------
    public static int DbNotificationPort
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns the field directly; nothing is looked up in the tables.
          return OracleInternal.Common.ConfigBaseClass.m_DBNotificationPort;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Same pattern as CommandTimeout. The derived name "DbNotificationPort" serves both as
            // the propertySetByOcfg key and as the general-table key.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // No range check is made, so any int, including zero or a negative number, is stored
            // as given.
            HandleSet (null, funcName, funcName, value);
          OracleInternal.Common.ConfigBaseClass.m_DBNotificationPort = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.DbNotificationPort,
              ": " + value);
        }
      }
    }

    public static string DbNotificationAddress
    {
      get
      {
        // Reads m_DBNotificationAddress directly; the string stored in the general table is not
        // consulted.
        return OracleInternal.Common.ConfigBaseClass.m_DBNotificationAddress;
      }
      set
      {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod ().Name.Replace ("set_", "");
          // Records "DbNotificationAddress" before the field is written. Null passes through,
          // because checknull is left false.
          HandleSet (null, funcName, funcName, value);
          OracleInternal.Common.ConfigBaseClass.m_DBNotificationAddress = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.DbNotificationAddress,
            ": " + value);
      }
    }
    
    //-------------------------------------------------------------------------
    //  UseClientInitiatedCQN
    //-------------------------------------------------------------------------
    public static bool UseClientInitiatedCQN
    {
      get
      {
        lock (s_syncObj)
        {
          // Read from the typed field; the value is not mirrored into SNOConfig.
          return OracleInternal.Common.ConfigBaseClass.m_bUseClientInitiatedCQN;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // "UseClientInitiatedCQN" is recorded in propertySetByOcfg, but DumpInfo has no line
            // for this key, so the setting is tracked yet never printed.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_bUseClientInitiatedCQN = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.UseClientInitiatedCQN,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  BindByName
    //-------------------------------------------------------------------------
    public static bool BindByName
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_BindByName;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Records "BindByName", the same key DumpInfo checks before printing this flag.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_BindByName = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.BindByName,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  GetDecimalRetainTrailingZeros
    //-------------------------------------------------------------------------
    public static bool GetDecimalRetainTrailingZeros
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_GetDecimalRetainTrailingZeros;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // The recorded name "GetDecimalRetainTrailingZeros" has no matching DumpInfo line, so
            // this setting does not appear in the dump.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_GetDecimalRetainTrailingZeros = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.GetDecimalRetainTrailingZeros,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  FetchSize
    //-------------------------------------------------------------------------
    public static int FetchSize
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_FetchSize;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // No bounds check: zero or negative fetch sizes are stored as given, as with the other
            // integer settings in this group.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_FetchSize = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.FetchSize,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  MaxStatementCacheSize
    //-------------------------------------------------------------------------
    public static int MaxStatementCacheSize
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_MaxStatementCacheSize;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Stored both under "MaxStatementCacheSize" in the general table and in the typed
            // field that the getter reads.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_MaxStatementCacheSize = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.MaxStatementCacheSize,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SelfTuning
    //-------------------------------------------------------------------------
    public static bool SelfTuning
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_SelfTuning;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Records "SelfTuning", which DumpInfo prints through the getter.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_SelfTuning = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SelfTuning,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  StatementCacheSize
    //-------------------------------------------------------------------------
    public static int StatementCacheSize
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_StatementCacheSize;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // Same HandleSet-then-field order. A throw for an open connection leaves
            // m_StatementCacheSize unchanged.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet (null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_StatementCacheSize = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.StatementCacheSize,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  PerformanceCounters
    //-------------------------------------------------------------------------
    public static Int64 PerformanceCounters
    {
      get
      {
        // A 64-bit value read straight from the field.
        return OracleInternal.Common.ConfigBaseClass.m_PerformanceCounters;
      }
      set
      {
         string funcName = System.Reflection.MethodBase.GetCurrentMethod ().Name.Replace ("set_", "");
         // Recorded as "PerformanceCounters"; DumpInfo has no line for this key.
         HandleSet (null, funcName, funcName, value);
         OracleInternal.Common.ConfigBaseClass.m_PerformanceCounters = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.PerformanceCounters,
            ": " + value);
      }
    }

    //-------------------------------------------------------------------------
    //  TnsAdmin
    //-------------------------------------------------------------------------
    public static string TnsAdmin
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns whatever location was last stored, including null.
          return OracleInternal.Common.ConfigBaseClass.m_TnsAdminLocation;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Uses the fixed key "TNS_ADMIN" for both propertySetByOcfg and the general table
          // instead of the reflected property name, which is why DumpInfo checks "TNS_ADMIN".
          string funcName = "TNS_ADMIN";
          HandleSet(null, funcName, funcName, value);
          OracleInternal.Common.ConfigBaseClass.m_TnsAdminLocation = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TnsAdmin,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  LdapAdmin
    //-------------------------------------------------------------------------
    public static string LdapAdmin
    {
      get
      {
        // Reads the field without consulting the general table.
        return OracleInternal.Common.ConfigBaseClass.m_LdapAdminLocation;
      }
      set
      {
          // The reflected name "LdapAdmin" is the key DumpInfo looks for.
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          HandleSet(null, funcName, funcName, value);
          OracleInternal.Common.ConfigBaseClass.m_LdapAdminLocation = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.LdapAdmin,
            ": " + value);
      }
    }

    //-------------------------------------------------------------------------
    //  TokenAuthentication
    //-------------------------------------------------------------------------
    public static OracleTokenAuth TokenAuthentication
    {
      get
      {
        lock (s_syncObj)
        {
          // Comparison ignores case. Any other string, including null, maps to Disabled, since
          // String.Equals returns false when only one side is null. For example, "oauth" gives
          // OAuth, while an unknown word gives Disabled.
          if (String.Equals(SNOConfig.TokenAuthentication, "OCI_TOKEN", StringComparison.OrdinalIgnoreCase))
            return OracleTokenAuth.OciToken;
          else if (String.Equals(SNOConfig.TokenAuthentication, "OAUTH", StringComparison.OrdinalIgnoreCase))
            return OracleTokenAuth.OAuth;
          else
            return OracleTokenAuth.Disabled;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // A fixed name is used here, so propertySetByOcfg records "TOKEN_AUTH" rather than the
          // property name.
          string funcName = "TOKEN_AUTH";
          // The enum value itself, not its string form, goes into the sqlnet table under
          // TOKEN_AUTH; SNOConfig receives the string form below.
          HandleSet(SqlnCP, funcName, "TOKEN_AUTH", value);
          // Disabled, and any enum value outside the two named ones, both become "DISABLED". For
          // example, OAuth is stored as "OAUTH".
          if (value == OracleTokenAuth.OciToken)
            SNOConfig.m_tokenAuth = "OCI_TOKEN";
          else if (value == OracleTokenAuth.OAuth)
            SNOConfig.m_tokenAuth = "OAUTH";
          else
            SNOConfig.m_tokenAuth = "DISABLED";          
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TokenAuthentication,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  TokenLocation
    //-------------------------------------------------------------------------
    public static string TokenLocation
    {
      get
      {
        lock (s_syncObj)
        {
          // Read through SNOConfig rather than the raw table.
          return SNOConfig.TokenLocation;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          string funcName = "TOKEN_LOCATION";
          // The same text goes to the tables under TOKEN_LOCATION and to
          // SNOConfig.m_tokenLocation.
          HandleSet(SqlnCP, funcName, "TOKEN_LOCATION", value);
          SNOConfig.m_tokenLocation = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TokenLocation,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  PasswordAuthentication
    //-------------------------------------------------------------------------
    public static OraclePasswordAuth PasswordAuthentication
    {
      get
      {
        lock (s_syncObj)
        {
          // Only "OCI_TOKEN", in any letter case, selects OciToken; every other stored value, null
          // included, reads back as PasswordVerifier.
          return string.Equals (SNOConfig.PasswordAuthentication, "OCI_TOKEN", StringComparison.OrdinalIgnoreCase)
            ? OraclePasswordAuth.OciToken : OraclePasswordAuth.PasswordVerifier;          
        }
      }
      set
      {
        lock (s_syncObj)
        {
          string funcName = "PASSWORD_AUTH";
          // The enum value is stored in the tables under PASSWORD_AUTH.
          HandleSet(SqlnCP, funcName, "PASSWORD_AUTH", value);
          // A two-way mapping: OciToken becomes "OCI_TOKEN", and any other value becomes
          // "PASSWORD_VERIFIER".
          SNOConfig.m_passwordAuth = (value == OraclePasswordAuth.OciToken)
            ? "OCI_TOKEN" : "PASSWORD_VERIFIER";
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.PasswordAuthentication,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  OciIamUrl
    //-------------------------------------------------------------------------
    public static string OciIamUrl
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.OciIamUrl;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // The fixed name OCI_IAM_URL is both the propertySetByOcfg key and the table key;
          // DumpInfo has no line for it.
          string funcName = "OCI_IAM_URL";
          HandleSet (SqlnCP, funcName, "OCI_IAM_URL", value);
          SNOConfig.m_ociIamUrl = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OciIamUrl,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  OciTenancy
    //-------------------------------------------------------------------------
    public static string OciTenancy
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.OciTenancy;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Stored under OCI_TENANCY in the tables and in SNOConfig.m_ociTenancy. Null is
          // accepted, since checknull is false.
          string funcName = "OCI_TENANCY";
          HandleSet (SqlnCP, funcName, "OCI_TENANCY", value);
          SNOConfig.m_ociTenancy = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OciTenancy,
              ": " + value);
        }
      }
    }
    
    //-------------------------------------------------------------------------
    //  OciCompartment
    //-------------------------------------------------------------------------
    public static string OciCompartment
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.OciCompartment;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Same pattern, with the key OCI_COMPARTMENT.
          string funcName = "OCI_COMPARTMENT";
          HandleSet(SqlnCP, funcName, "OCI_COMPARTMENT", value);
          SNOConfig.m_ociCompartment = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OciCompartment,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  OciDatabase
    //-------------------------------------------------------------------------
    public static string OciDatabase
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.OciDatabase;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Same pattern, with the key OCI_DATABASE; the getter reads back through SNOConfig.
          string funcName = "OCI_DATABASE";
          HandleSet(SqlnCP, funcName, "OCI_DATABASE", value);
          SNOConfig.m_ociDatabase = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OciDatabase,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  ServiceRelocationConnectionTimeout
    //-------------------------------------------------------------------------
    public static string ServiceRelocationConnectionTimeout
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns the text as it was set, not the parsed offset or flags.
          return OracleInternal.Common.ConfigBaseClass.m_serviceRelocationTimeout;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            // The reflected name "ServiceRelocationConnectionTimeout" is also the DumpInfo key.
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet(null, funcName, funcName, value);
            // Parsing runs after HandleSet. If ProcessSRCT throws, the text is already recorded in
            // propertySetByOcfg and in the general table, but m_serviceRelocationTimeout below is
            // not updated.
            ProcessSRCT(value);

            // Stored only after parsing succeeds, so the getter keeps the previous text when a
            // value is rejected.
            OracleInternal.Common.ConfigBaseClass.m_serviceRelocationTimeout = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.ServiceRelocationConnectionTimeout,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  ChunkMigrationConnectionTimeout
    //-------------------------------------------------------------------------
    public static string ChunkMigrationConnectionTimeout
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_chunkMigrationTimeout;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            HandleSet(null, funcName, funcName, value);
            // Same order as above: a value that ProcessCMCT rejects has still been recorded by
            // HandleSet, yet it never reaches m_chunkMigrationTimeout.
            ProcessCMCT(value);

            // The raw text is kept for the getter and DumpInfo; the parsed parts live in the
            // ConfigBaseClass fields.
            OracleInternal.Common.ConfigBaseClass.m_chunkMigrationTimeout = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.ChunkMigrationConnectionTimeout,
              ": " + value);
        }
      }
    }

    /// <summary>
    /// The trace settings don't go through HandleSet. They can therefore change while connections
    /// are open, and they are never written to the general table.
    /// </summary>
    public static string TraceFileLocation
    {
      get
      {
        lock (s_syncObj)
        {
          // Once tracing has started, the active path is m_singleTraceFileLocation; before that,
          // m_traceFileLocation is returned. The setter below writes both fields.
          return (TracingState.s_bTracingStarted ? ConfigBaseClass.m_singleTraceFileLocation : ConfigBaseClass.m_traceFileLocation);
        }
      }
      set
      {
        string valueToTrace = null;
        // This "trying to change" record is written unconditionally, outside the lock and before
        // the comparison.
        Trace.Write(OracleTraceLevel.Public,
                OracleTraceTag.Config,
                OracleTraceClassName.OracleConfiguration,
                OracleTraceFuncName.TraceFileLocation, " trying to change from " + ConfigBaseClass.m_traceFileLocation + " to " + value);

        lock (s_syncObj)
        {
          // Assigning the current value again is ignored: no propertySetByOcfg entry is made and
          // no second trace record is written.
          if (value != ConfigBaseClass.m_traceFileLocation)
          {
            // The path itself is stored as the value rather than true; DumpInfo only tests the
            // key.
            propertySetByOcfg[OracleTraceFuncName.TraceFileLocation.ToString()] = value;
            ConfigBaseClass.m_traceFileLocation = value;
            ConfigBaseClass.m_singleTraceFileLocation = value;
            valueToTrace = ": " + value;
          }
        }
        if ((null != valueToTrace) && (ProviderConfig.m_bTraceLevelPublic))
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceFileLocation,
              valueToTrace);
      }
    }

    //-------------------------------------------------------------------------
    // TraceLevel
    //-------------------------------------------------------------------------
    public static int TraceLevel
    {
      get
      {
        lock (s_syncObj)
        {
          // The getter clears the top four bits of the stored level, while the setter compares and
          // stores the unmasked number. For example, a stored 0x10000001 reads back as 1.
          return (ConfigBaseClass.m_TraceLevel & 0x0fffffff);
        }
      }
      set
      {
        string valueToTrace = null;
        Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceLevel, "trying to change from " + ConfigBaseClass.m_TraceLevel + " to " + value);

        lock (s_syncObj)
        {
          // The comparison uses the raw field, so assigning the masked number returned by the
          // getter counts as a change whenever any of the top bits were set.
          if (value != (ConfigBaseClass.m_TraceLevel))
          {
            propertySetByOcfg[OracleTraceFuncName.TraceLevel.ToString()] = value;
            valueToTrace = ": " + value;
            ConfigBaseClass.m_TraceLevel = value;
            // Trace.Init runs only for positive levels; setting 0 or a negative level just stores
            // the number. For example, 16 triggers Init, while 0 does not.
            if (value > 0)
              Trace.Init();
          }
        }
        // Unlike the other trace setters, this record is written whether or not
        // m_bTraceLevelPublic is set.
        if (valueToTrace !=  null)
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceLevel,
              valueToTrace); 
       }
    }

    //-------------------------------------------------------------------------
    //        TraceOption
    //-------------------------------------------------------------------------
    public static int TraceOption
    {
      get
      {
        lock (s_syncObj)
        {
          return (ConfigBaseClass.m_TraceOption);
        }
      }
      set
      {
        string valueToTrace = null;

        // This first record is guarded by the public trace flag, unlike the matching record in
        // TraceLevel.
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceOption, "trying to change from " + ConfigBaseClass.m_TraceOption + " to " + value);

        lock (s_syncObj)
        {
          // Setting the current value again changes nothing and writes no second record.
          if (value != ConfigBaseClass.m_TraceOption )
          {
            // The option number is stored as the value; DumpInfo prints it through the getter.
            propertySetByOcfg[OracleTraceFuncName.TraceOption.ToString()] = value;
            ConfigBaseClass.m_TraceOption = value;
            valueToTrace = " " + ConfigBaseClass.m_TraceOption;
          }
        }
        if ((null != valueToTrace) && (ProviderConfig.m_bTraceLevelPublic))
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceOption, valueToTrace );
      }
    }

    //-------------------------------------------------------------------------
    //      TraceFileMaxSize
    //-------------------------------------------------------------------------
    public static int TraceFileMaxSize
    {
      get
      {
        lock (s_syncObj)
        {
          // The field holds bytes, and the getter converts back to whole megabytes by integer
          // division. For example, 104857600 bytes reads as 100.
          return ((int)(ConfigBaseClass.m_TraceFileMaxSize / (1024*1024)));
        }
      }
      set
      {
        string valueToTrace = null;

        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceFileMaxSize, " trying to change from " + ConfigBaseClass.m_TraceFileMaxSize + " to : " +  value);

        lock (s_syncObj)
        {
          if (value != (ConfigBaseClass.m_TraceFileMaxSize))
          {
            // Records the caller's number before the clamp below. DumpInfo reads the getter, so it
            // shows the clamped size.
            propertySetByOcfg[OracleTraceFuncName.TraceFileMaxSize.ToString()] = value;
            // A zero or negative size falls back to 100. For example, -5 becomes 100, which is
            // stored as 104857600 bytes.
            if (value <= 0) 
              value = 100;
            // Multiplying by long literals keeps the product in 64 bits, so large megabyte counts
            // don't overflow int. For example, 25 becomes 26214400, and 4096 becomes 4294967296.
            ConfigBaseClass.m_TraceFileMaxSize = (value * 1024L * 1024L);
            valueToTrace = ": " + value;
          }
        }
        // The record shows the clamped megabyte value, such as 100 when 0 was passed.
        if ((null != valueToTrace) && (ProviderConfig.m_bTraceLevelPublic))
          Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TraceFileMaxSize,
              valueToTrace); 
      }
    }

    //-------------------------------------------------------------------------
    //  HAEvents
    //-------------------------------------------------------------------------
    public static bool HAEvents
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_haEvents;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Recorded as "HAEvents", which DumpInfo prints. The flag goes to the general table
            // and to m_haEvents.
            HandleSet(null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_haEvents = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.HAEvents,
              ": " + value);
        }
      }
    }
    
    //-------------------------------------------------------------------------
    //  LoadBalancing
    //-------------------------------------------------------------------------
    public static bool LoadBalancing
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_loadBalancing;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Same pattern for "LoadBalancing"; the getter reads m_loadBalancing.
            HandleSet(null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_loadBalancing = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.LoadBalancing,
              ": " + value);
        }
      }
    }
    
    //-------------------------------------------------------------------------
    //  DrcpConnectionClass
    //-------------------------------------------------------------------------
    public static string DrcpConnectionClass
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_connectionClass;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Null or empty class names are accepted here, because checknull is false.
            HandleSet(null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_connectionClass = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.DrcpConnectionClass,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //     DatabaseEditionName
    //-------------------------------------------------------------------------
    public static string DatabaseEditionName
    {
      get
      {
        lock (s_syncObj)
        {
          return OracleInternal.Common.ConfigBaseClass.m_appEdition;
        }
      }
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Stored under "DatabaseEditionName" and in m_appEdition, which the getter returns.
            HandleSet(null, funcName, funcName, value);
            OracleInternal.Common.ConfigBaseClass.m_appEdition = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.DatabaseEditionName,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SSLServerDNMatch
    //-------------------------------------------------------------------------
    public static bool SSLServerDNMatch
    {
      get
      {
        lock(s_syncObj)
        {
          // Read back through SNOConfig, not from the table.
          return SNOConfig.SSLServerDNMatch;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Recorded in propertySetByOcfg under the reflected name "SSLServerDNMatch", but the
          // table key is "ssl_server_dn_match". That is the key DumpInfo looks for in
          // m_configParameters before printing.
          HandleSet(SqlnCP,funcName,"ssl_server_dn_match", value);
          // SNOConfig receives the typed value in addition to the table entry.
          SNOConfig.SSLServerDNMatch = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SSLServerDNMatch,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SSLVersion
    //-------------------------------------------------------------------------
    public static string SSLVersion
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.SSLVersion;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Table key "ssl_version". The version string is passed on unchecked, and null is
            // allowed.
            HandleSet (SqlnCP, funcName, "ssl_version", value);
            SNOConfig.SSLVersion = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SSLVersion,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SqlNetAuthenticationServices
    //-------------------------------------------------------------------------

    public static string SqlNetAuthenticationServices
    {
      get
      {
        lock (s_syncObj)
        {
          string sVal = string.Empty;
          // Reads the raw table entry. A missing key or a null value gives string.Empty, while a
          // non-string value gives null through the as cast.
          if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.authentication_services"))
          {
            Object o = ConfigBaseClass.m_configParameters["sqlnet.authentication_services"];
            if (o!=null)
            {
              sVal = o as string;
            }
          }
          return sVal;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod ().Name.Replace ("set_", "");
          // With checknull, null or "" throws ArgumentException. The value goes only into the
          // sqlnet and general tables; SNOConfig gets no direct assignment, only the flag reset
          // below.
          HandleSet(SqlnCP, funcName, "sqlnet.authentication_services", value, true);
          // Reset only after HandleSet succeeds, so a rejected value leaves the flag as it was.
          SNOConfig.m_bSqlNetAuthenticationServices_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetAuthenticationServices,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SqlNetEncryptionTypesClient
    //-------------------------------------------------------------------------
    public static string SqlNetEncryptionTypesClient
    {
      get
      {
        lock (s_syncObj)
        {
          string sVal = string.Empty;
          // Same lookup as SqlNetAuthenticationServices, under the key
          // sqlnet.encryption_types_client.
          if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.encryption_types_client"))
          {
            Object o = ConfigBaseClass.m_configParameters["sqlnet.encryption_types_client"];
            if (o!=null)
            {
              sVal = o as string;
            }
          }
          return sVal;
        }
      }
        
      set
      {
        lock (s_syncObj)
        {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod ().Name.Replace("set_", "");
          // Must not be empty: checknull makes null or "" throw before anything is recorded.
          HandleSet(SqlnCP, funcName, "sqlnet.encryption_types_client", value, true);
          // As with the other list-style sqlnet settings, SNOConfig only has its accessed flag
          // cleared; the value itself sits in the table.
          SNOConfig.m_bSqlNetEncryptionTypesClient_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetEncryptionTypesClient,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SqlNetEncryptionClient
    //-------------------------------------------------------------------------
    public static string SqlNetEncryptionClient
    {
      get
      {
        lock (s_syncObj)
        {
          // Unlike the types-list getter above, this one reads through SNOConfig rather than the
          // raw table.
          return SNOConfig.SqlNetEncryptionClient;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // No checknull here, so null and "" pass through to the tables and to SNOConfig.
            HandleSet(SqlnCP, funcName, "sqlnet.encryption_client", value);
          SNOConfig.SqlNetEncryptionClient = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetEncryptionClient,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SqlNetCryptoChecksumTypesClient
    //-------------------------------------------------------------------------
    public static string SqlNetCryptoChecksumTypesClient
    {
      get
      {
        lock (s_syncObj)
        {
          string sVal = string.Empty;
          // Missing or null entries read as string.Empty.
          if (ConfigBaseClass.m_configParameters.ContainsKey("sqlnet.crypto_checksum_types_client"))
          {
            Object o = ConfigBaseClass.m_configParameters["sqlnet.crypto_checksum_types_client"];
            if (o!=null)
            {
              sVal = o as string;
            }
          }
          return sVal;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
          string funcName =System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Key sqlnet.crypto_checksum_types_client; empty input is rejected by checknull.
          HandleSet(SqlnCP, funcName , "sqlnet.crypto_checksum_types_client", value, true);
          SNOConfig.m_bSqlNetCryptoChecksumTypesClient_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetCryptoChecksumTypesClient,
              ": " + value);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  SqlNetCryptoChecksumClient
    //-------------------------------------------------------------------------
    public static string SqlNetCryptoChecksumClient
    {
      get
      {
        lock (s_syncObj)
        {
          // Read through SNOConfig, paired with a direct SNOConfig assignment in the setter.
          return SNOConfig.SqlNetCryptoChecksumClient;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Table key sqlnet.crypto_checksum_client; null is allowed.
            HandleSet (SqlnCP, funcName, "sqlnet.crypto_checksum_client", value);
            SNOConfig.SqlNetCryptoChecksumClient = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetCryptoChecksumClient,
              ": " + value);
        }
      }
    }

    /// <summary>
    /// Indicates if weak ciphers (e.g. DES variants, RC4_40 and MD5) are allowed for connections.
    /// </summary>
    public static bool SqlNetAllowWeakCrypto
    {
      get
      {
        lock (s_syncObj)
        {
          return SNOConfig.SqlnetAllowWeakCrypto;
        }
      }

      set
      {
        // The fixed name "sqlnet.allow_weak_crypto" serves as both the propertySetByOcfg key and
        // the table key. DumpInfo has no line for it.
        string funcName = "sqlnet.allow_weak_crypto";
        // HandleSet still applies the open-connection guard, even though this setter takes no lock
        // of its own.
        HandleSet(SqlnCP, funcName, "sqlnet.allow_weak_crypto", value);
        SNOConfig.SqlnetAllowWeakCrypto = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.SqlNetCryptoChecksumClient,
            ": " + value);
      }
    }

    
    public static bool SqlNetWalletOverride
    {
      get
      {
        lock (s_syncObj)
        {
          // Read from SNOConfig.WalletOverride, which the setter assigns directly.
          return SNOConfig.WalletOverride;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Table key sqlnet.wallet_override. The bool is boxed into the table and also assigned
            // to SNOConfig.
            HandleSet(SqlnCP, funcName, "sqlnet.wallet_override", value);
          SNOConfig.WalletOverride = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetWalletOverride,
              ": " + value);
        }
      }
    }
   
    public static string NamesDirectoryPath
    {
      get
      {
        lock (s_syncObj)
        {
          string sVal = string.Empty;
          // Reads the raw table entry: a missing key gives string.Empty.
          if (ConfigBaseClass.m_configParameters.ContainsKey("names.directory_path"))
          {
            Object o = ConfigBaseClass.m_configParameters["names.directory_path"];
            if (o!=null)
            {
              sVal = o as string;
            }
          }
          return sVal;

        }
      }

      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Empty paths are rejected by checknull before any state changes.
            HandleSet(SqlnCP, funcName, "names.directory_path", value, true);
          // This order matters: the flag is reset before SNOConfig.NamesDirectoryPath is read on
          // the next line.
          SNOConfig.m_bNamesDirectoryPath_accessed = false;
          // Passes the path, as SNOConfig now reports it, to AddressResolution.SetNewNDP, so the
          // new value takes effect during this assignment.
          OracleInternal.Network.AddressResolution.SetNewNDP(SNOConfig.NamesDirectoryPath);
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.NamesDirectoryPath,
              ": " + value);
        }
      }
    }

    public static bool NamesLdapAuthenticateBind
    {
      get
      {
        // Read through SNOConfig.
        return SNOConfig.NamesLdapAuthenticateBind;
      }
      set
      {
        string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
        // Table key names.ldap_authenticate_bind, while the propertySetByOcfg key
        // "NamesLdapAuthenticateBind" matches the DumpInfo check.
        HandleSet(SqlnCP, funcName,"names.ldap_authenticate_bind", value);
        SNOConfig.NamesLdapAuthenticateBind= value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.NamesLdapAuthenticateBind,
            ": " + value);

      }
    }

    public static string NamesLdapAuthenticateBindMethod
    {
      get
      {
        return SNOConfig.NamesLdapAuthenticateBindMethod;
      }
      set
      {
        // Uses the parameter key itself as the property name, so both propertySetByOcfg and the
        // table use names.ldap_authenticate_bind_method.
        string funcName = "names.ldap_authenticate_bind_method";
        HandleSet(SqlnCP, funcName, "names.ldap_authenticate_bind_method", value);
        SNOConfig.NamesLdapAuthenticateBindMethod = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.NamesLdapAuthenticateBindMethod,
            ": " + value);

      }
    }

    
    public static int NamesLdapConnTimeout
    {
      get
      {
        // Returns SNOConfig.LDAPCTimeout, the same field the setter assigns.
        return SNOConfig.LDAPCTimeout;
      }
      set
      {
        string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace ("set_", "");
        // Table key names.ldap_conn_timeout; no range check is made on the int.
        HandleSet(SqlnCP, funcName ,"names.ldap_conn_timeout", value);
        SNOConfig.LDAPCTimeout = value;
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.NamesLdapConnTimeout,
            ": " + value);
      }
    }

    public static string WalletLocation
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns the field, not the table entry stored under wallet_location.
          return s_walletLocation;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // HandleSet first, so an open connection stops the change before s_walletLocation is
            // touched.
            HandleSet(SqlnCP, funcName, "wallet_location", value);
          // This field is what the getter and DumpInfo report.
          s_walletLocation = value;
          // Cleared after both stores are updated.
          SNOConfig.m_walletLocation_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.WalletLocation,
              ": " + value);
        }
      }
    }

    public static int TcpConnectTimeout
    {
      get
      {
        lock (s_syncObj)
        {
          // Parsed from the string that SNOConfig keeps. A non-numeric or null string makes
          // Int32.Parse throw from this getter. For example, setting 60 stores "60" and reads back
          // as 60.
          return Int32.Parse(SNOConfig.TCPCTimeOut);
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // The table keeps the int itself under tcp.connect_timeout.
            HandleSet(SqlnCP, funcName, "tcp.connect_timeout", value);
          // SNOConfig holds the timeout as text, so the int is converted here and parsed back by
          // the getter.
          SNOConfig.TCPCTimeOut = value.ToString();
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TcpConnectTimeout,
              ": " + value);
        }
      }
    }
    
    public static bool DisableOOB
    {
      get
      {
        lock (s_syncObj)
        {
          // Read from SNOConfig.DisableOOB, which the setter assigns.
          return SNOConfig.DisableOOB;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Table key disable_oob.
            HandleSet(SqlnCP, funcName, "disable_oob", value);
          SNOConfig.DisableOOB = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.DisableOOB,
              ": " + value);
        }
      }
    }

    public static bool TcpNoDelay
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns SNOConfig.NoDelay.
          return SNOConfig.NoDelay;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Stored in the tables under tcp.nodelay and in SNOConfig.NoDelay.
            HandleSet(SqlnCP, funcName, "tcp.nodelay", value);
          SNOConfig.NoDelay = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.TcpNoDelay,
              ": " + value);
        }
      }
    }

    public static int SendBufferSize
    {
      get
      {
        lock (s_syncObj)
        {
          // Read from SNOConfig.SendBufSize.
          return SNOConfig.SendBufSize;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Table key send_buf_size; zero or negative sizes are not rejected here.
          HandleSet(SqlnCP, funcName, "send_buf_size", value);
          SNOConfig.SendBufSize = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SendBufferSize,
              ": " + value);
        }
      }
    }

    public static int ReceiveBufferSize
    {
      get
      {
        lock (s_syncObj)
        {
          // Read from SNOConfig.RecvBufSize.
          return SNOConfig.RecvBufSize;
        }
      }
      
      set
      {
        lock (s_syncObj)
        {
            string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
            // Table key recv_buf_size; the value also goes to SNOConfig.RecvBufSize.
            HandleSet(SqlnCP, funcName, "recv_buf_size", value);
          SNOConfig.RecvBufSize = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.ReceiveBufferSize,
              ": " + value);
        }
      }
    }

    public static string DirectoryServerType
    {
      get
      {
        // Direct LDAP-table read. The Hashtable indexer returns null for an absent key, so the
        // result is null until the key has been set.
        return (string)ConfigBaseClass.m_LDAPconfigParameters[DIRECTORY_SERVER_TYPE];
      }
      
      set
      {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // The LDAP table entry written by HandleSet is the only store: there is no field or
          // SNOConfig update, and the getter reads the same entry back.
          HandleSet(LdapCP, funcName, DIRECTORY_SERVER_TYPE, value);

        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.DirectoryType,
            ": " + value);
      }
    }

    public static string DefaultAdminContext
    {
      get
      {
        // Null when DEFAULT_ADMIN_CONTEXT has never been stored in the LDAP table.
        return (string)ConfigBaseClass.m_LDAPconfigParameters[DEFAULT_ADMIN_CONTEXT];
      }
      
      set
      {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Written to LdapCP and the general table under DEFAULT_ADMIN_CONTEXT.
          HandleSet(LdapCP, funcName, DEFAULT_ADMIN_CONTEXT , value);
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public,
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.DefaultAdminContext,
            ": " + value);
      }
    }

    public static string DirectoryServers
    {
      get
      {
        // Reads DIRECTORY_SERVERS from the LDAP table as a single string.
        return (string)ConfigBaseClass.m_LDAPconfigParameters[DIRECTORY_SERVERS];
      }
      
      set
      {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // The server list is stored exactly as given; no parsing happens here.
          HandleSet(LdapCP, funcName, DIRECTORY_SERVERS, value);
        if (ProviderConfig.m_bTraceLevelPublic)
          Trace.Write(OracleTraceLevel.Public, 
            OracleTraceTag.Config,
            OracleTraceClassName.OracleConfiguration,
            OracleTraceFuncName.DirectoryServers,
            ": " + value);
      }
    }

    //-------------------------------------------------------------------------
    //  OnsConfigFile
    //-------------------------------------------------------------------------
    
    public static string OnsConfigFile
    {
      get
      {
        lock (s_syncObj)
        {
          return ConfigBaseClass.m_ONSConfigFile;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // The same guard HandleSet applies, repeated because this setter doesn't call HandleSet.
          // As a result, the value never enters the general table.
          if (OracleConnection.m_bAtLeastOneConOpen)
          {
            throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CANNOT_MODIFY_ORACONFIG));
          }

          // The key is "OnsConfigFile", which matches DumpInfo; Add is guarded because
          // Hashtable.Add throws on a duplicate key.
          if (!propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsConfigFile.ToString()))
          {
            propertySetByOcfg.Add(OracleTraceFuncName.OnsConfigFile.ToString(), true);
          }
          
          // Assigned before the node list is derived, so the check below sees the new file name.
          ConfigBaseClass.m_ONSConfigFile = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OnsConfigFile,
              ": " + value);

          // The node list is derived here and again in the OnsMode setter, so whichever of the two
          // is assigned last decides. The file is parsed only in remote mode with a non-blank file
          // name.
          if (ConfigBaseClass.m_ONSMode == OnsConfigMode.remote && !String.IsNullOrWhiteSpace(ConfigBaseClass.m_ONSConfigFile))
          {
            // Reads the file now, while holding the lock. A missing file throws
            // FileNotFoundException after m_ONSConfigFile and the propertySetByOcfg entry have
            // already been updated. A file with no matching name line yields null.
            ConfigBaseClass.m_nodeListFromConfFile = GetPropertyFromONSConfig(ConfigBaseClass.m_ONSConfigFile, ConfigInfo.ONSNodes);
            if (ProviderConfig.m_bTraceLevelPublic)
              Trace.Write(OracleTraceLevel.Public,
                OracleTraceTag.Config,
                OracleTraceClassName.OracleConfiguration,
                OracleTraceFuncName.OnsConfigFile,
                "m_nodeListFromConfFile : " + ConfigBaseClass.m_nodeListFromConfFile);
          }
          else
          {
            // Any other combination clears the list, for example any mode other than remote, or a
            // null or whitespace-only file name.
            ConfigBaseClass.m_nodeListFromConfFile = null;
            if (ProviderConfig.m_bTraceLevelPublic)
              Trace.Write(OracleTraceLevel.Public,
                OracleTraceTag.Config,
                OracleTraceClassName.OracleConfiguration,
                OracleTraceFuncName.OnsConfigFile,
                "m_nodeListFromConfFile : null");
          }

        }
      }
    }

    //-------------------------------------------------------------------------
    //  OnsMode
    //-------------------------------------------------------------------------
    public static OnsConfigMode OnsMode
    {
      get
      {
        lock (s_syncObj)
        {
          return ConfigBaseClass.m_ONSMode;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Same guard as in OnsConfigFile, since this setter bypasses HandleSet too.
          if (OracleConnection.m_bAtLeastOneConOpen)
          {
            throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CANNOT_MODIFY_ORACONFIG));
          }

          if (!propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsMode.ToString()))
          {
            propertySetByOcfg.Add(OracleTraceFuncName.OnsMode.ToString(), true);
          }
          
          // Stored before the check below, so the new mode decides whether the file is read.
          ConfigBaseClass.m_ONSMode = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OnsMode,
              ": " + value);

          // Mirrors the file setter. For example, setting OnsConfigFile while the mode is not yet
          // remote leaves the list null; setting OnsMode to remote afterwards then reads the file.
          if (ConfigBaseClass.m_ONSMode == OnsConfigMode.remote && !String.IsNullOrWhiteSpace(ConfigBaseClass.m_ONSConfigFile))
          {
            ConfigBaseClass.m_nodeListFromConfFile = GetPropertyFromONSConfig(ConfigBaseClass.m_ONSConfigFile, ConfigInfo.ONSNodes);
            if (ProviderConfig.m_bTraceLevelPublic)
              Trace.Write(OracleTraceLevel.Public,
                OracleTraceTag.Config,
                OracleTraceClassName.OracleConfiguration,
                OracleTraceFuncName.OnsMode,
                "m_nodeListFromConfFile : " + ConfigBaseClass.m_nodeListFromConfFile);
          }
          else
          {
            // Leaving remote mode discards a node list that was read earlier.
            ConfigBaseClass.m_nodeListFromConfFile = null;
            if (ProviderConfig.m_bTraceLevelPublic)
              Trace.Write(OracleTraceLevel.Public,
                OracleTraceTag.Config,
                OracleTraceClassName.OracleConfiguration,
                OracleTraceFuncName.OnsMode,
                "m_nodeListFromConfFile : null");
          }
        }
      }
    }

    //-------------------------------------------------------------------------
    // OnsProtocol
    //-------------------------------------------------------------------------

    public static string OnsProtocol
    {
      get
      {
        lock (s_syncObj)
        {
          return ConfigBaseClass.m_ONSProtocol;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Guard repeated here, because the protocol is stored without HandleSet.
          if (OracleConnection.m_bAtLeastOneConOpen)
          {
            throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CANNOT_MODIFY_ORACONFIG));
          }

          if (!propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsProtocol.ToString()))
          {
            propertySetByOcfg.Add(OracleTraceFuncName.OnsProtocol.ToString(), true);
          }
          
          // Stored only in the typed field: no parsing and no table write.
          ConfigBaseClass.m_ONSProtocol = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OnsProtocol,
              "OnsProtocol : " + ConfigBaseClass.m_ONSProtocol);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  OnsWalletLocation
    //-------------------------------------------------------------------------
    
    public static string OnsWalletLocation
    {
      get
      {
        lock (s_syncObj)
        {
          return ConfigBaseClass.m_ONSWalletLocation;
        }
      }
      set
      {
        lock (s_syncObj)
        {
          // Guard repeated for the same reason as the other ONS setters.
          if (OracleConnection.m_bAtLeastOneConOpen)
          {
            throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CANNOT_MODIFY_ORACONFIG));
          }

          if (!propertySetByOcfg.ContainsKey(OracleTraceFuncName.OnsWalletLocation.ToString()))
          {
            propertySetByOcfg.Add(OracleTraceFuncName.OnsWalletLocation.ToString(), true);
          }
          
          // Kept only in m_ONSWalletLocation; it is independent of WalletLocation and
          // s_walletLocation.
          ConfigBaseClass.m_ONSWalletLocation = value;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public,
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.OnsWalletLocation,
              "OnsWalletLocation : " + ConfigBaseClass.m_ONSWalletLocation);
        }
      }
    }

    //-------------------------------------------------------------------------
    //  OracleOnsServers
    //-------------------------------------------------------------------------
    public static OracleOnsServerCollection OracleOnsServers
    {
      get
      {
        lock (s_syncObj)
        {
          // Returns the shared collection; changes made to it happen outside this lock.
          return s_onsServers;
        }
      }
    }

    //-------------------------------------------------------------------------
    // GetPropertyFromONSConfig
    //-------------------------------------------------------------------------
    
    internal static string GetPropertyFromONSConfig(string ONSConfigFile, string onsConfigProperty)
    {
      // Scans the whole file and returns the value from the last name line whose names include
      // onsConfigProperty. Only the file's names are lowercased before comparing, so the argument
      // must already be lowercase to match. Returns null when no line matches.
      lock (s_syncObj)
      {
        string retVal = null;
        // A file that does not exist throws FileNotFoundException, with a resource message naming
        // the path; the ONS setters let it propagate.
        if (File.Exists(ONSConfigFile))
        {
          using (StreamReader sr = new StreamReader(ONSConfigFile))
          {
            String left;
            string[] names = GetName(sr, out left);
            // Stops when GetName reaches end of file (null) or finds a line such as "= x" whose
            // left side holds no names (an empty array). Lines after such a line are not scanned.
            while (names != null && names.Length > 0)
            {
              // Called for every name line, matched or not, because it also moves the reader past
              // that value's continuation lines. Without it, the next GetName would start inside a
              // multi-line value.
              string val = GetValue(sr, left);
              foreach (var propName in names)
              {
                // For example, the line "Nodes=host1:6200" matches when onsConfigProperty is
                // "nodes", because of the lowercasing.
                if (propName.ToLowerInvariant() == onsConfigProperty)
                {
                  // Later matches overwrite earlier ones, so the last occurrence in the file wins.
                  retVal = val;
                }
              }
              names = GetName(sr, out left);
            }
            // Returning from inside the using block still disposes the reader after the value is
            // chosen.
            return retVal;
          }
        }
        else
        {
          throw new FileNotFoundException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.ONS_FILE_NOT_EXIST, "Config File", ONSConfigFile));
        }
      }
    }

    // Reads in lines in the file until it finds a valid name line
    private static string[] GetName(StreamReader strmRdr, out string leftover)
    {
      // Blank lines and lines without '=' are skipped. If the stream ends without finding a '=',
      // the method returns null and sets leftover to an empty string.
      lock (s_syncObj)
      {
        string[] s = null;
        int pos = -1;
        leftover = "";

        // pos starts at -1, so the loop runs until a line with '=' is found or the stream ends.
        while (pos == -1 && !strmRdr.EndOfStream)
        {
          string current = strmRdr.ReadLine().Trim();

          // Only lines whose first non-blank character is '#' count as comments here; a '#' later
          // in the line stays part of the names or of the leftover text.
          if (current.Length > 0 && current[0] == '#')
            continue;

          // Only the first '=' splits the line.
          pos = current.IndexOf('=');
          if (pos != -1)
          {
            // For example, "nodes, remotenodes = (x)" gives ["nodes", "remotenodes"] with leftover
            // " (x)". Empty pieces, such as those from ",,", are dropped.
            s = current.Substring(0, pos).Split(',')
              .Select(h => h.Trim()).Where(h => h != String.Empty).ToArray();
            // Everything after the first '=' goes to GetValue, including any further '='
            // characters.
            leftover = current.Substring(pos + 1);
          }
        }

        return s;
      }
    }

    // This grabs the value after the name line, checking continuations and parenthesis
    // It will return null if a parse error occurs
    private static string GetValue(StreamReader strmRdr, string leftover)
    {
      // Returns either one trimmed value from a single line or, when the value starts with '(',
      // the concatenation of lines up to where the parentheses balance. A value with trailing junk
      // after the closing paren returns null, and any exception is swallowed so that the text
      // gathered so far is returned.
      lock (s_syncObj)
      {
        var quoteToken = false;
        var value = "";
        string current = "";
        var parenCount = 0;
        var commentChar = -1;
        try
        {
          // The text left over on the name line is tried first.
          current = leftover.Trim();

          // When nothing usable follows '=', the value comes from the next line that is neither
          // empty nor starts with '#'.
          while ((current.Length == 0 || current[0] == '#') && !strmRdr.EndOfStream)
          {
            current = strmRdr.ReadLine().Trim();
          }

          // Everything from the first '#' is dropped. For example, "host1:6200 # main" becomes
          // "host1:6200".
          if (current.Contains('#'))
          {
            commentChar = current.IndexOf('#');
            if (commentChar != -1)
            {
              current = current.Substring(0, commentChar);
              current.Trim();
            }
          }

          // A value that does not start with '(' is complete after one line, for example "remote"
          // or "host1:6200,host2:6200".
          if (!(current.Length > 0 && current[0] == '('))
            return current.Trim();

          // From here, each pass handles one line of a parenthesised value.
          do
          {
            if (current.Length > 0 && current[0] != '#')
            {
              // Reset at the start of every line, so a backslash that ended the previous line only
              // feeds the continuation check below and does not skip the first character of this
              // line.
              quoteToken = false;
              int i;
              for (i = 0; i < current.Length; i++)
              {
                // ignore escaped chars
                if (quoteToken)
                {
                  quoteToken = false;
                  continue;
                }

                char curChar = current[i];

                // Depth tracking: each '(' adds one and each ')' subtracts one, so "(a=(b))" rises
                // to 2 and returns to 0 at the last ')'. A '#' cuts the rest of the line, and
                // stepping i back before the loop's increment ends the scan at the new length.
                if (curChar == '(') parenCount++;
                else if (curChar == ')') parenCount--;
                else if (curChar == '#') current = current.Remove(i--);
                else if (curChar == '\\')
                {
                  // if end of line remove backslash and set quotetoken to true
                  if (i + 1 == current.Length)
                  {
                    // The trailing backslash is removed, and stepping i back makes the loop's
                    // increment land on the new end, which stops the scan.
                    current = current.Remove(i--, 1);
                    quoteToken = true;
                  }
                  // remove backslash if inside another quotetoken or before a escapable char
                  else if (ConfigBaseClass.m_parens.Contains(current[i + 1])) current = current.Remove(i--, 1);
                  else quoteToken = true;
                }

                // check for improper inputs of chars after last paren is closed
                if (parenCount == 0 && i + 1 != current.Length)
                {
                  // After the depth returns to zero, only a comment or a ')' may follow on the
                  // same line; anything else makes the whole value null. For example, "(a) b"
                  // gives null, while "(a) # note" gives "(a)".
                  var rest = current.Substring(i + 1, current.Length - (i + 1)).Trim();
                  if (!String.IsNullOrEmpty(rest) && rest[0] != '#' && rest[0] != ')')
                    return null;
                  // The rest of the line is cut off, so the loop ends at the closing paren.
                  current = current.Remove(i + 1);
                }
              }
              // After the loop, i equals the line's current length, so the whole processed line is
              // appended. Lines are joined with no separator; for example, "(a=" followed by
              // "(b))" becomes "(a=(b))".
              value += current.Substring(0, i);
            }

            // reached closing parenCount, continue to read values
            if (parenCount == 0) break;

            /* check if the next char is a valid token that signals for a 
               continuation or if a quote token is unclosed*/
            int chk;
            // Peek looks at the first raw character of the next line, before any trimming, so
            // leading whitespace is what gets tested against m_allowedCont.
            if ((chk = strmRdr.Peek()) == -1) break;
            // Reading continues only if that character is in m_allowedCont, or is a ')' that
            // closes the outermost open paren (&& binds tighter than ||), or a trailing backslash
            // asked for a continuation. Otherwise the value ends unbalanced and is returned as
            // gathered.
            if (!(ConfigBaseClass.m_allowedCont.Contains((char)chk) || (char)chk == ')' && parenCount == 1 || quoteToken) || strmRdr.EndOfStream) break;

            // The loop condition Length >= 0 always holds, so the loop ends only through the
            // breaks and the early return.
            current = strmRdr.ReadLine().Trim();
          } while (current.Length >= 0);
        }
        catch (Exception) {}

        // Also reached after a caught exception, in which case the partial text is returned.
        return value;
      }
    }

    /// <summary>
    /// Parses a value of the form "drain_timeout", a plain integer, "drain_timeout+N" or
    /// "N+drain_timeout" into ConfigBaseClass flags and srctOffset. Null does nothing, and any
    /// other shape throws.
    /// </summary>
    internal static void ProcessSRCT(string value)
    {
      #pragma warning disable 219
      if (value != null)
      {
        // For example, "drain_timeout + 30" splits into "drain_timeout " and " 30", which are
        // trimmed below. That sets both flags and sets srctOffset to 30.
        string[] Offs = value.Split(new Char[] { '+' });
        // One part means either the keyword alone or a plain number.
        if (Offs.Length == 1)
        {
          Offs[0] = Offs[0].Trim();
          try
          {
            // The keyword sets the drain flag and leaves srctOffset as it was; a number sets
            // srctOffset. Text such as "abc" or an empty string makes Convert.ToInt32 throw
            // FormatException, and the catch rethrows it unchanged.
            if (string.Equals(Offs[0], "drain_timeout", StringComparison.InvariantCultureIgnoreCase))
                ConfigBaseClass.s_bDrainTimeoutInSRCT = true;
            else
                ConfigBaseClass.srctOffset = Convert.ToInt32(Offs[0]);
                
            // Set on both single-part paths, once parsing has succeeded.
            ConfigBaseClass.s_bFromConfigSRCT = true;

          }
          catch (Exception ex)
          {
            throw;
          }
        }
        else if (Offs.Length == 2)
        {
          Offs[0] = Offs[0].Trim();
          Offs[1] = Offs[1].Trim();
          // The keyword may sit on either side of '+'; the other side must parse as an integer.
          // Values like "5+6" or "a+b+c" end in a plain Exception.
          if (string.Equals(Offs[0], "drain_timeout", StringComparison.InvariantCultureIgnoreCase))
          {
            ConfigBaseClass.s_bDrainTimeoutInSRCT = true;
            ConfigBaseClass.s_bFromConfigSRCT = true;
            ConfigBaseClass.srctOffset = Convert.ToInt32(Offs[1]);
          }
          else if (string.Equals(Offs[1], "drain_timeout", StringComparison.InvariantCultureIgnoreCase))
          {
            ConfigBaseClass.s_bDrainTimeoutInSRCT = true;
            ConfigBaseClass.s_bFromConfigSRCT = true;
            ConfigBaseClass.srctOffset = Convert.ToInt32(Offs[0]);
          }
          else
            throw new Exception();
        }
        else
          throw new Exception();
      }
      #pragma warning restore 219
    }

    /// <summary>
    /// Same structure as ProcessSRCT, but with the keyword "timeout", which sets s_bTimeoutInCMCT,
    /// and with cmctOffset. For example, "timeout+20" sets the flag and an offset of 20, while "15"
    /// sets only the offset, to 15.
    /// </summary>
    internal static void ProcessCMCT(string value)
    {
      #pragma warning disable 219
      if (value != null)
      {
        // Splitting on '+' gives one part for a keyword or number, and two for keyword plus
        // number.
        string[] Offs = value.Split(new Char[] { '+' });
        if (Offs.Length == 1)
        {
          Offs[0] = Offs[0].Trim();
          try
          {
            // Keyword alone: cmctOffset keeps its previous value. A non-numeric part throws from
            // Convert.ToInt32, and the catch rethrows it.
            if (string.Equals(Offs[0], "timeout", StringComparison.InvariantCultureIgnoreCase))
                ConfigBaseClass.s_bTimeoutInCMCT = true;
            else
                ConfigBaseClass.cmctOffset = Convert.ToInt32(Offs[0]);
                
            // Recorded on both single-part paths once parsing succeeds.
            ConfigBaseClass.s_bFromConfigCMCT = true;

          }
          catch (Exception ex)
          {
            throw;
          }
        }
        else if (Offs.Length == 2)
        {
          Offs[0] = Offs[0].Trim();
          Offs[1] = Offs[1].Trim();
          // For example, "timeout + 20" trims to "timeout" and "20", which sets both flags and
          // sets cmctOffset to 20.
          if (string.Equals(Offs[0], "timeout", StringComparison.InvariantCultureIgnoreCase))
          {
            ConfigBaseClass.s_bTimeoutInCMCT = true;
            ConfigBaseClass.s_bFromConfigCMCT = true;
            ConfigBaseClass.cmctOffset = Convert.ToInt32(Offs[1]);
          }
          else if (string.Equals(Offs[1], "drain_timeout", StringComparison.InvariantCultureIgnoreCase))
          {
            ConfigBaseClass.s_bTimeoutInCMCT = true;
            ConfigBaseClass.s_bFromConfigCMCT = true;
            ConfigBaseClass.cmctOffset = Convert.ToInt32(Offs[0]);
          }
          else
            throw new Exception();
        }
        else
          throw new Exception();
      }
  #pragma warning restore 219
    }

    /// <summary>
    /// Asserts file-system read permission so the Location lookup below is not blocked by callers'
    /// permissions under code-access security.
    /// </summary>
    [FileIOPermissionAttribute(SecurityAction.Assert, Unrestricted = true)]
    internal static string GetProviderLocation()
    {
      // Returns the folder that holds the executing assembly's file, not the application's working
      // directory.
      string providerFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      return providerFilePath;
    }

    /// <summary>
    /// Writes straight into both tables, without HandleSet's open-connection check, its
    /// propertySetByOcfg entry or its m_configParamFrSqlnetora removal. Values set here therefore
    /// do not appear in DumpInfo.
    /// </summary>
    internal static void UpdateConfigHashtable( string Key,  string Value)
    {
      ConfigBaseClass.m_configParameters[Key] = Value;
      ConfigBaseClass.m_oracleConfigParameters[Key] = Value;
    }
    
    //-------------------------------------------------------------------------
    //  SqlNetURI
    //-------------------------------------------------------------------------
    public static string SqlNetURI
    {
      // Read through SNOConfig; the setter stores the value only in the tables.
      get
      {
        return SNOConfig.SQLNetURI;
      }
      
      set
      {
        lock (s_syncObj)
        {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Empty URIs are rejected by checknull. The value goes into the tables under
          // "sqlnet.uri".
          HandleSet(SqlnCP, funcName, "sqlnet.uri", value, true);
          // Cleared only after HandleSet succeeds, so a rejected value leaves SNOConfig's flag
          // unchanged.
          SNOConfig.m_sqlNetURI_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetURI,
              ": " + value);
        }
      }
    }
    
    //-------------------------------------------------------------------------
    //  SqlNetCloudUser
    //-------------------------------------------------------------------------
    public static string SqlNetCloudUser
    {
      get
      {
        return SNOConfig.SQLNetCloudUser;
      }
      
      set
      {
        lock (s_syncObj)
        {
          string funcName = System.Reflection.MethodBase.GetCurrentMethod().Name.Replace("set_", "");
          // Table key "SQLNET.cloud_user", keeping that exact letter case; null or empty values
          // throw.
          HandleSet(SqlnCP, funcName, "SQLNET.cloud_user", value, true);
          // As with SqlNetURI, SNOConfig gets no direct assignment here, only this flag reset.
          SNOConfig.m_sqlNetCloudUser_accessed = false;
          if (ProviderConfig.m_bTraceLevelPublic)
            Trace.Write(OracleTraceLevel.Public, 
              OracleTraceTag.Config,
              OracleTraceClassName.OracleConfiguration,
              OracleTraceFuncName.SqlNetCloudUser,
              ": " + value);
        }
      }
    }
    
    /// <summary>
    /// Should be called by the application if it plans to use Oracle server-side types (used with Remoting)
    /// before calling any remoting APIs. The method will add all the Oracle types to the list of allowed
    /// types used with DataSets (through the DataSetDefaultAllowedTypes).
    /// Users can call the method multiple times to ensure the DataSetDefaultAllowedTypes appdomain variable
    /// includes  Oracle types.
    /// </summary>
    public static void AddOracleTypesDeserialization()
    {
      // The fourteen provider types to be allowed.
      System.Type[] oraTypes = new Type[] { 
      typeof(Types.OracleBFile),typeof(Types.OracleBinary), typeof(Types.OracleBlob), typeof(Types.OracleBoolean),typeof(Types.OracleClob),
      typeof(Types.OracleDate), typeof(Types.OracleDecimal), typeof(Types.OracleIntervalDS), typeof(Types.OracleIntervalYM), 
      typeof(Types.OracleString), typeof(Types.OracleTimeStamp), typeof(Types.OracleTimeStampLTZ), typeof(Types.OracleTimeStampTZ),
      typeof(Types.OracleXmlType)};

      // The cast assumes the app-domain slot holds a Type array. Null means the slot was never
      // set.
      System.Type[] currentTypes = (System.Type[])System.AppDomain.CurrentDomain.GetData("System.Data.DataSetDefaultAllowedTypes");
      if (currentTypes == null)
      {
        // When nothing was set before, the provider list becomes the whole allowed set.
        System.AppDomain.CurrentDomain.SetData("System.Data.DataSetDefaultAllowedTypes", oraTypes);
      }
      else
      {
        // Existing entries keep their order and missing types are appended, so calls after the
        // first leave the contents unchanged.
        System.Collections.Generic.List<Type> typesList = new System.Collections.Generic.List<Type>(currentTypes);
        foreach (System.Type oType in oraTypes)
        {
          if (!typesList.Contains(oType))
            typesList.Add(oType);
        }
        // A new array is stored on each call, replacing the earlier slot value.
        System.AppDomain.CurrentDomain.SetData("System.Data.DataSetDefaultAllowedTypes", typesList.ToArray());
      }
    }
  }
}
