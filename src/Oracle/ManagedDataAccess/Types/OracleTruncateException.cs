/*
 * Defines the exception for truncation errors in Oracle type handling. The default message is
 * looked up once, when the type is first used. The parameterless constructor pairs that message
 * with the truncate error number. The string constructor keeps the caller's text with number zero.
 */
namespace Oracle.ManagedDataAccess.Types
{
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.Serialization;


  /// <summary>
  /// Serializable works with the protected constructor, which restores state through the base type.
  /// </summary>
  [Serializable()]
  [ComVisible(true)]

  public sealed class OracleTruncateException : OracleTypeException
  {

    /*****************************************************************/
    /*                         Internal Variables                    */
    /*****************************************************************/
    
    internal static readonly string DefMesg;


    /*****************************************************************/
    /*                         Static Constructor                    */
    /*****************************************************************/

    static OracleTruncateException()
    {
      // The static constructor runs once, so every later instance reuses this cached text without
      // repeating the resource lookup.
      DefMesg = GetDefMesg();
    }


    /*****************************************************************/
    /*                         Public Constructors                   */
    /*****************************************************************/

     public OracleTruncateException()
    {
      m_number = Oracle.ManagedDataAccess.Client.ResourceStringConstants.TYP_ERR_TRUNCATE;
      m_mesg = DefMesg;
    }


    public OracleTruncateException(string message) : base(message)
    {
      // Zero here, unlike the parameterless constructor, means this instance does not carry the
      // truncate error number.
      m_number = 0;
      m_mesg = message;
    }
        

    /*****************************************************************/
    /*                         Protected Constructors                */
    /*****************************************************************/
    
    protected OracleTruncateException(SerializationInfo info, 
                                       StreamingContext context) : 
                     base(info, context)
    {
    }

  
    /*****************************************************************/
    /*                         Internal Methods                      */
    /*****************************************************************/
        
    internal static string GetDefMesg()
    {
      // Resolves the message keyed by the same constant that the parameterless constructor stores
      // as its number.
      return Oracle.ManagedDataAccess.Client.OracleStringResourceManager.GetErrorMesg(Oracle.ManagedDataAccess.Client.ResourceStringConstants.TYP_ERR_TRUNCATE);
    }


 }
}
