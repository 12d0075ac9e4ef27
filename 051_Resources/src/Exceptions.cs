/*
 * Defines the application's exception types. ExpertException carries one of three error-code enums
 * plus an optional message, and sets the base HResult from a code. AlreadyBrowsed and
 * ExcelMissingException only pass a message to ApplicationException.
 */
using System;

namespace Resources
{
	[Serializable]
	public class ExpertException : Exception
	{
		#region Fields
		public ServerErrorCode ServerCode;
		public ComputerErrorCode ComputerCode;
		public VirtualItemErrorCode VirtualItemCode;
        /// <summary>
        /// Backing value for Message. Constructors that take no message leave it null, so Message
        /// then returns null rather than the base default text.
        /// </summary>
        string m_message;
		#endregion

		public uint InnerHResult { get { return (uint)HResult; } }
		/// <summary>The HResult of a full archive (ServerErrorCode.ArchiveFull), which stops the archive adding series.</summary>
		public const uint LICENSE_ERROR_TO_MANY_READ_SERIES = (uint)ServerErrorCode.ArchiveFull;
		public override string Message { get { return m_message;} }
		#region Constructors

		public ExpertException()
		{
		}

		public ExpertException( ServerErrorCode ID )
		{
			ServerCode = ID;
			HResult = (int)ID;
		}

		public ExpertException( ServerErrorCode ID, string sMessage )
		{
			ServerCode = ID;
			this.m_message = sMessage;
			HResult = (int)ID;
		}

		public ExpertException( ServerErrorCode ID, uint iErrorCode )
		{
			ServerCode = ID;
			// HResult comes from iErrorCode rather than ID. In the default unchecked context, a
			// value above int.MaxValue such as 0x80000000 wraps to a negative int, and
			// InnerHResult casts it back to 0x80000000.
			HResult = (int)iErrorCode;
		}
		public ExpertException(ServerErrorCode ID, uint iErrorCode, String message) {
			ServerCode = ID;
			HResult = (int)iErrorCode;
			this.m_message = message;
		}

		public ExpertException( ComputerErrorCode ID )
		{
			ComputerCode = ID;
			HResult = (int)ID;
		}
		
		public ExpertException(ComputerErrorCode ID, uint iErrorCode)
		{
			ComputerCode = ID;
			HResult = (int)ID;
		}

		public ExpertException(VirtualItemErrorCode ID, string Message)
		{
			VirtualItemCode = ID;
            this.m_message = Message;
			HResult = (int)ID;
		}

		#endregion
	}

	//Special Exceptions

	public class AlreadyBrowsed : System.ApplicationException
	{
		public AlreadyBrowsed( string sMessage )
			: base( sMessage )
		{
		}
	}

	public class ExcelMissingException : System.ApplicationException
	{
		public ExcelMissingException(string sMessage)
            : base(sMessage)
		{
		}
	}

}
