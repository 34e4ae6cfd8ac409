/*
 * Holds a database access token and turns it into the byte fields the connection sends to
 * authenticate. The token is either an OCI token paired with a PEM private key or a bare OAuth
 * token. It can come from the public constructors, from files in a token directory, or from an IAM
 * REST call that swaps user credentials for a token. At connect time GetTokenAuthFieldValues holds
 * m_lock while it lazily loads files, parses the JWT-style payload for 'sub' and 'exp', and for
 * OCI tokens builds an RSA signer that signs a date/service/host header with SHA-256. File
 * watchers and a one-shot timer keep the cached token current: a changed or deleted file resets
 * the cache, and the timer calls the application's refresh handler ahead of expiry, validates the
 * replacement, then reschedules or stops itself.
 */
using OracleInternal.Common;
using OracleInternal.TTC;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;

namespace Oracle.ManagedDataAccess.Client
{
   /// <summary>
   /// Represents the DB Access Token.
   /// </summary>
   [System.Runtime.InteropServices.ComVisible(true)]
   public sealed class OracleAccessToken 
   {
      /// <summary>
      /// Relative directory appended to the user's home by DeriveDefaultDirectory.
      /// AltDirectorySeparatorChar is '/' on both Windows and Unix, so the fragment is
      /// ".oci/db-token/" everywhere.
      /// </summary>
      internal static string            DEF_TOKEN_PATH_FRAG           = ".oci" + System.IO.Path.AltDirectorySeparatorChar + "db-token" + System.IO.Path.AltDirectorySeparatorChar;
      /// <summary>
      /// File name for the token, used both inside a token directory and as the default when an
      /// OAuth location names a directory.
      /// </summary>
      internal static string            DEF_TOKEN_FILE_NAME           = "token";
      /// <summary>
      /// PEM private key file that must sit next to the token file when the location is used for
      /// OCI token authentication.
      /// </summary>
      internal static string            DEF_PRIV_KEY_FILE_NAME        = "oci_db_key.pem";
      /// <summary>
      /// Safety margin in seconds. CalculateTokenExpiryTime reports 0 when no more than this much
      /// time is left, and the refresh timer fires this long before the token's 'exp'.
      /// </summary>
      private  static long              BUFFER_TIME_BEFORE_EXPIRY     = 60;      // 60 secs
      /// <summary>
      /// Pause in milliseconds taken by ReadNewTokenAndPrivateKeyFiles after a watcher event and
      /// before it opens the files.
      /// </summary>
      private  static int               WAIT_TIME_BEFORE_READING_FILES= 2000;    // 2seconds
      /// <summary>
      /// Upper bound in bytes checked by ParseDBToken, which counts each char as two bytes, so a
      /// token may hold at most 8192 characters.
      /// </summary>
      private  static int               MAX_ACCCESSTOKEN_LENGTH       = 16*1024; // 16KB
      internal static System.Reflection.MethodInfo parseDBToken_m     = null;

      /// <summary>
      /// Guards the cached token, private key, signer, parse state and timer fields, because
      /// watcher events, the timer callback and connection threads all touch them.
      /// </summary>
      internal object                         m_lock                  = new object();
      /// <summary>
      /// Passed unchanged to the PEM reader when the private key is turned into a signer.
      /// </summary>
      internal int                            m_pmHashCode;
      /// <summary>
      /// Signer built lazily from m_opaquePrivateKey. Any refresh or file event sets it to null so
      /// the next GetTokenAuthFieldValues rebuilds it from the new key.
      /// </summary>
      internal RSACryptoServiceProvider       m_rsaCryptoSigner;
      internal string                         m_ociIamUrl;
      internal string                         m_ociTenancy;
      internal string                         m_ociCompartment;
      internal string                         m_ociDatabase;
      internal string                         m_userId;
      /// <summary>
      /// Kept so TokenExpiryCallback can hand the IAM credentials to the refresh handler.
      /// </summary>
      internal System.Security.SecureString   m_securePassword;
      /// <summary>
      /// Current token text. Null means "not loaded yet", and for instances created from a token
      /// location that triggers a file read on the next use.
      /// </summary>
      internal OracleOpaqueString             m_opaqueDBToken;
      /// <summary>
      /// PEM text of the private key. It is set to null once m_rsaCryptoSigner has been built from
      /// it, so it holds a value only while a new signer is still pending.
      /// </summary>
      internal OracleOpaqueString             m_opaquePrivateKey;
      /// <summary>
      /// Chooses the flow: OciToken needs a token plus a signature from the private key, while
      /// OAuth sends only the token.
      /// </summary>
      internal OracleTokenAuth                m_tokenAuth;
      private  FileSystemWatcher              m_DBTokenFileWatcher;
      private  FileSystemWatcher              m_privateKeyFileWatcher;
      /// <summary>
      /// Single application callback invoked by TokenExpiryCallback. The event's add accessor
      /// assigns it rather than combining delegates, so it holds the most recently added handler.
      /// </summary>
      internal OracleRefreshAccessTokenEventHandler   m_refreshDBTokenHandler;
      
      internal string                             m_subUserInDBToken;
      /// <summary>
      /// Expiry taken from the token's 'exp' claim. It starts at the current time, so a token that
      /// has never been parsed counts as expired by IsExpired.
      /// </summary>
      internal DateTimeOffset                     m_dbExpTimeInUTC = DateTimeOffset.UtcNow;
      /// <summary>
      /// True once the current m_opaqueDBToken has been parsed into m_subUserInDBToken and
      /// m_dbExpTimeInUTC. Every token replacement clears it so the next GetDBTokenBytes parses
      /// again.
      /// </summary>
      internal bool                               m_bTokenParsed;
      
      /// <summary>
      /// One-shot timer whose callback is TokenExpiryCallback. It is created by
      /// StartTokenRefreshTimer, rescheduled by ResetTokenRefreshTimer and disposed by
      /// StopTokenRefreshTimer.
      /// </summary>
      internal System.Threading.Timer             m_timer;
      /// <summary>
      /// Read outside m_lock as a fast check and read again inside it, so only one timer gets
      /// created or stopped.
      /// </summary>
      internal bool                               m_bTimerStarted;
      
      internal bool                               m_bCreatedForInternalUse;
      /// <summary>
      /// When true, a null token or key is read from m_tokenLocation on demand and file watchers
      /// are attached.
      /// </summary>
      internal bool                               m_bCreatedFromTokenLocation;
      /// <summary>
      /// Checked location. For OCI it is a directory holding both files; for OAuth it is either a
      /// token file or a directory holding DEF_TOKEN_FILE_NAME.
      /// </summary>
      internal string                             m_tokenLocation;

      /// <summary>
      /// Public OCI-token constructor: both the token and the PEM private key are required and are
      /// wrapped at once into opaque strings. Nothing is parsed until first use.
      /// </summary>
      public OracleAccessToken(char[] dbToken, char[] privateKey)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
         }

         try
         {
            // The token is checked before the key, so when both are null the reported parameter
            // name is "dbToken".
            if (dbToken == null)
            {
               throw new ArgumentNullException("dbToken");
            }
            
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }

            this.m_tokenAuth = OracleTokenAuth.OciToken;
            this.m_opaquePrivateKey = OracleOpaqueString.NewOracleSecureString(privateKey);
            this.m_opaqueDBToken = OracleOpaqueString.NewOracleSecureString(dbToken);
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
            }
         }
      }

      /// <summary>
      /// Public OAuth constructor: only a bearer token is kept, and no private key or signature is
      /// involved.
      /// </summary>
      public OracleAccessToken(char[] token)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
         }

         try
         {
            if (token == null)
            {
               throw new ArgumentNullException("token");
            }

            this.m_tokenAuth = OracleTokenAuth.OAuth;
            this.m_opaqueDBToken = OracleOpaqueString.NewOracleSecureString(token);
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
            }
         }
      }
      
      /// <summary>
      /// Constructor for a token stored on disk. It only checks that the expected files exist and
      /// records the path. The contents are read later by ReadTokenFromFile and
      /// ReadPrivateKeyFromFile when GetTokenAuthFieldValues first needs them.
      /// </summary>
      internal OracleAccessToken(bool bCreatedFromTokenLocation, string tokenLocation, OracleTokenAuth tokenAuth)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, "CreatedForInternalUse: " + true + ", CreatedFromTokenLocation: " + bCreatedFromTokenLocation + ", TokenLocation: " + tokenLocation);
         }

         this.m_bCreatedForInternalUse = true;
         this.m_bCreatedFromTokenLocation = bCreatedFromTokenLocation;
         this.m_tokenAuth = tokenAuth;
         string tokenPath = tokenLocation;

         try
         {
            // Only OCI tokens have a default location. An OAuth token with no location fails at
            // once with 25707.
            if (string.IsNullOrEmpty(tokenLocation))
            {
               if (OracleTokenAuth.OciToken == this.m_tokenAuth)
               {
                  tokenPath = OracleAccessToken.DeriveDefaultDirectory();
               }
               else
               {
                  throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
               }
            }

            if (OracleTokenAuth.OciToken == this.m_tokenAuth)
            {
               // With tokenPath "/t" the checked files are "/t/oci_db_key.pem" and "/t/token".
               // Path.Combine gets one already-joined string here, so it adds no separator of its
               // own.
               if (File.Exists(Path.Combine(tokenPath + Path.DirectorySeparatorChar + DEF_PRIV_KEY_FILE_NAME)) &&
                   File.Exists(Path.Combine(tokenPath + Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME)))
               {
                  m_tokenLocation                     = tokenPath;
               }
               else
               {
                  // The token file is checked before the key, so when both are missing the error
                  // is 25707 (token) and not 25711 (key).
                  if (!File.Exists(Path.Combine(tokenPath + System.IO.Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME)))
                  {
                     if (ProviderConfig.m_bTraceLevelPublic)
                     {
                        Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, string.Format("Token file not found at: {0}", tokenPath));
                     }
                     throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
                  }

                  if (!File.Exists(Path.Combine(tokenPath + Path.DirectorySeparatorChar + DEF_PRIV_KEY_FILE_NAME)))
                  {
                     if (ProviderConfig.m_bTraceLevelPublic)
                     {
                        Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, string.Format("Private Key file not found at: {0}", tokenPath));
                     }
                     throw new OracleException(25711, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25711));
                  }
               }
            }

            if (OracleTokenAuth.OAuth == this.m_tokenAuth)
            {
               // An OAuth location is accepted when it is a file itself, or a directory that
               // contains the default token file. ReadTokenFromFile repeats the same test when it
               // builds the file path.
               if (File.Exists(tokenPath) || (Directory.Exists(tokenPath) && File.Exists(Path.Combine(tokenPath + Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME))))
               {
                  m_tokenLocation                     = tokenPath;
               }
               else
               {
                  if (ProviderConfig.m_bTraceLevelPublic)
                  {
                     Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, string.Format("Token file not found at: {0}", tokenPath));
                  }
                  throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
               }
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
            }
         }
      }

      /// <summary>
      /// Parse a DB Access token
      /// </summary>
      /// <remarks>This method is available beginning with Oracle Database 23ai and Oracle Call Interface 23ai.</remarks>
      /// <param name="dbToken">DB Token to parse</param>
      /// <param name="subUserInDBToken">Output user stored in the token</param>
      /// <param name="dbTokenExpTimeInUtc">Output expiry time stored in DB token in UTC time format</param>
      /// <param name="jwkValueInDBToken">Public portion of the PrivateKey, if present, sent in the token</param>
      public static void ParseDBToken(char[] dbToken, out string subUserInDBToken, out DateTimeOffset dbTokenExpTimeInUtc, out string jwkValueInDBToken)
      {
         // The out values get defaults first, so they hold something when an exception leaves the
         // method early.
         subUserInDBToken = "";
         dbTokenExpTimeInUtc = DateTimeOffset.UtcNow;
         jwkValueInDBToken = "";

         long unixDateTime = 0;

         // A token has the form header.payload.signature, and only the payload between the first
         // and second '.' is decoded.
         int idx1 = 0;          // index of the first '.' in the token
         int idx2 = 2;          // index of the second '.' in the token

         byte[] decodedBytes = null; // decoded bytes from the DbToken
         char[] decodedChars = null; // decoded UTF-8 bytes from the DbToken

         char[] b64Chars = null; // raw base64 chars from the DbToken

         try
         {
            // Each char is counted as two bytes against the 16 KB limit. For example, 8192 chars
            // gives 16384 and passes, while 8193 chars gives 16386 and is rejected with 25707.
            if (dbToken.Length * 2 > MAX_ACCCESSTOKEN_LENGTH)
            {
               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ParseDBToken, "Token size is more than 16KB");
               }
               throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
            }

            for (int i = 0; i < dbToken.Length; i++)
            {
               if ('.' == dbToken[i])
               {
                  idx1 = i;
                  break;
               }
            }

            for (int i = idx1 + 1; i < dbToken.Length; i++)
            {
               if ('.' == dbToken[i])
               {
                  idx2 = i;
                  break;
               }
            }

            if ((-1 == idx1) || (-1 == idx2) || (idx1 >= idx2))
            {
               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ParseDBToken, "Token doesn't have required number of dots");
               }
               throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
            }

            // The payload is base64url without padding, so '=' is added to reach a multiple of 4.
            // A 10-char segment gives 10 % 4 = 2, so 2 '=' are added. An 11-char segment gets 1,
            // and a 12-char segment gets none.
            int paddingLength = (idx2 - idx1 - 1) % 4;
            if (paddingLength > 0)
            {
               paddingLength = 4 - paddingLength;
            }

            // The payload is copied into its own buffer so the URL-safe characters can be
            // rewritten without changing the caller's array.
            b64Chars = new char[idx2 - idx1 - 1 + paddingLength];
            Array.Copy(dbToken, idx1 + 1, b64Chars, 0, idx2 - idx1 - 1);
            // Maps the base64url alphabet to standard base64 ('-' to '+', '_' to '/'), which
            // Convert.FromBase64CharArray requires.
            for (int i = 0; i < idx2 - idx1 - 1; i++)
            {
               if ('-' == b64Chars[i])
               {
                  b64Chars[i] = '+';
               }
               else if ('_' == b64Chars[i])
               {
                  b64Chars[i] = '/';
               }
            }
            for (int i = 0; i < paddingLength; i++)
            {
               b64Chars[(idx2 - idx1 - 1) + i] = '=';
            }

            decodedBytes = Convert.FromBase64CharArray(b64Chars, 0, b64Chars.Length);
            // The decoded payload is UTF-8 JSON text that is parsed directly from chars, so no
            // string copy of the claims is made.
            decodedChars = System.Text.Encoding.UTF8.GetChars(decodedBytes);

            #pragma warning disable CA1416 // This call site is reachable on all platforms. 'JsonDocument.Parse(char[])' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            using (JsonDocument document = JsonDocument.Parse(decodedChars))
            {
               JsonElement root = document.RootElement;
               
               // 'sub' and 'exp' are required: GetProperty throws when either is missing, and the
               // general catch below turns that into 25707.
               JsonElement subElement = root.GetProperty("sub");
               subUserInDBToken = subElement.GetString();

               JsonElement expElement = root.GetProperty("exp");
               unixDateTime = expElement.GetInt64();
               // 'exp' is read as Unix seconds. For example, 1700000000 becomes 2023-11-14
               // 22:13:20 UTC.
               dbTokenExpTimeInUtc = DateTimeOffset.FromUnixTimeSeconds(unixDateTime);

               // An already expired token is rejected here with 25708. Because it is an
               // OracleException, the first catch rethrows it unchanged rather than wrapping it as
               // 25707.
               if (IsExpired(dbTokenExpTimeInUtc))
               {
                  throw new OracleException(25708, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25708));
               }
               
               JsonElement jwkElement;
               // 'jwk' is optional and returned as its raw JSON text. Callers only trace its
               // absence.
               if (root.TryGetProperty("jwk", out jwkElement))
               {
                  jwkValueInDBToken = jwkElement.ToString();
               }
            }
            #pragma warning restore CA1416
         }
         catch (OracleException e)
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ParseDBToken, e.ToString());
            }
            // Oracle errors, such as a bad size, a missing dot or expiry, pass through as they
            // are. Any other failure, such as bad base64, invalid JSON, a missing claim or a wrong
            // claim type, becomes 25707.
            throw(e);            
         }
         catch(Exception e)
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ParseDBToken, e.ToString());
            }
            throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));            
         }
         finally
         {
            // All three intermediate buffers hold decoded token material and are zeroed whether
            // parsing succeeded or failed.
            if (null != decodedBytes)
            {
               Array.Clear(decodedBytes, 0, decodedBytes.Length);
            }

            if (null != decodedChars)
            {
               Array.Clear(decodedChars, 0, decodedChars.Length);
            }

            if (null != b64Chars)
            {
               Array.Clear(b64Chars, 0, b64Chars.Length);
            }
         }
      }

      /// <summary>
      /// IAM constructor: it posts the scope and optional OCI identifiers as JSON to ociIamUrl with
      /// HTTP Basic credentials, and stores the "token" field of the reply. It blocks on the HTTP
      /// call. Any failure in the request phase surfaces as error 1017.
      /// </summary>
      internal OracleAccessToken(string ociIamUrl, string ociTenancy, string ociCompartment, string ociDatabase, string userId, System.Security.SecureString securePassword)
      {
         if (ProviderConfig.m_bTraceLevelPrivate)
         {
            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, string.Format("OciIamUrl: {0}, OciTenancy: {1}, OciCompartment: {2} and OciDatabase: {3}", ociIamUrl, ociTenancy, ociCompartment, ociDatabase));
         }

         try
         {
            // The fetched token is signed like any OCI token, but no private key is set here, so
            // GetTokenAuthFieldValues creates no signer and SignHeader returns null.
            m_tokenAuth = OracleTokenAuth.OciToken;

            // Use this string to create credentials
            byte[] plainUserNameBytes = System.Text.Encoding.ASCII.GetBytes(userId + ":");
            // Holds the plain password only as long as it takes to build the Basic credential
            // bytes.
            char[] plainPasswordChars = null; 
            byte[] plainUserNamePasswordBytes  = null;

            // With no password, the credential is just "userId:" (see the else branch).
            if (securePassword != null && securePassword.Length > 0)
            {
               IntPtr ptr = IntPtr.Zero;
               try
               {
                  // The SecureString is copied into unmanaged memory. The finally block zeroes and
                  // frees that memory even when copying fails.
                  ptr = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                  plainPasswordChars = new char[securePassword.Length];
                  // The char buffer is pinned so the password text is not moved around by the
                  // garbage collector before it is zeroed.
                  GCHandle gch = GCHandle.Alloc(plainPasswordChars, GCHandleType.Pinned);
                  Marshal.Copy(ptr, plainPasswordChars, 0, plainPasswordChars.Length);
                  // The result has room for "userId:" plus one byte per password char. For userId
                  // "u" and password "pw" that is 2 + 2 = 4 bytes: 'u', ':', 'p', 'w'.
                  plainUserNamePasswordBytes = new byte[plainUserNameBytes.Length + plainPasswordChars.Length];
                  int idx = 0;
                  for(; idx < plainUserNameBytes.Length; idx++)
                  {
                     plainUserNamePasswordBytes[idx] = plainUserNameBytes[idx];
                  }
                  for(int idx2=0; idx2 < plainPasswordChars.Length; idx2++)
                  {
                     // Each UTF-16 char is narrowed to its low byte, so the password is sent as
                     // single-byte text.
                     plainUserNamePasswordBytes[idx] = (byte)plainPasswordChars[idx2];
                     idx++;
                  }

                  // The plain password chars are zeroed before the handle is freed.
                  for (int idx3 = 0; idx3 < plainPasswordChars.Length; idx3++)
                  {
                     plainPasswordChars[idx3] = '\0';
                  }

                  plainPasswordChars = null;
                  gch.Free();
               }
               finally
               {
                  if (IntPtr.Zero != ptr)
                  {
                     System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                     ptr = IntPtr.Zero;
                  }
               }
            }
            else
            {
               // The same array is reused, and it is zeroed later together with the combined
               // buffer.
               plainUserNamePasswordBytes = plainUserNameBytes;
            }

            // The request parameters are kept so TokenExpiryCallback can pass them to a refresh
            // handler that fetches a new token the same way.
            m_ociIamUrl    = ociIamUrl;
            m_ociTenancy   = ociTenancy;
            m_ociCompartment = ociCompartment;
            m_ociDatabase  = ociDatabase;
            m_userId       = userId;
            m_securePassword = securePassword;

            try
            {
               using (HttpClient httpClient = new HttpClient())
               {
                  // Construct the request content - need to stuff "scope":"urn:oracle:db::id::*" in the body
                  string strContent = "{\"scope\": \"urn:oracle:db::id::*\"";

                  // Each optional identifier is added to the JSON body only when non-empty. With
                  // only a tenancy of "T" the body becomes {"scope": "urn:oracle:db::id::*",
                  // "tenantId": "T"}.
                  if (!string.IsNullOrEmpty(m_ociTenancy))
                  {
                     strContent = strContent + ", \"tenantId\": \"" + m_ociTenancy + "\"";
                  }

                  if (!string.IsNullOrEmpty(m_ociCompartment))
                  {
                     strContent = strContent + ", \"compartmentId\": \"" + m_ociCompartment + "\"";
                  }

                  if (!string.IsNullOrEmpty(m_ociDatabase))
                  {
                     strContent = strContent + ", \"databaseId\": \"" + m_ociDatabase + "\"";
                  }

                  strContent = strContent + "}";

                  // The body is sent as UTF-8 with content type application/json.
                  StringContent httpContent = new StringContent(strContent, System.Text.Encoding.UTF8, "application/json");

                  // Send in the userId + ":" + password as the basic authentication part.
                  // If password is null or empty we just use the userId in the cred field.
                  httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", 
                     Convert.ToBase64String(plainUserNamePasswordBytes));            

                  // clear out the plainpassword conents we have
                  for (int idx = 0; idx < plainUserNamePasswordBytes.Length; idx++)
                  {
                     // The credential bytes are zeroed as soon as they are base64-encoded into the
                     // Authorization header.
                     plainUserNamePasswordBytes[idx] = 0;
                  }

                  plainUserNamePasswordBytes = null;
                  httpClient.DefaultRequestHeaders.Accept.Add(new
                     MediaTypeWithQualityHeaderValue("application/json"));

                  if (ProviderConfig.m_bTraceLevelPrivate)
                  {
                     Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, "Calling HTTPClient.PostAsync");
                  }
                  
                  // Blocks on the task result, so the constructor returns only after the IAM
                  // service has answered or the request has failed.
                  HttpResponseMessage response = httpClient.PostAsync(this.m_ociIamUrl, httpContent).Result;

                  if (ProviderConfig.m_bTraceLevelPrivate)
                  {
                     Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, "HTTPClient.PostAsync call is complete");
                  }
                  
                  // Any non-success status, and any successful reply that lacks "token", ends as
                  // error 1017.
                  if (response.IsSuccessStatusCode)
                  {
                     // read json create bearer token
                     #pragma warning disable CA1416
                     JsonElement root = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
                     #pragma warning restore CA1416

                     JsonElement tokenElement;
                     if (root.TryGetProperty("token", out tokenElement) )
                     {
                        // Only the "token" field is kept. It is not parsed here, so its 'sub' and
                        // 'exp' are read on first use by GetDBTokenBytes.
                        m_opaqueDBToken = OracleOpaqueString.NewOracleSecureString(tokenElement.GetString().ToCharArray());
                     }
                     else
                     {
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.None, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, "Couldn't get token field from bearer token");
                        throw new OracleException(1017, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(1017));  
                     }
                  }
                  else
                  {
                     Trace.Write(OracleTraceLevel.Private, OracleTraceTag.None, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, "Couldn't get bearertoken from the rest service");
                     throw new OracleException(1017, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(1017));
                  }
               }
            }
            catch (Exception e)
            {
               Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken, e.ToString());
               // Every failure here becomes 1017, including the 1017 errors thrown above, which
               // are caught and rethrown in the same form.
               throw new OracleException(1017, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(1017));  
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
               Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.OracleAccessToken);
            }
         }
      }

      /// <summary>
      /// Dispatched when the Access Token is refreshed.
      /// </summary>
      public event OracleRefreshAccessTokenEventHandler RefreshAccessToken
      {
         add
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.RefreshAccessToken, "add RefreshAccessToken callback");
            }

            // Assigns instead of using +=, so adding a second handler replaces the first.
            this.m_refreshDBTokenHandler = value;

            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.RefreshAccessToken, "add RefreshAccessToken callback");
            }
         }
         remove
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.RefreshAccessToken, "remove RefreshAccessToken callback");
            }

            // Removal uses -=, so removing the stored handler leaves the field null.
            this.m_refreshDBTokenHandler -= value;

            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.RefreshAccessToken, "remove RefreshAccessToken callback");
            }
         }
      }

      /// <summary>
      /// Returns the default OCI token directory under the user's home, or an empty string when no
      /// home can be found. For example, with HOME=/home/u on Linux the result is
      /// "/home/u/.oci/db-token/".
      /// </summary>
      internal static string DeriveDefaultDirectory()
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.DeriveDefaultDirectory);
         }
         
         string homeDrivePath = "";
         string defDirPath = "";

         try
         {
            // Anything other than PlatformID.Unix is treated as Windows. Modern .NET also reports
            // macOS as Unix, so macOS takes the HOME branch.
            if (PlatformID.Unix != System.Environment.OSVersion.Platform)      // Windows
            {
               // On Windows the search order is USERPROFILE, then HOME, then HOMEDRIVE+HOMEPATH.
               homeDrivePath = System.Environment.GetEnvironmentVariable("USERPROFILE");
               
               if (string.IsNullOrEmpty(homeDrivePath))   // added for UAC Proxy profile
               {
                  homeDrivePath = System.Environment.GetEnvironmentVariable("HOME");

                  if (string.IsNullOrEmpty(homeDrivePath))
                  {
                     string HomePath  =   System.Environment.GetEnvironmentVariable("HOMEPATH");
                     string Homedrive =   System.Environment.GetEnvironmentVariable("HOMEDRIVE");

                     if (!string.IsNullOrEmpty(HomePath) && !string.IsNullOrEmpty(Homedrive))
                     {
                        homeDrivePath = Homedrive + HomePath;
                     }
                  }
               }
            }
            else  // Linux or OSX
            {
               homeDrivePath = System.Environment.GetEnvironmentVariable("HOME");
            }

            if (!string.IsNullOrEmpty(homeDrivePath))
            {
               // The fragment is relative, so Path.Combine appends it to the home path and adds a
               // separator between them.
               defDirPath = Path.Combine(homeDrivePath, DEF_TOKEN_PATH_FRAG);
            }
            
            return defDirPath;
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.DeriveDefaultDirectory, "Returning default token path: " + defDirPath);
            }
         }
      }

      /// <summary>
      /// Produces the authentication fields for a connection: the token bytes in the database
      /// character set, and for OCI tokens also a signed header and its signature. On first use it
      /// loads files and builds the signer, all under m_lock. The header is built and signed after
      /// the lock is released.
      /// </summary>
      internal void GetTokenAuthFieldValues(MarshallingEngine marshallingEngine, out byte[] dbTokenBytes, out byte[] authHeader, out byte[] authSignature)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetTokenAuthFieldValues);
         }
         
         // The outputs start null. For OAuth tokens, authHeader and authSignature stay null.
         dbTokenBytes = null;
         authHeader = null;
         authSignature = null;
         RSACryptoServiceProvider tempRsaSigner = null;

         try
         {
            // Although the shared resources are protected by locks wherever they are used, per se, it is better to protect the caller side as well
            lock (this.m_lock)
            {
               // Lazy load. It happens only for file-based instances whose token is null, which is
               // the state after construction or after FileDeletedNotification.
               if (this.m_opaqueDBToken == null && this.m_bCreatedFromTokenLocation)
               {
                  this.m_opaqueDBToken = ReadTokenFromFile();
               }

               // Parses the token on first use and throws 25708 when it has expired, so an expired
               // token never yields bytes.
               dbTokenBytes = GetDBTokenBytes(this.m_opaqueDBToken, marshallingEngine);
               
               if (OracleTokenAuth.OciToken == this.m_tokenAuth)
               {
                  // The signer is built once and reused until a refresh or a file event sets it
                  // back to null.
                  if(this.m_rsaCryptoSigner == null)
                  {
                     if (this.m_opaquePrivateKey == null && this.m_bCreatedFromTokenLocation)
                     {
                        this.m_opaquePrivateKey = ReadPrivateKeyFromFile();
                     }
                     
                     try
                     {                  
                        if (this.m_opaquePrivateKey != null)
                        {
                           OracleInternal.PemUtilities.OraclePemReader pemReader = new OracleInternal.PemUtilities.OraclePemReader();
                           // The PEM text is turned into an RSA key. A malformed or unreadable key
                           // ends as 25711.
                           this.m_rsaCryptoSigner = (RSACryptoServiceProvider)pemReader.ReadObject(this.m_opaquePrivateKey.GetString(), m_pmHashCode);
                           // Keeps the key from being persisted in a key container.
                           this.m_rsaCryptoSigner.PersistKeyInCsp = false;
                           // The PEM text is dropped once the signer exists, so the key is held
                           // only in m_rsaCryptoSigner.
                           this.m_opaquePrivateKey = null;
                        }
                     }
                     catch(Exception e)
                     {
                        if (ProviderConfig.m_bTraceLevelPublic)
                        {
                           Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.SignHeader, e.ToString());
                        }
                        throw new OracleException(25711, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25711));            
                     }
                  }               
                  // The signer is copied to a local while the lock is held, so signing below keeps
                  // using the same key even if a watcher or refresh sets m_rsaCryptoSigner to null
                  // in the meantime.
                  tempRsaSigner = this.m_rsaCryptoSigner;
               }
            }
            
            if (OracleTokenAuth.OciToken == this.m_tokenAuth)
            {
               // A fresh header with the current time is built and signed on every call.
               authHeader = GenerateAuthHeader(marshallingEngine);
               authSignature = SignHeader(authHeader, tempRsaSigner);
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetTokenAuthFieldValues);
            }
         }
      }

      /// <summary>
      /// OracleOpaqueString object is returned with the Private Key contents.
      /// </summary>
      /// <returns>Opaque encapsulation of the private key contents</returns>
      internal OracleOpaqueString ReadPrivateKeyFromFile()
      {
         OracleOpaqueString privateKey = null;
         // Built by string concatenation, so m_tokenLocation must not end with a separator or the
         // path will contain two in a row.
         string privateKeyFile = m_tokenLocation + Path.DirectorySeparatorChar + DEF_PRIV_KEY_FILE_NAME;

         try
         {
            using (StreamReader reader = File.OpenText(privateKeyFile))
            {
               privateKey = OracleOpaqueString.NewOracleSecureString(reader.ReadToEnd());
            }
         }
         catch (Exception)
         {
            // Any read failure, such as a missing file, no access or a bad path, is reported as
            // 25711.
            throw new OracleException(25711, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25711));            
         }
            
         // Only one watcher is created per instance. It watches just the key file name in
         // m_tokenLocation.
         if (null == m_privateKeyFileWatcher)
         {
            m_privateKeyFileWatcher = new FileSystemWatcher
            {
               Path   = m_tokenLocation,
               Filter = DEF_PRIV_KEY_FILE_NAME
            };

            // A change reloads both files after a pause, and a deletion clears every cached value.
            m_privateKeyFileWatcher.Changed += new FileSystemEventHandler(PrivateKeyFileChangedNotification);
            m_privateKeyFileWatcher.Deleted += new FileSystemEventHandler(FileDeletedNotification);
            m_privateKeyFileWatcher.EnableRaisingEvents = true;
         }

         return privateKey;
      }

      /// <summary>
      /// OracleOpaqueString object is returned with the DB Token contents.
      /// </summary>
      /// <returns>Opaque encapsulation of DB token contents</returns>
      internal OracleOpaqueString ReadTokenFromFile()
      {
         // Reads the token file chosen from m_tokenLocation and the auth type, clears the parse
         // state, and attaches a watcher on first call.
         OracleOpaqueString dbToken = null;
         string dbTokenFileName = null;

         if (OracleTokenAuth.OciToken == this.m_tokenAuth)
         {
            dbTokenFileName = m_tokenLocation + Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME;
         }

         if (OracleTokenAuth.OAuth == this.m_tokenAuth)
         {
            // An OAuth location may be the token file itself. Otherwise the default file name is
            // appended to the directory.
            if (File.Exists(m_tokenLocation))
            {
               dbTokenFileName = m_tokenLocation;
            }
            else
            {
               dbTokenFileName = m_tokenLocation + Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME;
            }
         }


         try
         {
            using (StreamReader tokenReader = File.OpenText(dbTokenFileName))
            {
               dbToken = OracleOpaqueString.NewOracleSecureString(tokenReader.ReadToEnd());
               // Clearing the flag makes the next GetDBTokenBytes parse this token and update the
               // stored 'sub' and expiry.
               this.m_bTokenParsed = false;
            }
         }
         catch (Exception)
         {
            // Any failure to open or read the token file becomes 25707.
            throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));            
         }
            
         if (null == m_DBTokenFileWatcher)
         {
            // The watcher is split into the directory and the file name, so it follows exactly the
            // file that was read, including a custom OAuth file name.
            FileInfo dbInfo = new FileInfo(dbTokenFileName);
            m_DBTokenFileWatcher = new FileSystemWatcher
            {
               Path   = dbInfo.DirectoryName,
               Filter = dbInfo.Name
            };

            m_DBTokenFileWatcher.Changed += new FileSystemEventHandler(DBTokenFileChangedNotification);               
            m_DBTokenFileWatcher.Deleted += new FileSystemEventHandler(FileDeletedNotification);               
            m_DBTokenFileWatcher.EnableRaisingEvents = true;
         }
            
         return dbToken;
      }

      /// <summary>
      /// Builds the header that OCI token authentication signs: three lines, "date:...",
      /// "(request-target):&lt;service&gt;" and "host:&lt;host&gt;:&lt;port&gt;". It returns null
      /// when the connection options are not available. For example, service "svc" on host "h" port
      /// 1522 gives "date:Tue, 05 Mar 2024 10:00:00 GMT\n(request-target):svc\nhost:h:1522".
      /// </summary>
      internal static byte[] GenerateAuthHeader(MarshallingEngine marshallingEngine)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GenerateAuthHeader);
         }

         string authHeaderString = null;
         byte[] headerBytesToSign = null;
         try
         {
            if (marshallingEngine != null && marshallingEngine.m_oracleCommunication != null
                && marshallingEngine.m_oracleCommunication.ConnectionOption != null)
            {
               // The date uses the RFC 1123 form in GMT with the invariant culture, so the result
               // does not depend on the local time zone or language.
               DateTime utcTime = DateTime.Now;
               utcTime = utcTime.ToUniversalTime();
               string dateString = utcTime.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture);
               string service    = marshallingEngine.m_oracleCommunication.ConnectionOption.ServiceName;
               string serverHost = marshallingEngine.m_oracleCommunication.ConnectionOption.Hostname;
               int    serverPort = marshallingEngine.m_oracleCommunication.ConnectionOption.Port;
               authHeaderString  = string.Format("date:{0}\n(request-target):{1}\nhost:{2}:{3}" , dateString , service , serverHost , serverPort);

               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.None, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GenerateAuthHeader, "AUTH_HEADER: " + authHeaderString);               
               }

               // The header is converted with the connection's database character set, so the
               // signed bytes are the ones the server will check.
               headerBytesToSign = marshallingEngine.m_dbCharSetConv.ConvertStringToBytes(authHeaderString, 0, authHeaderString.Length, true);            
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GenerateAuthHeader);
            }
         }
         return headerBytesToSign;
      }

      /// <summary>
      /// Signs the header bytes with RSA over a SHA-256 hash. It returns null when no signer
      /// exists, and any signing failure becomes 1017.
      /// </summary>
      internal byte[] SignHeader(byte[] header, RSACryptoServiceProvider rsaSigner)
      {
         byte[] signature = null;
         try
         {
            if(rsaSigner != null)
            {
               SHA256CryptoServiceProvider hashAlgo = new SHA256CryptoServiceProvider();
               signature = rsaSigner.SignData(header, hashAlgo);
            }
         }
         catch(Exception e)
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.SignHeader, e.ToString());
            }
            throw new OracleException(1017, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(1017));
         }
         return signature;
      }

      /// <summary>
      /// Shared by both watchers. Deleting either file clears the token, key, signer and parse
      /// state. A file-based instance then re-reads from disk on its next use and fails if the file
      /// is still gone.
      /// </summary>
      private void FileDeletedNotification(object sender, FileSystemEventArgs e)
      {
         lock (m_lock)
         {
            this.m_opaqueDBToken = null;
            this.m_opaquePrivateKey = null;
            this.m_bTokenParsed = false;
            this.m_rsaCryptoSigner = null;
         }
      }

      /// <summary>
      /// Runs on a watcher thread. Any change to the key file reloads the token and key together
      /// from the changed file's directory.
      /// </summary>
      private void PrivateKeyFileChangedNotification(object sender, FileSystemEventArgs e)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.PrivateKeyFileChangedNotification);
         }

         try
         {
            ReadNewTokenAndPrivateKeyFiles(e.FullPath);
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.PrivateKeyFileChangedNotification);
            }
         }
      }

      /// <summary>
      /// Runs on a watcher thread. A token file change goes through the same reload as a key
      /// change.
      /// </summary>
      private void DBTokenFileChangedNotification(object sender, FileSystemEventArgs e)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.DBTokenFileChangedNotification);
         }
         
         try
         {
            ReadNewTokenAndPrivateKeyFiles(e.FullPath);
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.DBTokenFileChangedNotification);
            }
         }
      }

      /// <summary>
      /// Reloads after a watcher event. OAuth re-reads the changed file itself. OCI re-reads both
      /// fixed file names from that file's directory, whichever file changed. The new values are
      /// swapped in under m_lock only after every read succeeds, so a failed read never leaves a
      /// new token paired with an old key.
      /// </summary>
      internal void ReadNewTokenAndPrivateKeyFiles(string fullPath)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ReadNewTokenAndPrivateKeyFiles);
         }

         try
         {
            string directory = System.IO.Path.GetDirectoryName(fullPath);

            string newDBTokenFile = null;
            string newPrivateKeyFile = null;


            if (OracleTokenAuth.OAuth == this.m_tokenAuth)
            {
               newDBTokenFile = fullPath;
            }
            else
            {
               newDBTokenFile = directory + Path.DirectorySeparatorChar + DEF_TOKEN_FILE_NAME;
               newPrivateKeyFile   = directory + Path.DirectorySeparatorChar + DEF_PRIV_KEY_FILE_NAME;
            }
            
            OracleOpaqueString dbToken    = null;
            OracleOpaqueString privateKey = null;

            // Waits before opening the files, so the read happens at least two seconds after the
            // change event. This blocks the watcher's event thread for that time.
            System.Threading.Thread.Sleep(WAIT_TIME_BEFORE_READING_FILES);

            using (StreamReader tokenReader = File.OpenText(newDBTokenFile))
            {
               dbToken = OracleOpaqueString.NewOracleSecureString(tokenReader.ReadToEnd());
            }

            // Only OCI reloads a key. For OAuth, privateKey stays null and the cached key is
            // cleared.
            if (OracleTokenAuth.OciToken == this.m_tokenAuth)
            {
               using (StreamReader privateKeyReader = File.OpenText(newPrivateKeyFile))
               {
                  privateKey = OracleOpaqueString.NewOracleSecureString(privateKeyReader.ReadToEnd());
               }
            }

            lock (m_lock)
            {
               // reset all the underlying cache for streams, signers etc...
               
               this.m_opaqueDBToken      = dbToken;  
               this.m_opaquePrivateKey   = privateKey;
               this.m_bTokenParsed       = false;
               // The signer is dropped so the next GetTokenAuthFieldValues builds it from the new
               // key. Clearing m_bTokenParsed makes the new token be parsed again.
               this.m_rsaCryptoSigner    = null;   // Regenerate rsaCryptoSigner
            }
         }
         catch (Exception ex)
         {
            // if there is any error - the next time JDWP or any network function is called
            // we will see that the token is empty and hence throw a message abount the
            // token being empty back to the application

            lock (m_lock)
            {
               // reset all the underlying cache for streams, signers etc...
               this.m_opaqueDBToken    = OracleOpaqueString.NewOracleSecureString(String.Empty);
               // Empty but non-null values stop GetTokenAuthFieldValues from reloading the files,
               // because it reloads only when the token is null. Later connects then fail on this
               // empty token until a new watcher event succeeds.
               this.m_opaquePrivateKey = OracleOpaqueString.NewOracleSecureString(String.Empty);
               this.m_rsaCryptoSigner   = null;
               this.m_bTokenParsed      = false;
            }

            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ReadNewTokenAndPrivateKeyFiles, ex.ToString());
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ReadNewTokenAndPrivateKeyFiles);
            }
         }
      }

      /// <summary>
      /// Returns the token bytes in the database character set, or null when no token is set. A
      /// token seen for the first time is parsed to capture its 'sub' and expiry. A token already
      /// parsed is only checked against the cached expiry.
      /// </summary>
      internal byte[] GetDBTokenBytes(OracleOpaqueString opaqueToken, MarshallingEngine marshallingEngine)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetDBTokenBytes);
         }

         byte[] dbTokenBytes = null;
         char[] dbTokenChars = null;

         try
         {
            if (opaqueToken != null)
            {
               // Fast path: the claims were parsed before, so only the cached expiry is checked.
               // The bytes are fetched before that check, but an expired token still ends in 25708
               // and not in a result.
               if (this.m_bTokenParsed)  // we already have a valid token with expiry time
               {
                  dbTokenBytes = opaqueToken.GetBytes(marshallingEngine);

                  if (IsExpired(this.m_dbExpTimeInUTC))
                  {
                     throw new OracleException(25708, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25708));
                  }
               }
               else  // read database token file and parse it first
               {
                  // Parsing needs the token as chars. This copy is zeroed in the finally block
                  // below.
                  dbTokenChars = opaqueToken.GetChars();
                  
                  if (dbTokenChars != null)
                  {
                     try
                     {
                        string jwkInfo = "";
                        string noJwkMessage  = "INFO: 'jwk' field not present in provided token";

                        try
                        {
                           // Writes the 'sub' and expiry directly into the instance fields. A
                           // failed parse leaves m_bTokenParsed false, so the next call tries
                           // again.
                           ParseDBToken(dbTokenChars, out this.m_subUserInDBToken, out this.m_dbExpTimeInUTC, out jwkInfo);
                           this.m_bTokenParsed = true;
                        }
                        catch(OracleException e)
                        {
                           if (ProviderConfig.m_bTraceLevelPublic)
                           {
                              Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetDBTokenBytes, e.ToString());
                           }
                           // Oracle errors from parsing, such as 25707 for a bad shape and 25708
                           // for expiry, are passed to the caller as they are. Anything else
                           // becomes 1017.
                           throw e;
                        }
                        catch (Exception ex3)
                        {
                           if (ProviderConfig.m_bTraceLevelPublic)
                           {
                              Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetDBTokenBytes, ex3.ToString());
                           }
                           throw new OracleException(1017, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(1017));
                        }
                        
                        // A missing 'jwk' claim is only traced and does not stop authentication.
                        if( String.IsNullOrEmpty(jwkInfo) && ProviderConfig.m_bTraceLevelPublic)
                        {
                           Trace.Write(OracleTraceLevel.Public, OracleTraceTag.None, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetDBTokenBytes, noJwkMessage);
                        }

                        // The chars are converted straight into the database character set, with
                        // no intermediate string.
                        dbTokenBytes = marshallingEngine.m_dbCharSetConv.ConvertCharsToBytes(dbTokenChars, 0, dbTokenChars.Length, true);
                     }
                     finally
                     {
                        if (dbTokenChars != null)
                        {
                           Array.Clear(dbTokenChars, 0, dbTokenChars.Length);
                        }
                     }
                  }
               }
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               int dbTokenLength = dbTokenBytes == null ? 0 : dbTokenBytes.Length;
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.GetDBTokenBytes, string.Format("Returning DB Token Bytes Length: {0}", dbTokenLength));
            }
         }
         
         return dbTokenBytes;
      }

      private DateTime FromUnixTime(long unixDateTime)
      {
         DateTime retVal = DateTime.MinValue;
         retVal = new DateTime(TimeSpan.FromSeconds(unixDateTime).Ticks).ToUniversalTime();
         return retVal;
      }

      /// <summary>
      /// Returns true when the expiry is at or before the current UTC time, and also when the
      /// comparison throws. For example, an expiry one second in the future gives false, and an
      /// expiry equal to now gives true.
      /// </summary>
      internal static bool IsExpired (DateTimeOffset dbExpTimeInUTC)
      {
         try
         {
            DateTimeOffset currentTime = DateTimeOffset.Now;
            DateTimeOffset utcTime = currentTime.ToUniversalTime();
            if (dbExpTimeInUTC > utcTime)
            {
               return false;
            }
         }
         catch (Exception)
         {
            return true;
         }
         return true;
      }

      /// <summary>
      /// Returns whole seconds until m_dbExpTimeInUTC, or 0 when the token has expired or 60
      /// seconds or less remain. For example, expiry 3600.7 s away gives 3600, while 45 s away
      /// gives 0.
      /// </summary>
      internal long CalculateTokenExpiryTime()
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.CalculateTokenExpiryTime);
         }

         try
         {
            DateTimeOffset currentTime = DateTimeOffset.Now;
            DateTimeOffset utcTime = currentTime.ToUniversalTime();
            DateTimeOffset tokenExpTime = this.m_dbExpTimeInUTC;
            
            TimeSpan timeDiff = TimeSpan.Zero;
            // A past expiry leaves timeDiff at zero instead of going negative.
            if (tokenExpTime > utcTime)
            {
               timeDiff = tokenExpTime - utcTime;
            }

            // The cast truncates fractional seconds.
            long dueTime = (long)timeDiff.TotalSeconds;

            if (ProviderConfig.m_bTraceLevelPublic)
            {
               string str = "tokenExpTime: " + tokenExpTime.ToString() + ", currentTime: " + utcTime.ToString() + ", timeDiff   : " 
                  + timeDiff.ToString() + ", dueTime    : " + dueTime.ToString();
               
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.None, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.CalculateTokenExpiryTime, str);
            }

            if (dueTime > OracleAccessToken.BUFFER_TIME_BEFORE_EXPIRY)   // just to give 60 seconds handshake time
            {
               return dueTime;
            }

            return 0;
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.CalculateTokenExpiryTime);
            }
         }
      }

      /// <summary>
      /// Creates the one-shot refresh timer once, using double-checked locking on m_bTimerStarted.
      /// The due time is 60 seconds before expiry, or immediate when the token is that close to
      /// expiring or already past it.
      /// </summary>
      internal void StartTokenRefreshTimer()
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.StartTokenRefreshTimer);
         }

         try
         {
            if (this.m_bTimerStarted == false)
            {
               lock (m_lock)
               {
                  if (this.m_bTimerStarted == false)
                  {
                     TimerCallback callBack = new TimerCallback(TokenExpiryCallback);
                     // Seconds become milliseconds. For example, 3600 s becomes 3,600,000 ms.
                     long        dueTime  = (long)(CalculateTokenExpiryTime() * 1000);     // note that timer expects milliseconds, so we multiply by 1000

                     // DueTime should not be less than 0 or greater than 49.710269618333334 days, or -1. Otherwise, the timer will not get started
                     if (dueTime <= ((long)BUFFER_TIME_BEFORE_EXPIRY * 1000))
                     { 
                        // Zero makes the timer fire at once, so the refresh handler runs right
                        // away for a token with a minute or less left.
                        dueTime = 0;
                     }
                     else
                     {
                        // Fires 60 seconds before expiry. For example, 3,600,000 − 60,000 gives
                        // 3,540,000 ms, which is 59 minutes.
                        dueTime = dueTime - ((long)BUFFER_TIME_BEFORE_EXPIRY * 1000);

                        // Clamped to 48 days (48 × 86,400,000 ms), which stays below the largest
                        // due time System.Threading.Timer accepts. A token valid for longer makes
                        // the timer fire early; the callback then runs the refresh handler and
                        // reschedules from the expiry it then holds.
                        if (dueTime > 4147200000)
                        {
                           dueTime = 4147200000;
                        }
                     }

                     // A period of -1 disables repetition. Every later firing is scheduled
                     // explicitly by ResetTokenRefreshTimer.
                     this.m_timer = new System.Threading.Timer(callBack, null, dueTime, -1);

                     this.m_bTimerStarted = true;
                  }
               }
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.StartTokenRefreshTimer);
            }
         }
      }

      /// <summary>
      /// Reschedules the running timer from the current m_dbExpTimeInUTC with the same 60-second
      /// margin and 48-day clamp as StartTokenRefreshTimer. It does nothing when no timer was
      /// started.
      /// </summary>
      internal void ResetTokenRefreshTimer()
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ResetTokenRefreshTimer);
         }

         try
         {
            if (this.m_bTimerStarted == true)
            {
               lock (m_lock)
               {
                  if (this.m_bTimerStarted == true)
                  {
                     long dueTime = (long)(CalculateTokenExpiryTime() * 1000);        // note that timer expects milliseconds, so we multiply by 1000

                     // DueTime should not be less than 0 or greater than 49.710269618333334 days, or -1. Otherwise, the timer will not get started
                     if (dueTime <= ((long)BUFFER_TIME_BEFORE_EXPIRY * 1000)) 
                     {
                        dueTime = 0;
                     }
                     else
                     {
                        dueTime = dueTime - ((long)BUFFER_TIME_BEFORE_EXPIRY * 1000);

                        if (dueTime > 4147200000)
                        {
                           dueTime = 4147200000;
                        }
                     }

                     if (this.m_timer != null)
                     {
                        // Change reuses the timer object instead of creating a new one, and the
                        // period stays -1 so it fires once more.
                        this.m_timer.Change(dueTime, -1);
                     }
                  }
               }
            }
         }
         catch (Exception)
         {
            // Scheduling errors, including a timer that was disposed at the same moment, are
            // traced and swallowed, so callers such as the timer callback never see them.
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ResetTokenRefreshTimer);
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.ResetTokenRefreshTimer);
            }
         }
      }

      /// <summary>
      /// The flag is checked without the lock. Both callees check it again under m_lock before they
      /// act.
      /// </summary>
      internal void StartOrResetTokenRefreshTimer()
      {
         if (this.m_bTimerStarted)
         {
            ResetTokenRefreshTimer();
         }
         else
         {
            StartTokenRefreshTimer();
         }
      }

      /// <summary>
      /// Disposes the timer and clears the flag, so a later StartTokenRefreshTimer creates a new
      /// one.
      /// </summary>
      internal void StopTokenRefreshTimer()
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.StopTokenRefreshTimer);
         }

         try
         {
            if (this.m_bTimerStarted == true)
            {
               lock (m_lock)
               {
                  if (this.m_bTimerStarted == true)
                  {
                     this.m_bTimerStarted = false;

                     if(this.m_timer != null)
                     {
                        // m_timer is set to null before Dispose, so ResetTokenRefreshTimer's null
                        // check cannot pick up a disposed timer.
                        System.Threading.Timer timer = this.m_timer;
                        this.m_timer = null;
                        timer.Dispose();
                     }
                  }
               }
            }
         }
         catch (Exception)
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.StopTokenRefreshTimer);
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.StopTokenRefreshTimer);
            }
         }
      }

      /// <summary>
      /// Timer callback. It asks the application for a replacement token through
      /// m_refreshDBTokenHandler, checks that the replacement matches this instance's auth type
      /// and, when a token is already parsed, its 'sub'. It then installs the new values. The
      /// finally block reschedules the timer only when a token with a parsed expiry was installed,
      /// and otherwise stops it.
      /// </summary>
      internal void TokenExpiryCallback(Object state)
      {
         if (ProviderConfig.m_bTraceLevelPublic)
         {
            Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback);
         }
         
         // Only set when a new token with a parsed expiry is stored. Every other path, including
         // the early returns and exceptions, stops the timer.
         bool bResetTimer = false;
         
         try
         {
            // The event args point back at this instance. The handler puts the new token, and for
            // OCI the key, into them.
            OracleRefreshAccessTokenEventArgs refreshEventArgs = new OracleRefreshAccessTokenEventArgs(this);
            string errorMessage;

            try
            {
               if (this.m_refreshDBTokenHandler != null)
               {
                  // For tokens that came from IAM, the handler gets the original endpoint and
                  // credentials so it can request a new token the same way.
                  if(string.IsNullOrEmpty(this.m_ociIamUrl) == false)
                  {
                     // Refreshing a bearer token, set all the necessary fields in the eventargs.
                     refreshEventArgs.m_ociIamUrl = this.m_ociIamUrl;
                     refreshEventArgs.m_ociTenancy = this.m_ociTenancy;
                     refreshEventArgs.m_ociCompartment = this.m_ociCompartment;
                     refreshEventArgs.m_ociDatabase = this.m_ociDatabase;
                     refreshEventArgs.m_userId = this.m_userId;
                     refreshEventArgs.m_securePassword = this.m_securePassword;
                  }
                  // Handler exceptions are caught and traced below. The handler's args are then
                  // validated as usual, so a failed handler most likely ends with the timer
                  // stopped.
                  this.m_refreshDBTokenHandler(refreshEventArgs);
               }
            }
            catch (Exception ecb)
            {
               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, "Refresh DB Token application callback resulted in Exception: " + ecb?.ToString());
               }
            }

            // A replacement of the wrong shape is refused before any state changes, and the
            // finally block stops the timer.
            if (!this.ValidateRefreshEventArgs(refreshEventArgs))
            {
               errorMessage = string.Empty;

               if (OracleTokenAuth.OciToken == this.m_tokenAuth)
               {
                  errorMessage = "provided token needs to be an OCI token";
               }

               if (OracleTokenAuth.OAuth == this.m_tokenAuth)
               {
                  errorMessage = "provided token needs to be an OAuth token";
               }
               
               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, errorMessage);
               }

               return;
            }

            bool            tokenParsed = false;
            string          subUserInDBToken = "";
            DateTimeOffset  dbExpTimeInUTC = DateTimeOffset.UtcNow;
            string          jwkValueInDBToken = "";
            
            
            char[]          dbTokenChars = null;

            // The OCI token is preferred. ValidateRefreshEventArgs has already refused args
            // carrying both kinds.
            if (refreshEventArgs.m_refreshedDbToken != null)
            {
               dbTokenChars = refreshEventArgs.m_refreshedDbToken.GetChars();
            }
            else if (refreshEventArgs.m_refreshedToken != null)
            {
               dbTokenChars = refreshEventArgs.m_refreshedToken.GetChars();
            }
            
            // A null array is still passed on: ParseDBToken fails on it, and tokenParsed stays
            // false.
            if (dbTokenChars == null)
            {
               errorMessage = "cannot get token characters";

               if (ProviderConfig.m_bTraceLevelPublic)
               {
                  Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, errorMessage);
               }
            }

            try
            {
               try
               {
                  // Parses into locals, so a bad replacement never overwrites the current 'sub' or
                  // expiry. An expired replacement also fails here.
                  ParseDBToken(dbTokenChars, out subUserInDBToken, out dbExpTimeInUTC, out jwkValueInDBToken);
                  tokenParsed = true;
               }
               catch (Exception ex2)
               {
                  if (ProviderConfig.m_bTraceLevelPublic)
                  {
                     Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, ex2.ToString());
                  }
               }
            }
            finally
            {
               // The char copy is zeroed once the claims have been read, whether parsing succeeded
               // or not.
               if (dbTokenChars != null)
               {
                  Array.Clear(dbTokenChars, 0, dbTokenChars.Length);
               }
            }
            
            if (refreshEventArgs.m_refreshedDbToken != null)
            {
               // An OCI replacement is installed only when it comes with a key or the instance
               // came from IAM. That matches the condition ValidateRefreshEventArgs already
               // enforced.
               if (refreshEventArgs.m_refreshedPrivateKey != null || string.IsNullOrEmpty(this.m_ociIamUrl) == false)
               {
                  if (OracleTokenAuth.OciToken != this.m_tokenAuth)
                  {
                     throw new OracleException(25707, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesgWithErrCode(25707));
                  }

                  // If the current token is not yet parsed, then don't compare user strings, just set the new values
                  if (this.m_bTokenParsed == false)
                  {
                     lock (this.m_lock)
                     {
                        this.m_opaqueDBToken     = refreshEventArgs.m_refreshedDbToken;
                        this.m_opaquePrivateKey  = refreshEventArgs.m_refreshedPrivateKey;
                        if(tokenParsed)
                        {
                           this.m_dbExpTimeInUTC = dbExpTimeInUTC;
                           bResetTimer = true;
                        }
                        // The stored token is parsed again by GetDBTokenBytes on next use, and the
                        // signer is rebuilt from the new key.
                        this.m_bTokenParsed      = false;
                        this.m_rsaCryptoSigner   = null;
                     }
                  }
                  else
                  {
                     // A missing 'jwk' claim is only traced. Whether the token is taken depends on
                     // the 'sub' check that follows.
                     if(!tokenParsed || String.IsNullOrEmpty(jwkValueInDBToken))
                     {
                        errorMessage = "INFO: 'jwk' field not present in provided token";
                        
                        if (ProviderConfig.m_bTraceLevelPublic)
                        {
                           Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, errorMessage);
                        }
                     }
                     // After a token has been parsed, a replacement is accepted only if it parses
                     // and carries the same 'sub'. Otherwise the current token is kept and the
                     // timer is stopped.
                     if (!tokenParsed || String.Compare(this.m_subUserInDBToken, subUserInDBToken) != 0)
                     {
                        errorMessage = "provided token has different 'sub' value compared to current token";

                        if (ProviderConfig.m_bTraceLevelPublic)
                        {
                           Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, errorMessage);
                        }
                     }
                     else
                     {
                        lock (this.m_lock)
                        {
                           this.m_opaqueDBToken    = refreshEventArgs.m_refreshedDbToken;
                           this.m_opaquePrivateKey = refreshEventArgs.m_refreshedPrivateKey;
                           // The new expiry is stored before ResetTokenRefreshTimer runs in the
                           // finally block, so the next firing is computed from it.
                           this.m_dbExpTimeInUTC   = dbExpTimeInUTC;
                           bResetTimer             = true;
                           this.m_bTokenParsed     = false;
                           this.m_rsaCryptoSigner  = null;
                        }
                     }
                  }
               }
            }
            
            // OAuth replacement: the same rules as above, except that no key exists, so the cached
            // key is cleared.
            if (refreshEventArgs.m_refreshedToken != null)
            {
               if (this.m_bTokenParsed == false)
               {
                  lock (this.m_lock)
                  {
                     this.m_opaqueDBToken    = refreshEventArgs.m_refreshedToken;
                     this.m_opaquePrivateKey = null;
                     if(tokenParsed)
                     {
                        this.m_dbExpTimeInUTC = dbExpTimeInUTC;
                        bResetTimer = true;
                     }
                     this.m_bTokenParsed     = false;
                     this.m_rsaCryptoSigner  = null;
                  }
               }
               else  // this means current tokenParsed - hence we have to match the subUser
               {
                  // The 'sub' must match the current token's. For example, a refresh carrying
                  // 'sub' "b" for a token parsed with "a" is refused, and the timer stops.
                  if (!tokenParsed || String.Compare(this.m_subUserInDBToken, subUserInDBToken) != 0)
                  {
                     errorMessage = "provided token has different 'sub' value compared to current token";
                        
                     if (ProviderConfig.m_bTraceLevelPublic)
                     {
                        Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, errorMessage);
                     }
                  }
                  else
                  {
                     lock (this.m_lock)
                     {
                        this.m_opaqueDBToken    = refreshEventArgs.m_refreshedToken;
                        this.m_opaquePrivateKey = null;
                        this.m_dbExpTimeInUTC   = dbExpTimeInUTC;
                        bResetTimer             = true;
                        this.m_bTokenParsed     = false;
                        this.m_rsaCryptoSigner  = null;
                     }
                  }
               }
            }

         }
         catch (Exception ec)
         {
            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback, ec.ToString());
            }
         }
         finally
         {
            // Reschedule when a new expiry was installed, otherwise stop. Refreshing resumes only
            // after a later StartTokenRefreshTimer or StartOrResetTokenRefreshTimer call.
            if (bResetTimer)
            {
               ResetTokenRefreshTimer();
            }
            else
            {
               StopTokenRefreshTimer();
            }

            if (ProviderConfig.m_bTraceLevelPublic)
            {
               Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleAccessToken, OracleTraceFuncName.TokenExpiryCallback);
            }
         }
      }

      /// <summary>
      /// Checks that the handler's result matches this instance's auth type. OCI needs a refreshed
      /// OCI token and either a key or an IAM URL. OAuth needs a refreshed OAuth token. An Invalid
      /// type and args carrying both token kinds are always refused.
      /// </summary>
      internal bool ValidateRefreshEventArgs(OracleRefreshAccessTokenEventArgs eventArgs)
      {
         // if the original object is being refreshed, then we need to ensure 
         // we don't have cross-over scenarios like following
         // you are dealing either with "Pure OAuthToken" or "X509 Public/Private.pem keys + DB token"
         // and if we ignore the private key or db token cross over from "Pure-OAuthToken", it won't be caught
         // until authentication fails later on, hence this validation

         if (OracleTokenAuth.OciToken == this.m_tokenAuth)
         {
            // For example, with no IAM URL, an OCI refresh that supplies a token but no key is
            // refused.
            if (eventArgs.m_refreshedDbToken == null ||
                (eventArgs.m_refreshedPrivateKey == null && string.IsNullOrEmpty(this.m_ociIamUrl)))         // If the key is not passed, we must have ociIamUrl to get the token
            {
               return false;
            }
         }

         if (OracleTokenAuth.OAuth == this.m_tokenAuth)
         {
            if (eventArgs.m_refreshedToken == null)
            {
               return false;
            }
         }

         // An instance whose auth type was never set to OciToken or OAuth cannot be refreshed.
         if (OracleTokenAuth.Invalid == this.m_tokenAuth)
         {
            return false;
         }

         // if the refreshed token type doesn't match the current token type
         if ((eventArgs.m_refreshedDbToken != null && eventArgs.m_refreshedToken != null))
         {
            // Supplying both kinds of token at once is ambiguous, so it is refused even when the
            // part required by this type is present.
            return false;
         }

         return true;
      }
   }
}
