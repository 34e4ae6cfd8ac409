using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Oracle.ManagedDataAccess.Types
{
	/// <summary>
	/// Exception class for accessing and performing an invalid operation on
	/// a null Custom object.
	/// </summary>
	[ComVisible(true)]
	[Serializable]
	public sealed class OracleNullValueException : OracleTypeException
	{
		/// <summary>
		/// Creates an instance of the OracleNullValueException class.
		/// </summary>
		public OracleNullValueException()
		{
            // The parameterless form carries the provider's own TYP_NULLVALUE number and the
            // matching resource message.
            m_number = Client.ResourceStringConstants.TYP_NULLVALUE;
            m_mesg = Client.OracleStringResourceManager.GetErrorMesg(Client.ResourceStringConstants.TYP_NULLVALUE);
		}

		/// <summary>
		/// Creates an instance of the OracleNullValueException class with
		/// a specified error message.
		/// </summary>
		/// <param name="message">A description of the error that occurred.</param>
		public OracleNullValueException(string message)
			: base(message)
		{
			// A caller-supplied message always gets error number 0, unlike the provider-raised
			// form.
			m_number = 0;
			m_mesg = message;
		}

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt when it is deserialized.
        /// </summary>
        protected OracleNullValueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
