using System;
using System.Linq;

namespace Resources
{
	[Serializable()]
	/// <summary>
	/// This class is used to pass information back to the user.
	/// This is how error(s) are passed from deep within the server and eventually out to the user
	/// </summary>
	public class ResourceInfo
	{
		/// <summary>
		/// Thsi is the possibel mesaage levels
		/// </summary>
		public enum Level
		{
			/// <summary>
			/// Error, something bad happened
			/// </summary>
			Error,
			/// <summary>
			/// Warning, something may be wrong
			/// </summary>
			Warning,
			/// <summary>
			/// Information, just letting you know about something
			/// </summary>
			Information
		}
		
		
		/// <summary>
		/// Name of the server that is sending the error message
		/// </summary>
		public string Source = "";
		/// <summary>
		/// Never Implemented, but show in hex is when an error code needs to be shown in hex to the end user
		/// </summary>
		public bool bShowInHex;
		/// <summary>
		/// The message level, used by OPC Expert to determine where to show this message and if it should even show it
		/// </summary>
		public Level MessageLevel;
		/// <summary>
		/// The date and time the message occurrec at
		/// </summary>
		public DateTime Date;
		/// <summary>
		/// The error code that is associated with the message
		/// </summary>
		public uint ErrorCode;
		/// <summary>
		/// The computer this message is being sent to
		/// </summary>
		public string DestinationComputerName;
		/// <summary>
		/// The description of the message
		/// </summary>
		public string Description;
		/// <summary>
		/// The name of the Serever
		/// </summary>
		public string ServerName;
		/// <summary>
		/// The name of the computer the error came from
		/// </summary>
		public string ComputerName;
		/// <summary>
		/// This object is used to pass information back to the user or log the error message
		/// </summary>
		/// <param name="sServerName"></param>
		/// <param name="sComputerName"></param>
		public ResourceInfo(string sServerName, string sComputerName)
		{
			// Defaults to Warning rather than Error, so callers that only set a description
			// produce a warning-level message.
			MessageLevel = Level.Warning;
			Date = DateTime.Now;
			ErrorCode = 0;
			DestinationComputerName = "";
			Description = "";
			ServerName = sServerName;
			ComputerName = sComputerName;
			bShowInHex = false;
		}
		/// <summary>
		/// Creates a new default resource info object
		/// </summary>
		public ResourceInfo() : 
			this(null, null)
		{ }		
		/// <summary>
		/// Clones a resource info object
		/// </summary>
		/// <returns></returns>
		public ResourceInfo Clone()
		{
			// The copy is built through the two-argument constructor, so ServerName and
			// ComputerName are passed in and the remaining fields are copied one by one; Source is
			// not copied and stays at its default.
			ResourceInfo info2 = new ResourceInfo(ServerName, ComputerName);
			info2.MessageLevel = MessageLevel;
			info2.Date = Date;
			info2.ErrorCode = ErrorCode;
            info2.DestinationComputerName = DestinationComputerName;
            info2.Description = Description;
            info2.bShowInHex = bShowInHex;
			return info2;
		}
		/// <summary>
		/// Checks if the resource info is equal to the passed in object
		/// </summary>
		/// <param name="obj"> info object to compare to</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Two infos are equal when ErrorCode and Description match, regardless of level, date,
			// source or names; EnqueueIfUnique relies on this to drop repeated messages.
			// GetHashCode is not overridden to match.
			if (obj is ResourceInfo)
			{
				ResourceInfo info = (obj as ResourceInfo);
				if(info.ErrorCode == ErrorCode && info.Description == Description)
					return true;
				return false;
			}
			// For anything that is not a ResourceInfo this falls back to reference equality, so it
			// is false unless obj is this same instance.
			return base.Equals(obj);
		}
	}
}
