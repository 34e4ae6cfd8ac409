/*
 * Identifies a connection pool by its password-less connection string, an optional credential and
 * an optional access token, for use as a key in hashed collections. The constructor computes the
 * hash once from the same parts that Equals compares. A credential marked for internal use is left
 * out of both the hash and the comparison.
 */
namespace OracleInternal.ConnectionPool
{
  class ConnectionPoolId
  {
    int                                     m_hashCode;
    internal Oracle.ManagedDataAccess.Client.OracleCredential m_orclCredential;
    internal string                              m_pwdLessconnString;
    internal Oracle.ManagedDataAccess.Client.OracleAccessToken         m_accessToken;
    internal object m_accessTokenLock;

    internal ConnectionPoolId(string connString, 
                              Oracle.ManagedDataAccess.Client.OracleCredential orclCredential, 
                              Oracle.ManagedDataAccess.Client.OracleAccessToken accessToken)
    {
      m_pwdLessconnString = connString;
      m_orclCredential = orclCredential;
      m_accessToken = accessToken;
      m_accessTokenLock = new object();
      // The hash is fixed at this point, and connString must be non-null because its GetHashCode
      // is called.
      CalculateHashCode();
    }

    public override bool Equals(object obj)
    {
      bool isMatch = false;
      ConnectionPoolId id = obj as ConnectionPoolId;

      if (id != null)
      {
        // The argument's credential and token decide which parts are compared. A missing or
        // internal-use credential is skipped, and a null token drops the token check, but the
        // connection string is always compared.
        if (id.m_orclCredential == null || id.m_orclCredential.m_bInternalUse)
        {
          if (id.m_accessToken == null)
          {
            isMatch = (m_pwdLessconnString == id.m_pwdLessconnString);
          }
          else
          {
            isMatch = (m_accessToken == id.m_accessToken) &&
                      (m_pwdLessconnString == id.m_pwdLessconnString);
          }
        }
        else
        {
          if (id.m_accessToken == null)
          {
            isMatch = (m_orclCredential == id.m_orclCredential) &&
                      (m_pwdLessconnString == id.m_pwdLessconnString);
          }
          else
          {
            isMatch = (m_accessToken == id.m_accessToken) &&
                      (m_orclCredential == id.m_orclCredential) &&
                      (m_pwdLessconnString == id.m_pwdLessconnString);
          }

        }
      }
      return isMatch;
    }

    public override int GetHashCode()
    {
      return m_hashCode;
    }

    void CalculateHashCode()
    {
      // For example, a string hash of 5 gives 55, and adding a credential hash of 3 and a token
      // hash of 2 gives 60.
      m_hashCode = m_pwdLessconnString.GetHashCode()*11;

      if (m_orclCredential != null && !m_orclCredential.m_bInternalUse)
      {
        m_hashCode += m_orclCredential.GetHashCode();
      }

      if (m_accessToken != null)
      {
        m_hashCode += m_accessToken.GetHashCode();
      }
    }

  }
}
