/*
 * Wraps the binary locator of an Oracle REF and runs database calls on the object it points to.
 * The internal constructor or SetRefLocator marks an instance non-null only when it holds a
 * non-empty locator. Delete and Update call SYS.UTL_REF stored procedures, and GetCustomObject and
 * GetString run a DEREF query; each of these binds this instance as a Ref parameter on a fresh
 * command built from m_conn. Close clears the locator and leaves the connection's close
 * registration, then runs the dispose path. Dispose(bool) calls Close, and both use m_lock with
 * double-checked flags so that either order of calls releases state once.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;
using OracleInternal.Common;

namespace Oracle.ManagedDataAccess.Types
{
    /// <summary>
    /// Represents an Oracle User-Defined Type instance as a reference (pointer).
    /// The user-defined type is mapped to an Oracle Object.
    /// The reference (pointer) is represented as a HEX string which could be retrieved 
    /// via the <see cref="P:Oracle.ManagedDataAccess.Types.OracleRef.Value" /> property.
    /// Unlike the Object which contains all its attributes, a REF only contains the location of the 
    /// object in the database.  
    /// Use the <see cref="M:Oracle.ManagedDataAccess.Types.OracleRef.GetCustomObject" /> method to get the attributes of the Custom Object that corresponds to 
    /// the REF.
    /// </summary>
    /// <remarks>
    /// When binding parameters or inserting data into a REF column, use the static Null value 
    /// <see cref="F:Oracle.ManagedDataAccess.Types.OracleRef.Null" />  to represent a NULL REF.
    /// </remarks>
    [ComVisible(true)]
    public sealed class OracleRef : MarshalByRefObject, IDisposable, ICloneable, INullable
    {
        const string SQL_GetUDTFromRef = "SYS.UTL_REF.SELECT_OBJECT";

        /// <summary>
        /// Stored procedure name that Update runs through GetCmd, passing the REF and the new
        /// object value.
        /// </summary>
        const string SQL_UpdateUDTFromRef = "SYS.UTL_REF.UPDATE_OBJECT";

        /// <summary>
        /// Stored procedure name that Delete runs through GetCmd, passing only the REF.
        /// </summary>
        const string SQL_DeleteRef = "SYS.UTL_REF.DELETE_OBJECT";

        const string SQL_LockRef = "SYS.UTL_REF.LOCK";

        /// <summary>
        /// True only while a non-empty locator is held. Every operation that reaches the database
        /// throws OracleNullValueException when this is false, and Close and Dispose(bool) return
        /// early.
        /// </summary>
        internal bool m_bNotNull;

        /// <summary>
        /// Set by Dispose(bool) before it calls Close, so that Close's own call back into Dispose
        /// finds the instance already disposed.
        /// </summary>
        internal bool m_bDisposed;

        /// <summary>
        /// Set by Close. Once it is true, every public member except IsNull throws
        /// InvalidOperationException.
        /// </summary>
        internal bool m_bClosed;

        /// <summary>
        /// Raw REF bytes from the server. Clone passes this same array to the new instance, and
        /// IsEqual compares it byte by byte.
        /// </summary>
        internal byte[] m_refLocator;

        /// <summary>
        /// Cache for Value. It is cleared by SetRefLocator and by Close, so it never outlives the
        /// locator it came from.
        /// </summary>
        internal string m_refHexString;

        /// <summary>
        /// Connection used to build every command. It is set to null by Close, by Dispose(true) and
        /// by SetRefLocator when it receives an empty locator.
        /// </summary>
        internal OracleConnection m_conn;

        internal OracleCommand m_cmd;

        /// <summary>
        /// User-defined type name assigned as UdtTypeName on each bound parameter, so the driver
        /// can describe the REF and object values.
        /// </summary>
        internal string m_typeName;



        /// <summary>
        /// Represents a NULL value that can be assigned to an parameter of a OracleRef type.
        /// </summary>
        public static readonly OracleRef Null = new OracleRef();

        /// <summary>
        /// Destructor to release all resources
        /// </summary>
        ~OracleRef()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.dtor);

            // Only Dispose(false) runs here, because managed members may already be finalized. The
            // catch logs the error and does not rethrow, since an exception escaping a finalizer
            // would end the process.
            try
            {
                Dispose(false);
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.dtor, e);
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.dtor);
            }
        }

        /// <summary>
        /// Guards the double-checked m_bDisposed and m_bClosed tests in Dispose(bool) and Close.
        /// Close calls Dispose() while it holds this lock, which works because a thread can
        /// re-enter a lock it already holds.
        /// </summary>
        internal object m_lock = new object();

        /// <summary>
        /// Used only to build the shared Null instance, which has no connection, locator or type
        /// name.
        /// </summary>
        private OracleRef() => m_bNotNull = false;

        /// <summary>
        /// A null or zero-length locator yields a NULL REF that is never registered with the
        /// connection. A non-empty locator requires conn to be non-null, because conn is
        /// dereferenced without a check.
        /// </summary>
        internal OracleRef(OracleConnection conn, string typeName, byte[] refLocator)
        {
            m_conn = conn;
            m_typeName = typeName;
            m_refLocator = refLocator;

            if ((m_refLocator != null) && (m_refLocator.Length != 0))
            {
                m_bNotNull = true;
                // Registration happens only for non-null REFs. Close and SetRefLocator undo it
                // with DeregisterForConnectionClose.
                if (m_conn.m_oracleConnectionImpl != null)
                    m_conn.m_oracleConnectionImpl.RegisterForConnectionClose(this);
            }
            else
                m_bNotNull = false;
        }

        /// <summary>
        /// Returns the connection instance that corresponds to this OracleRef instance.
        /// </summary>
        public OracleConnection Connection
        {
            get
            {
                // The closed check runs first, so a closed instance throws rather than reporting
                // null. A NULL REF returns null even when a connection was supplied.
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    return null;
                else
                    return m_conn;
            }
        }

        /// <summary>
        /// Indicates whether the OracleRef is NULL
        /// </summary>
        public bool IsNull => !m_bNotNull;

        /// <summary>
        /// Returns the Ref as a valid HEX string.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    throw new OracleNullValueException();

                // The hex string is built on first use and cached. For example, locator bytes
                // {0x0A, 0xFF} give "0AFF".
                if (string.IsNullOrEmpty(m_refHexString))
                {
                    if (m_refLocator == null)
                        throw new OracleNullValueException();
                    m_refHexString = ConvertBytesToHexString(m_refLocator);
                }

                return m_refHexString;
            }
        }

        /// <summary>
        /// Compares two OracleRef object instances.  If they are the same, return true; 
        /// Otherwise, return false;
        /// </summary>
        /// <param name="obj">
        /// OracleRef object to compare with self.
        /// </param>
        /// <returns>
        /// True if objects are the same; Otherwise, return false.
        /// </returns>
        public bool IsEqual(OracleRef obj)
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.IsEqual);

            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));
                if (obj == null)
                    throw new ArgumentNullException(nameof(obj));

                // Two NULL REFs compare equal, and a NULL REF never equals a non-null one. Two
                // non-null REFs are equal only when their locator bytes match in length and
                // content.
                if (m_bNotNull && !obj.IsNull)
                    return ByteArrayCompare(m_refLocator, obj.m_refLocator);
                else
                    if (!m_bNotNull && obj.IsNull)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.IsEqual, e);
                // HandleError records the error, and then the original exception is rethrown
                // unchanged to the caller.
                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.IsEqual);
            }
        }

        /// <summary>
        /// Returns a copy of the OracleRef.
        /// </summary>
        /// <returns>
        /// Copy of OracleRef.
        /// </returns>
        public object Clone()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.Clone);

            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                // The copy shares the same locator array and connection, and it registers
                // separately with the connection. Cloning a NULL REF yields another NULL REF,
                // because the constructor sees a null locator.
                return new OracleRef(m_conn, m_typeName, m_refLocator);
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.Clone, e);
                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Clone);
            }
        }

        /// <summary>
        /// Deletes the object corresponding to this OracleRef
        /// </summary>
        public void Delete()
        {
            Client.OracleCommand cmd = null;
            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    throw new OracleNullValueException();

                // call the SQL for delete ref
                cmd = GetCmd(SQL_DeleteRef);
                // This instance is itself the bound value, so the driver sends its locator.
                // UdtTypeName is set from m_typeName before the parameter is added.
                Client.OracleParameter parm = new("REF", Client.OracleDbType.Ref, this, System.Data.ParameterDirection.Input);
                parm.UdtTypeName = m_typeName;
                cmd.Parameters.Add(parm);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.Delete, e);
                throw;
            }
            finally
            {
                // The command is created per call and owned here. Its parameter collection is
                // emptied and then the command is disposed, whether the call succeeded or failed.
                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Delete);
            }
        }

        /// <summary>
        /// Releases all resources used by the OracleRef.
        /// </summary>
        public void Dispose()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose);
            
            try
            {
                Dispose(true);
                // take self off the finalization queue to prevent finalization code 
                // for this object from executing twice if Close is explicitly called.
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                // Unlike the other public methods, a failure here is only logged and is not
                // rethrown.
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose, e);
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose);
            }
        }

        /// <summary>
        /// Gets an instance of the actual Custom object pointed to by this Ref.
        /// </summary>
        /// <returns>
        /// An instance of the actual Custom object referenced by the <see cref="T:Oracle.ManagedDataAccess.Types.OracleRef" />.
        /// </returns>
        public object GetCustomObject()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetCustomObject);

            Client.OracleCommand cmd = null;
            Client.OracleDataReader reader = null;
            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    throw new OracleNullValueException();

                // call the SQL for get instance of the custom object
                cmd = new Client.OracleCommand("select deref(:1) from dual", m_conn);
                // Binds this REF to the :1 placeholder, so the server dereferences it and returns
                // the object it points to.
                Client.OracleParameter parm = new("REF", Client.OracleDbType.Ref, this, System.Data.ParameterDirection.Input);
                parm.UdtTypeName = m_typeName;
                cmd.Parameters.Add(parm);
                reader = cmd.ExecuteReader();
                object returnVal = null;
                // At most the first row is read. If the query returns no row, the method returns
                // null.
                if (reader.Read())
                    returnVal = reader.GetCustomObject(0);
                return returnVal;
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetCustomObject, e);
                throw;
            }
            finally
            {
                // The reader is closed before its command is disposed, on both the success and the
                // failure path.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }

                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetCustomObject);
            }
        }

        /// <summary>
        /// Gets a string representation of the actual Custom object pointed to by this REF.
        /// </summary>
        /// <returns>
        /// A string representation of the actual Custom object pointed to by this REF.
        /// </returns>
        public string GetString()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetString);

            Client.OracleCommand cmd = null;
            Client.OracleDataReader reader = null;
            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    throw new OracleNullValueException();

                // call the SQL for get string of the custom object
                cmd = new Client.OracleCommand("select deref(:1) from dual", m_conn);
                Client.OracleParameter parm = new("REF", Client.OracleDbType.Ref, this, System.Data.ParameterDirection.Input);
                parm.UdtTypeName = m_typeName;
                cmd.Parameters.Add(parm);
                reader = cmd.ExecuteReader();
                string returnVal = null;
                if (reader.Read())
                {
                    // A NULL column value returns null before GetString is called. The finally
                    // block still releases the reader and command.
                    if (reader.IsDBNull(0))
                        return null;
                    returnVal = reader.GetString(0);
                }
                return returnVal;
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetString, e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.GetString);
            }
        }

        /// <summary>
        /// Updates the object corresponding to this OracleRef. 
        /// </summary>
        /// <param name="customObj">
        /// An object value for the object to be updated.
        /// </param>
        public void Update(object customObj)
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.Update);
            
            Client.OracleCommand cmd = null;
            try
            {
                if (m_bClosed)
                    throw new InvalidOperationException(Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.OBJECT_CLOSED));

                if (!m_bNotNull)
                    throw new OracleNullValueException();

                cmd = GetCmd(SQL_UpdateUDTFromRef);

                // The REF is added first and the new value second. Both carry m_typeName, so
                // customObj must map to the same type as the object the REF points to.
                Client.OracleParameter parmRef = new("REF", Client.OracleDbType.Ref, this, System.Data.ParameterDirection.Input);
                parmRef.UdtTypeName = m_typeName;
                cmd.Parameters.Add(parmRef);
                // customObj is passed through unchecked. Its conversion happens only when the
                // command executes.
                Client.OracleParameter parm = new("OBJECT", Client.OracleDbType.Object, customObj, System.Data.ParameterDirection.Input);
                parm.UdtTypeName = m_typeName;
                cmd.Parameters.Add(parm);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Client.OracleException.HandleError(OracleTraceLevel.Public, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.Update, e);
                throw;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }
                if (ProviderConfig.m_bTraceLevelPublic)
                    Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Update);
            }
        }

        /// <summary>
        /// BitConverter.ToString gives uppercase pairs joined by dashes, such as "0A-FF", and
        /// removing the dashes gives "0AFF". An empty array gives an empty string.
        /// </summary>
        internal static string ConvertBytesToHexString(byte[] refBytes) => BitConverter.ToString(refBytes).Replace("-", "");

        internal static int GetHexByte(char c)
        {
            // Maps one hex digit of either case to its value from 0 to 15. For example, 'c' gives
            // 12 and 'C' gives 12.
            if (c >= '0' && c <= '9')
                return c - '0';
            else if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            else if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;

            // Any other character, such as 'g' or a space, ends the conversion with this
            // exception.
            throw new InvalidOperationException();
        }

        internal static byte[] ConvertHexStrToBytes(string hex)
        {
            // Two characters make one byte, so a string of odd length has its last character
            // ignored. A null string throws when its Length is read.
            byte[] bytes = new byte[hex.Length / 2];

            for (int i = 0; i < hex.Length / 2; i++)
            {
                char c = hex[i * 2];
                // The first character of each pair becomes the high four bits. For "0aFF", pair 0
                // gives 0<<4 + 10 = 0x0A and pair 1 gives 15<<4 + 15 = 0xFF.
                bytes[i] = (byte)(GetHexByte(c) << 4);
                c = hex[i * 2 + 1];
                bytes[i] += (byte)(GetHexByte(c));
            }

            return bytes;
        }

        /// <summary>
        /// A length mismatch returns false at once. Otherwise the bytes are compared in order, and
        /// the first difference returns false.
        /// </summary>
        static bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
                return false;
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a stored procedure command on m_conn. The caller owns the command and must
        /// dispose it, as Delete and Update do in their finally blocks.
        /// </summary>
        internal Client.OracleCommand GetCmd(string cmdText)
        {
            Client.OracleCommand cmd = new(cmdText, m_conn) { CommandType = CommandType.StoredProcedure };
            return cmd;
        }

        internal void SetRefLocator(byte[] refLocator)
        {
            // The cached hex string is always dropped, so Value rebuilds it from whatever locator
            // follows.
            m_refHexString = null;
            // A non-empty locator replaces the current one and makes the REF non-null, but no
            // connection registration is added here.
            if ((refLocator != null) && (refLocator.Length != 0))
            {
                m_refLocator = refLocator;
                m_bNotNull = true;
            }
            else
            {
                // An empty or null locator turns the REF into NULL. It also leaves the
                // connection's close registration and drops the connection.
                if (m_conn != null)
                {
                    if (m_conn.m_oracleConnectionImpl != null)
                        m_conn.m_oracleConnectionImpl.DeregisterForConnectionClose(this);
                    m_conn = null;
                }
                m_refLocator = null;
                m_bNotNull = false;
            }
        }

        /// <summary>
        /// The disposing flag is true from Dispose() and false from the finalizer. Only the true
        /// path disposes m_cmd and drops the connection reference.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose);

            // First check whether it has been disposed.
            if (!m_bDisposed)
            {
                // To make the function "thread safe".
                lock (m_lock)
                {
                    // double check
                    if (!m_bDisposed)
                    {
                        try
                        {
                            // A NULL REF returns without setting m_bDisposed, and the finally
                            // block still runs SuppressFinalize, so a NULL REF never counts as
                            // disposed.
                            if (!m_bNotNull)
                                return;

                            // The flag is set before Close runs, so Close's own call to Dispose()
                            // does not repeat this work.
                            m_bDisposed = true;

                            // release all unmanaged resources
                            if (!m_bClosed)
                                Close();

                            // release all resources
                            if (disposing)
                            {
                                // This block runs only when disposing is true, that is, on a call
                                // from Dispose() and not from the finalizer.
                                if (m_cmd != null)
                                {
                                    m_cmd.Dispose();
                                    m_cmd = null;
                                }

                                m_conn = null;
                            }
                        }
                        catch (Exception e)
                        {
                            Client.OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose, e);
                            throw;
                        }
                        finally
                        {
                            // This runs on every path through the inner block, including the early
                            // return for a NULL REF and the finalizer path.
                            GC.SuppressFinalize(this);
                            if (ProviderConfig.m_bTraceLevelPrivate)
                                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Dispose);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the locator data and stops receiving connection-close handling, then triggers the
        /// dispose path if it has not yet run.
        /// </summary>
        internal void Close()
        {
            if (ProviderConfig.m_bTraceLevelPublic)
                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Entry, OracleTraceClassName.OracleRef, OracleTraceFuncName.Close);

            // A NULL REF is never marked closed, so its public members keep working after this
            // call.
            if (!m_bNotNull)
                return;

            if (!m_bClosed)
            {
                lock (m_lock)
                {
                    // double check
                    if (!m_bClosed)
                    {
                        try
                        {
                            // Clearing the locator, type name and cached hex means no later call
                            // can read stale REF data. m_bNotNull keeps its value, so IsNull still
                            // reports false.
                            m_refHexString = null;
                            m_typeName = null;
                            m_refLocator = null;
                        }
                        finally
                        {
                            // The finally block guarantees the closed flag and deregistration even
                            // if clearing the fields fails.
                            m_bClosed = true;
                            if (m_conn != null)
                            {
                                if (m_conn.m_oracleConnectionImpl != null)
                                    m_conn.m_oracleConnectionImpl.DeregisterForConnectionClose(this);
                                m_conn = null;
                            }

                            // When Close comes first, Dispose() runs Dispose(true). That call
                            // finds m_bClosed already set, so it skips Close and only disposes
                            // m_cmd and clears the connection.
                            if (!m_bDisposed)
                                Dispose();

                            if (ProviderConfig.m_bTraceLevelPublic)
                                Trace.Write(OracleTraceLevel.Public, OracleTraceTag.Exit, OracleTraceClassName.OracleRef, OracleTraceFuncName.Close);
                        }
                    }
                }
            }
        }       
    }
}
