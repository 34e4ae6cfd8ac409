/*
 * Carries refreshed credentials from a token-refresh event handler back to the provider. The
 * handler assigns new values through write-only char-array properties. Each setter wraps its value
 * into an OracleOpaqueString kept in an internal field for internal code to read. The constructor
 * records which access token the event concerns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using OracleInternal.Common;

namespace Oracle.ManagedDataAccess.Client
{
  [ComVisibleAttribute(true)]
    //Sealed - Cannot be inherited
  public sealed class OracleRefreshAccessTokenEventArgs : EventArgs
  {
    #region Internals

    /// <summary>
    /// These three fields are filled only through the public setters below; any of them stays null
    /// when the handler leaves its property unset.
    /// </summary>
    internal OracleOpaqueString m_refreshedDbToken;
    internal OracleOpaqueString m_refreshedPrivateKey;
    internal OracleOpaqueString m_refreshedToken;

    internal string m_ociIamUrl;
    internal string m_ociTenancy;
    internal string m_ociCompartment;

    internal string m_ociDatabase;

    internal string m_userId;
    internal SecureString m_securePassword;

    /// <summary>
    /// Captured from the constructor so the event stays tied to the token being refreshed.
    /// </summary>
    private OracleAccessToken m_accessToken;
    #endregion Internals
    #region Constructor

    internal OracleRefreshAccessTokenEventArgs(OracleAccessToken accessToken)
    {
      this.m_accessToken = accessToken;
    }

    #endregion Constructor
    #region Properties

    /// <summary>
    /// Write-only: without a getter a handler cannot read the value back, and assigning again
    /// replaces the previously wrapped token.
    /// </summary>
    public Char[] DbToken
    {
      set
      {
        this.m_refreshedDbToken = OracleOpaqueString.NewOracleSecureString(value);
      }
    }
 
    /// <summary>
    /// Same wrapping as DbToken, kept in a separate field so the key and the tokens can be
    /// refreshed independently.
    /// </summary>
    public Char[] PrivateKey
    {
      set
      {
        this.m_refreshedPrivateKey = OracleOpaqueString.NewOracleSecureString(value);
      }
    }

    public Char[] Token
    {
      set
      {
        this.m_refreshedToken = OracleOpaqueString.NewOracleSecureString(value);
      }
    }

    #endregion Properties
  }
}
