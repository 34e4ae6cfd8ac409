using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Oracle.ManagedDataAccess.Types
{
	/// <summary>
	/// Defines a specific .NET member in a user-defined type class to be mapping to an
	/// object attribute of the user-defined type in the Oracle database.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	[ComVisible(true)]
	public sealed class OracleObjectMappingAttribute : Attribute
	{
        static OracleObjectMappingAttribute() { }

        /// <summary>
        /// -1 means no index was given. An attribute built from a name keeps -1 here, and one built
        /// from an index keeps an empty name.
        /// </summary>
        internal int m_attrIndex = -1;

		internal string m_attrName = "";

		/// <summary>
		/// Specifies the mapped object attribute by index.
		/// </summary>
		/// <param name="attrIndex">
		/// Attribute index number. The attribute index is zero-based.
		/// </param>
		public OracleObjectMappingAttribute(int attrIndex)
		{
			// Zero-based: 0 maps the member to the first attribute of the object type.
			m_attrIndex = attrIndex;
		}

		/// <summary>
		/// Specifies the mapped object attribute by name.  Name is case sensitive and
		/// it is aligned to the name referenced in the user-defined type in the Oracle database.
		/// </summary>
		/// <param name="attrName">
		/// Attribute name
		/// </param>
		public OracleObjectMappingAttribute(string attrName)
		{
			// Matched case-sensitively against the attribute name of the database type.
			m_attrName = attrName;
		}

        /// <summary>
        /// Attribute index
        /// </summary>
        public int AttributeIndex => m_attrIndex;

        /// <summary>
        /// Attribute name
        /// </summary>
        public string AttributeName => m_attrName;
    }
}
