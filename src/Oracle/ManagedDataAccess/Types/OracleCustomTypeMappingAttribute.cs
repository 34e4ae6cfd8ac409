using System;

namespace Oracle.ManagedDataAccess.Types
{
	/// <summary>
	/// This attribute is to be used when defining a custom mapping for a SQL Object, User Defined type in the database.
	/// A user defined class with this attribute can be mapped to an Oracle Object type where a method(s) are decorated
	/// with the OracleObjectMapping attribute
	/// Example:
	///    [OracleCustomTypeMappingAttribute("EMPLOYEE_TYPE")]
	///    public class MyEmployee : IOracleCustomType, IOracleCustomTypeFactory, IOracleArrayTypeFactory
	///    {
	///        [OracleObjectMappingAttribute("EMPLOYEE_ID")]
	///        public Int32 EmployeeID;
	///        [OracleObjectMappingAttribute("EMPLOYEE_NAME")]
	///        public string EmployeeName;
	///        public IOracleCustomType CreateObject()
	///        {
	///            return new MyEmployee();
	///        }
	///    }
	/// </summary>
	[AttributeUsage((AttributeTargets.Class | AttributeTargets.Struct), AllowMultiple = false, Inherited = false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public sealed class OracleCustomTypeMappingAttribute : System.Attribute
	{
		// Mapped Database UDT Name
		internal string m_udtTypeName;

		/// <summary>
		/// Example:
		///    OracleCustomTypeMapping("SCOTT.EMPLOYEE_TYPE")
		/// </summary>
		/// <param name="udtTypeName">
		/// Name of the database UDT this attribute is being associated with
		/// </param>
		public OracleCustomTypeMappingAttribute(string udtTypeName)
		{
			// Null and empty are rejected separately: null raises ArgumentNullException naming the
			// parameter, while "" raises a bare ArgumentException. A whitespace-only name such as
			// " " passes both checks and is stored as given.
			if (udtTypeName == null)
				throw new ArgumentNullException("udtTypeName");
			if (udtTypeName == "")
				throw new ArgumentException();
			// Only non-empty names reach this field, so UdtTypeName never returns null or "" for a
			// constructed attribute. The name is kept as passed, e.g. "SCOTT.EMPLOYEE_TYPE", with
			// no trimming or case change.
			m_udtTypeName = udtTypeName;
		}

		// Database UDT type name which is mapped to the .NET type this attribute is associated with
		public string UdtTypeName { get  { return m_udtTypeName; } }
	}
}
