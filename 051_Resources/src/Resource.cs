/*
 * Defines the abstract base for every browsable resource in a tree of networks, computers,
 * servers, branches and items, holding naming, parent link, state and a per-resource message
 * queue. Names come from UserFriendlyName, which an alias overrides while ReferToAlias is set, and
 * setting the alias also rewrites the last DirectoryPath entry. Property changes pass through
 * OnPropertyChanged, which pushes HasItems up the Parent chain and raises PropertyChanged for
 * every other name. CheckException turns an exception into an error code and a readable diagnosis,
 * can queue it in ResourceInfo, and then signals listeners through SendMessage. Clone deep-copies
 * through binary serialization, and two static helpers resolve embedded assemblies and map type
 * names to numeric IDs.
 */
namespace Resources
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using CommonInterfaces;
	using CommonInterfaces.Modals;
	using System.Diagnostics;
	using System.Resources;
	using Org.Eclipse.Tahu.Protobuf;

	/// <summary>
	/// Specifies the base class for all resource objects (OPCItem, OPCBranch, OPCServer, EComputer, ENetwork).
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Type={GetType().Name} - {UserFriendlyName} ({BrowsePath})")]
	[Serializable]
    public abstract class Resource : INotifyPropertyChanged, ISparkplugB
	{
		/// <summary>
		/// Excluded from serialization, so a deserialized copy starts with null here; the
		/// ResourceInfo getter recreates the queue the first time it is read.
		/// </summary>
		[NonSerialized]
		private ResourceQueue m_resourceInfo = new ResourceQueue(); // the message queue for this particular resource.  This is defined here so that any class down the inheritance chain can access

        /// <summary>
        /// Specifies the state of the base.
        /// </summary>
        public enum BaseState
	    {
		    /// <summary>
		    /// Specifies that the data source is disconnected.
		    /// </summary>
		    Disconnected,

		    /// <summary>
		    /// Specifies that the data source is undergoing troubleshooting.
		    /// </summary>
		    TroubleShooting,

		    /// <summary>
		    /// Specifies that the data source has problems.
		    /// </summary>
		    Fail,

		    /// <summary>
		    /// Specifies that the state is normal.
		    /// </summary>
		    None,

		    /// <summary>
		    /// Specifies that the data source is not connected or ready.
		    /// </summary>
		    Waiting,
		    Reconnected
	    }

		/// <summary>
		/// Raw alias text; UserFriendlyName returns it only while m_refertoalias is true, and a
		/// non-null empty string still counts as an alias.
		/// </summary>
		private string alias;
		/// <summary>
		/// Default name, written through the protected UserFriendlyName setter or UpdateName;
		/// GetOriginalName always returns this value and ignores any alias.
		/// </summary>
		private string userfriendlyname;
		private bool m_refertoalias = false;
		/// <summary>
		/// Written only through the protected Browsed setter, so derived classes decide when a
		/// resource counts as browsed.
		/// </summary>
		private bool m_browsed = false;
		/// <summary>
		/// Backing flag for HasItems; the setter writes here first and then pushes the value to the
		/// parent.
		/// </summary>
		private bool _HasItems;
		/// <summary>
		/// Backing value for BState; the constructor writes it directly, so no change event fires
		/// during construction.
		/// </summary>
		private BaseState _BaseState;
		/// <summary>
		/// Caller-owned object that is serialized with the resource, so Clone throws if it is not
		/// serializable.
		/// </summary>
		private object tag;
		/// <summary>
		/// Exposed through DirectoryPathSeparator; this class only stores it and never uses it to
		/// join DirectoryPath.
		/// </summary>
		private string separator = "->";
		/// <summary>
		/// Each concrete resource implements these members; nothing in this base class calls them,
		/// so their contracts are set by the derived types and their callers.
		/// </summary>
		public abstract object ShallowCopy();
		public abstract void Delete();
		public abstract List<Resource> Browse();
		public abstract List<Resource> EnumerateResources();
		public abstract List<Resource> GetChildResources();

        /// <summary>
        /// Sparkplug B metric object
        /// </summary>
        [field: NonSerialized]
        public Payload.Types.Metric IMetric { get; set; } = new Payload.Types.Metric();
        /// <summary>
        /// Sparkplug B payload object
        /// </summary>
        [field: NonSerialized]
        public Payload IPayload { get; set; } = new Payload();

        public string DirectoryPathSeparator { get => separator; set => separator = value; }

		/// <summary>
		/// Specifies the alias name for the resource
		/// </summary>
		public virtual string Alias
		{
			get => alias;
			// Stores the alias and, when a path exists, replaces the last DirectoryPath entry with
			// one that carries the alias and this object's runtime type. For example, on an
			// EComputer the path [(ENetwork,"LAN"),(EComputer,"PC1")] with alias "Plant" becomes
			// [(ENetwork,"LAN"),(EComputer,"Plant")]. An empty path is left empty, and no
			// PropertyChanged is raised.
			set
			{

				alias = value;
				if (DirectoryPath.Count > 0)
				{
					// Removing before adding keeps the path length the same.
					DirectoryPath.RemoveAt(DirectoryPath.Count - 1);
					DirectoryPath.Add(new BrowseObject(this.GetType(), value));
				}
			}
		}

		/// <summary>
		/// Get or set whether to refer to the given alias name.
		/// </summary>
		/// <value>
		/// true: Refer to the assigned alias name.\n
		/// false: Refer to the default name.
		/// </value>
		public bool ReferToAlias { get => m_refertoalias; set => m_refertoalias = value; }

		/// <summary>
		/// Gets whether the resource has been browsed.
		/// </summary>
		public bool Browsed
		{
			get { return m_browsed; }
			protected set { m_browsed = value; }
		}

		/// <summary>
		/// Gets the friendly name of the resource
		/// </summary>
		public string UserFriendlyName
		{
			// Example: with alias "Pump A" and default "Sim (X.1)", a true ReferToAlias returns
			// "Pump A"; a false flag or a null alias returns "Sim (X.1)".
			get
			{
				//If an Alias was given, return it instead of the default name.
				if (alias != null && m_refertoalias == true)
				{
					return alias;
				}
				else
				{
                    return userfriendlyname;

                }
			}
			// Writes only the default name; a set alias still wins on read while ReferToAlias is
			// true.
			protected set
			{
				userfriendlyname = value;
			}
		}


		/// <summary>
		/// Gets the Original Name of the resource
		/// </summary>
		public string GetOriginalName => userfriendlyname;

        /// <summary>
        /// Gets or sets the parent of this resource
        /// </summary>
        public Resource Parent { get; set; }

		/// <summary>
		/// Gets or sets the base state
		/// </summary>
		public BaseState BState
		{
			get
			{
				return _BaseState;
			}
			// Compares before assigning, so the event fires only on a real change: assigning the
			// same state twice raises at most once. Subscribers receive the name "BaseState", not
			// "BState".
			set
			{
				bool bOK = (_BaseState != value);
				_BaseState = value;
				if (bOK) this.OnPropertyChanged(this, new PropertyChangedEventArgs("BaseState"));
			}
		}

		/// <summary>
		/// Gets or sets the tag for this resource
		/// </summary>
		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>
		/// Gets or sets the message information to be sent to the message service.
		/// </summary>
		public ResourceQueue ResourceInfo
		{
			// Lazily rebuilds the queue when the field is null, as it is after Clone or after null
			// was assigned, so this getter never returns null.
			get
			{
				if (m_resourceInfo != null)
					return m_resourceInfo;
				else
					return m_resourceInfo = new ResourceQueue();
			}
			// Accepts null; the next read then creates a fresh, empty queue.
			set
			{
				m_resourceInfo = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the resource has items
		/// </summary>
		public bool HasItems
		{
			get
			{
				return _HasItems;
			}
			// Raises on every assignment, even when the value does not change. OnPropertyChanged
			// turns the change into an assignment to Parent.HasItems, which repeats the same step,
			// so the value climbs the parent chain to the root. The parent takes the child's value
			// as given, so a child set to false also sets its parent to false.
			set
			{
				_HasItems = value;
				this.OnPropertyChanged(this, new PropertyChangedEventArgs("HasItems"));
			}
		}

		/// <summary>
		/// Gets or sets the "browse path", which is a series of branch names and item names delimited by ".".
		/// </summary>
		/// <example>
		/// sBrowsePath = AAA.BBB.CCC
		/// </example>
		public string BrowsePath { get; internal set; }
		/// <summary>
		/// Gets or sets directory path of the resource, but non OPC specific) names (internal use only).
		/// </summary>
		public List<BrowseObject> DirectoryPath { get; protected set; }

		/// <summary>
		/// Sets up an empty path, no items, state None and an empty name. The HasItems assignment
		/// calls the virtual OnPropertyChanged before any derived constructor body runs, so an
		/// override sees a partly built object; with Parent still null, the base version does
		/// nothing. The queue assignment replaces the instance made by the field initializer.
		/// </summary>
		public Resource()
		{
			// Created first because the Alias setter reads DirectoryPath.Count and would throw on
			// a null list.
			DirectoryPath = new List<BrowseObject>();
			HasItems = false;
			_BaseState = BaseState.None;
			UserFriendlyName = "";
			ResourceInfo = new ResourceQueue();
		}
		/// <summary>
		/// The handler list is not serialized, so a copy made by Clone starts with no subscribers,
		/// and serialization does not follow subscriber objects.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Routes by property name. "HasItems" is never raised on this object's own
		/// PropertyChanged; it is only copied to the parent. Every other name, including
		/// "BaseState" and "MessageInfo", goes straight to subscribers. A root's HasItems change
		/// therefore reaches no listener through this path; CallPropertyChanged bypasses the
		/// routing.
		/// </summary>
		protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            // Bubble "HasItems" property changes up the tree
			if (edata.PropertyName == "HasItems")
			{
                // Assigning through the parent's setter re-enters OnPropertyChanged on the parent,
                // which gives one call per ancestor.
                if(Parent != null) Parent.HasItems = HasItems;
			}
			else
            {
				// The null-conditional call skips raising when no one has subscribed.
				PropertyChanged?.Invoke(sender, edata);
			}
		}

        /// <summary>
        /// Manually call the const PropertyChagned event. Useful if events are not cascading for some reason
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="edata"></param>
        protected void CallPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
			// Raises directly without the HasItems redirect, so any name, "HasItems" included,
			// reaches this object's subscribers.
			PropertyChanged?.Invoke(sender, edata);
		}
		

		/// <summary>
		/// Signals "MessageInfo" so that listeners know to read ResourceInfo. CheckException
		/// enqueues first and calls this afterwards, so the message is already queued when handlers
		/// run.
		/// </summary>
		protected void SendMessage()
		{
			this.OnPropertyChanged(this, new PropertyChangedEventArgs("MessageInfo"));
		}

		/// <summary>
		/// Starts as null and is only stored here; nothing in this class reads it.
		/// </summary>
		public string BrowsePathAlias { get; set; } = null;

        #region Logic

        /// <summary>
        /// Returns this object represented by simple format
        /// </summary>
        /// <returns>This object represented by simple format.</returns>
        /// <example>
        /// For example, that:\n
        /// "string value of sUserFriendlyName = OPC.SW.1 (OPCNAME)"\n
        /// "parent = \"friendly name of parent\" + (identifier of parent)\n
        /// "string value of stringconnection = "
        /// </example>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "CommonSupport.Element.SplitAssignment(System.String,System.String[],System.Char,System.Boolean)")]
		public override string ToString()
		{
			// Builds a multi-line dump and prints "null" for missing values. Parent is rendered
			// with its own ToString, so each ancestor's full dump is nested inside, one level per
			// ancestor up to the root.
			string buffer = "";

			buffer += string.Format("sUserFriendlyName = {0}", UserFriendlyName == null ? "null" : UserFriendlyName);
			buffer += Environment.NewLine;
			buffer += string.Format("Parent = {0}", Parent == null ? "null" : Parent.ToString());
			buffer += Environment.NewLine;
			buffer += string.Format("sUserFriendlyName = {0}", UserFriendlyName == null ? "null" : UserFriendlyName);
			buffer += Environment.NewLine;
			buffer += string.Format("Tag = {0}", Tag == null ? "null" : Tag);
			buffer += Environment.NewLine;
			// An enum's ToString gives the member name, such as "None".
			buffer += string.Format("BState = {0}", BState.ToString());
			buffer += Environment.NewLine;
			buffer += string.Format("HasItems = {0}", HasItems.ToString());
			buffer += Environment.NewLine;
			buffer += string.Format("sDirectoryPath = {0}", BrowsePath == null ? "null" : BrowsePath);
			buffer += Environment.NewLine;

			return buffer;
		}

        #endregion






		/// <summary>
		/// What kind of resource this is, in words for messages ("computer", "OPC UA server",
		/// "folder" ...); capitalize starts it with a capital letter.
		/// </summary>
		public string GetResourceTypeString(bool capitalize)
		{
			// The tests run from top to bottom and the first match wins, so a class that also
			// passes a later, more general check gets the earlier label. A resource that matches
			// none gets "resource".
			string type;
			if (this is ENetwork) type = "network";
			else if (this is EWorkGroup) type = "workgroup";
			else if (this is EComputer) type = "computer";
			else if (this is OPCServer) type = "OPC DA server";
			else if (this is HDAServer) type = "OPC HDA server";
			else if (this is AEServer) type = "OPC AE server";
			else if (this is UAServer) type = "OPC UA server";
			else if (this is XiServer) type = "OPC Xi server";
			else if (this is OpcXmlServer) type = "OPC XML-DA server";
			else if (this is EServer) type = "server";
			else if (this is EBranch) type = "folder";
			else if (this is EItem) type = "item";
			else type = "resource";
			// Example: for an EComputer, capitalize set to true gives "C" + "omputer" =
			// "Computer", and false returns "computer" unchanged. Every label is non-empty, so
			// type[0] always exists.
			return capitalize ? char.ToUpper(type[0]) + type.Substring(1) : type;
		}

        /// <summary>
        /// A virtual method that is used to update a resource's description (and therefore its UserFriendlyName)
        /// </summary>
        /// <param name="progID">The resource's ProgID</param>
        /// <param name="description">The resource's description</param>
        /// <param name="browsepath">Optional. Set the browse path</param>
		public virtual void UpdateName(string progID, string description, string browsepath = null)
		{
			// Example: description "Simulation Server" and progID "Sim.1" give "Simulation Server
			// (Sim.1)"; a null description gives " (Sim.1)". A null browsepath leaves BrowsePath
			// unchanged, while any other value, an empty one included, replaces it.
			UserFriendlyName = description + " (" + progID + ")";
			if (browsepath != null)
				BrowsePath = browsepath;
		}






		/// <summary>
		/// Diagnoses the resource and determines the exception.
		/// </summary>
		/// <remarks>
		/// </remarks>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity")]
		public virtual string CheckException(Exception e, bool bSendMessage)
		{
			// Finds a computer name from the resource's place in the tree, logs, builds a
			// ResourceInfo with an error code, and appends a diagnosis chosen by that code. It
			// then optionally queues the message and notifies listeners, and finally logs and
			// returns the text. Resources of other types keep "N/A" as the name.
			Resource myresource = this;
			string sGameLeaderName = "N/A";
			// These are separate if statements, so the last one that matches decides; a branch
			// takes the name of its server's computer.
			if (this is EComputer) sGameLeaderName = myresource.UserFriendlyName;
			if (this is EServer) sGameLeaderName = (this as EServer).Computer.UserFriendlyName;
			if (this is EBranch) sGameLeaderName = (this as EBranch).Server.Computer.UserFriendlyName;

			Debugging.LogTrace.WriteError("OPC Expert could not establish a proper connection with \"" + UserFriendlyName + "\"");
			Debugging.LogTrace.WriteError("Exception not handled in derived class, checking exception in " + typeof(Resource).Name + " class. Exception:" + Environment.NewLine + e.ToString());

			ResourceInfo MessageInfo = new ResourceInfo("N/A", sGameLeaderName);
			// Source records the runtime type name, for example "EComputer" rather than
			// "Resource".
			MessageInfo.Source = GetType().Name;
			// The namespace prefix picks the ResourceInfo type, because inside this class the bare
			// name ResourceInfo also names the queue property.
			MessageInfo.MessageLevel = Resources.ResourceInfo.Level.Error;

			// Result-ID exceptions carry their own code; any other exception is mapped through
			// Marshal.GetHRForException.
			if (e is Opc.ResultIDException)
			{
				MessageInfo.ErrorCode = (uint)((e as Opc.ResultIDException).Result.Code);
			}
			else
			{
				// The signed HRESULT is cast to uint without an overflow check, so -2147024891
				// becomes 2147942405, which is 0x80070005 and selects the access-denied case.
				MessageInfo.ErrorCode = (uint)Marshal.GetHRForException(e);
			}

			MessageInfo.Description = "OPC Expert could not establish a proper connection with \"" + UserFriendlyName + "\".";
			MessageInfo.Description += Environment.NewLine;
			// "X2" pads the value to at least two hex digits, so 0x5 prints "05" and 0x80070005
			// prints "80070005".
			MessageInfo.Description += "The error code was \"0x" + MessageInfo.ErrorCode.ToString("X2") + "\"";
			MessageInfo.Description += Environment.NewLine;

			// Each case appends guidance to the header built above, except the RPC case, which
			// replaces the whole Description. Codes without a case fall to default, which quotes
			// the exception message.
			switch (MessageInfo.ErrorCode)
			{
				// unexpected result from the server
				case 0x87000010:
					MessageInfo.Description += string.Format(Environment.NewLine + "OPC Expert received an unexpected result from the the {0} server.", MessageInfo.ServerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "Cause: This is likely due to any of the following:");
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- When a server is not OPC compliant.");
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- When OPC Expert does not support a certain feature for the server type.");
					MessageInfo.Description += string.Format(Environment.NewLine + "Suggested action: Contact the {0} server's vendor.", MessageInfo.ServerName);
					break;

				// access denied
				case 0x80070005: // E_ACCES
					// The DCOM target depends on the type. For a server it is the server's own
					// name on its computer, as it is for a branch or item of that server; for a
					// computer it is OpcEnum on that computer.
					EComputer clrthis = null;
					string sBody = "";
					// sBody is the name used in the DCOM permission steps, and clrthis is the
					// computer those steps refer to.
					if (this is EServer)
					{
						sBody = UserFriendlyName;
						clrthis = (this as EServer).Computer;
					}
					else if (this is EComputer)
					{
						sBody = "OpcEnum";
						clrthis = this as EComputer;
					}
					else if (this is EBranch || this is EItem)
					{
						EServer server = (this is EBranch) ? (this as EBranch).Server : (this as EItem).Server;
						sBody = server.UserFriendlyName;
						clrthis = server.Computer;
					}
					MessageInfo.Description += string.Format("OPC Expert (executing under the \"{1}\" user account) was able to reach the computer called {0}, but not permitted to establish a connection.", clrthis.UserFriendlyName, Environment.UserName);

					// Simple File Sharing is checked before DCOM; when it is on, the DCOM checks
					// are skipped entirely.
					if (EComputer.SimpleFileSharingEnabled())
					{
						MessageInfo.Description += Environment.NewLine + "Possible cause: This computer is using Simple File Sharing.";
						MessageInfo.Description += Environment.NewLine + "Suggested action: Disable Simple File Sharing on this computer.";
					}
					else
					{
						// DCOM must be available on this machine before the SMB diagnosis of the
						// target runs; otherwise the text explains how to enable DCOM locally.
						bool cond1 = clrthis.DcomAvailableLocal();
						if (cond1)
						{
							bool bAccessDenied = false;
							// DiagnoseConnection reports through the ref flag whether access was
							// denied. Only then are the two permission procedures appended;
							// otherwise its result text is added after a space.
							string sResult = clrthis.DiagnoseConnection(EComputer.Diagnosis.SMB, ref bAccessDenied);
							if (bAccessDenied)
							{
								MessageInfo.Description += string.Format(Environment.NewLine + "Access denial was likely because of the following on {0}:", clrthis.UserFriendlyName);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t- Possible cause #1: The \"{0}\" user account does not have launch, activation, or access permissions in DCOM's computer-wide security limits.  Repair procedure:", Environment.UserName);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Use a different user account.  Otherwise, proceed below...");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Refer to the computer called \"{0}\"", clrthis.UserFriendlyName);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Click the Start button and select \"Run...\"");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Type \"DCOMCNFG\" and click the OK button");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Refer to the \"Component Services\" window");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Navigate to");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Console Root");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Component Services");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Computers");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Right-click \"My Computer\" and select Properties");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Refer to the \"My Computer Properties\" dialog box");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Select the Security tab");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Click on each of the buttons and complete the following");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Remove every access control entry");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Add \"Authenticated Users\" and check all the \"allow\" checkboxes");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Add \"ANONYMOUS LOGON\" and check all the \"allow\" checkboxes");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Click OK");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Click the OK button to accept the permissions");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Click the OK button to accept the changes you made to \"My Computer Properties\"");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Restart {0}", clrthis.UserFriendlyName);
								MessageInfo.Description += string.Format(Environment.NewLine);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t- Possible cause #2: The \"{0}\" user account does not have launch, activation, or access permissions for {1}.  Repair procedure:", Environment.UserName, sBody);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Use a different user account.  Otherwise, proceed below...");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Refer to the computer called \"{0}\"", clrthis.UserFriendlyName);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Click the Start button and select \"Run...\"");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Type \"DCOMCNFG\" and click the OK button");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Refer to the \"Component Services\" window");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Navigate to");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Console Root");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Component Services");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Computers");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- My Computer");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- DCOM Config");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Inside DCOM Config, find \"{0}\"", sBody);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Right-click \"{0}\" and select Properties", sBody);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Refer to the \"{0} Properties\" dialog box", sBody);
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Select the Security tab");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Click on each of the buttons and complete the following");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t\t- Remove every access control entry");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t\t- Add \"Authenticated Users\" and check all the \"allow\" checkboxes");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t\t- Add \"ANONYMOUS LOGON\" and check all the \"allow\" checkboxes");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t\t- Click OK");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Click the OK button to accept the permissions");
								MessageInfo.Description += string.Format(Environment.NewLine + "\t- In Task Manager on " + clrthis.UserFriendlyName + ", end the {0} process", sBody);

							}
							else
								MessageInfo.Description += " " + sResult;
						}
						else
						{
							MessageInfo.Description += string.Format(Environment.NewLine + "Access denial was due to the following:");
							// Environment.MachineName names the local machine here, not clrthis,
							// because this branch runs when DCOM is unavailable locally.
							MessageInfo.Description += string.Format(Environment.NewLine + Environment.NewLine + "Cause: Communication failed because DCOM is disabled on {0} (this computer).", Environment.MachineName);
							MessageInfo.Description += string.Format(Environment.NewLine + Environment.NewLine + "Suggested action: Repair procedure on {0}(this computer):", Environment.MachineName);
							MessageInfo.Description += string.Format(Environment.NewLine + "\t- Click the Start button and select \"Run...\"");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t- Type \"DCOMCNFG\" and click the OK button");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t- Refer to the \"Component Services\" window");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- Navigate to");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Console Root");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Component Services");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Computers");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Right-click \"My Computer\" and select Properties");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Refer to the \"My Computer Properties\" dialog box");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t- In the Default Properties tab");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Ensure the \"Enable Distributed COM on this computer\" checkbox is checked");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t\t\t- Click the OK button to accept the changes");
							MessageInfo.Description += string.Format(Environment.NewLine + "\t- Restart {0} (this computer)", Environment.MachineName);
						}
					}

					break;

				// unknown authentication level
				case 0x800706D4:
					MessageInfo.Description += "Possible cause: The authentication level is unknown.";
					break;

				// user account is disabled
				case 0x80070533:
					MessageInfo.Description += Environment.NewLine + string.Format("The user account used by the OPC server on {0} is disabled on this computer.", MessageInfo.ComputerName);
					MessageInfo.Description += Environment.NewLine;
					MessageInfo.Description += Environment.NewLine + string.Format("Repair procedure on this computer");
					MessageInfo.Description += Environment.NewLine + ("\t- Click Start");
					MessageInfo.Description += Environment.NewLine + ("\t- Right-click \"My Computer\"");
					MessageInfo.Description += Environment.NewLine + ("\t- In \"Computer Management\", navigate to:");
					MessageInfo.Description += Environment.NewLine + ("\t\t- Computer Management (local)");
					MessageInfo.Description += Environment.NewLine + ("\t\t- System Tools");
					MessageInfo.Description += Environment.NewLine + ("\t\t- Local Users and Groups");
					MessageInfo.Description += Environment.NewLine + ("\t\t- Users");
					MessageInfo.Description += Environment.NewLine + ("\t- Right-click the OPC server's user account");
					MessageInfo.Description += Environment.NewLine + ("\t- Select \"Properties\" from the menu");
					MessageInfo.Description += Environment.NewLine + ("\t- Uncheck \"Account is disabled\"");
					MessageInfo.Description += Environment.NewLine + ("\t- Click OK");

					break;

				// password expired or must be changed
				case 0x80070532:
				// Both codes share one text through the fall-through from the empty case above.
				case 0x80070773:
					MessageInfo.Description += Environment.NewLine + "Possible cause: This is usually caused by an expired password, or a password mismatch.";
					MessageInfo.Description += Environment.NewLine;
					MessageInfo.Description += Environment.NewLine + "Suggested action: Reset a user's password as per the following:";
					MessageInfo.Description += Environment.NewLine + ("\t- Find the OPC server's user account on the \"" + MessageInfo.ComputerName + "\" computer");
					MessageInfo.Description += Environment.NewLine + ("\t- Reset the password for the above account on this computer");
					break;

				// unspecified failure
				case 0x80004005: // E_FAIL
					MessageInfo.Description += string.Format(Environment.NewLine + "Cause: This is likely due to any of the following:");
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- The OPC server was suddenly terminated (through Windows Task Manager for example), or");
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- Either this computer or {0} is not properly setup for OPC.", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "Suggested action: use REGSVR32.EXE to register OPCPROXY.DLL and OPCCOMN_PS.DLL on both this computer and {0}.", MessageInfo.ComputerName);
					break;

				// user account failure for opc enum
				case 0x8000401A:
					MessageInfo.Description += string.Format(Environment.NewLine + "There is a problem with the user account used for OPC Enum on {0}.", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "The most common cause is the identity setting for OPC Enum in DCOMCNFG on {0}, which may be set to:", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- \"The interactive user\", but no one is currently logged on to {0}", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "\t- \"This user\", but the named user no longer exists on {0}", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + Environment.NewLine + "In these cases, the easiest repairs are as follows:");
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 1: Ensure the named user exists on {0}", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 2: Leave the identity to \"the interactive user\", but ensure an administrator is always logged on (not recommended).");
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 3: Change the identity setting for {0} and configure DCOM accordingly.", UserFriendlyName);
					MessageInfo.Description += string.Format(Environment.NewLine + "OPC Expert recommends using either \"this user\" or \"system account\".");
					break;

				// path not found
				case 0x80070003:
					MessageInfo.Description += string.Format(Environment.NewLine + "OPC Expert could not launch {0} because DCOM could not find the server.", MessageInfo.ServerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "This DCOM error occurs when users attempt to connect to {0}, but DCOM uses the wrong name for the {0} folder (directory).", MessageInfo.ServerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "The problem occurred on {0}.", MessageInfo.ComputerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "The following will help you repair the problem:");
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 1: Reinstall the {0}.", MessageInfo.ServerName);
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 2: Rename the folder to the correct folder name.");
					MessageInfo.Description += string.Format(Environment.NewLine + "Option 3: Find the appropriate registry keys and change them manually.");

					break;

				case 0x80070057: // E_INVALIDARG
					MessageInfo.Description += string.Format("One or more arguments are invalid.  Therefore, some of the requested interfaces are not supported.");
					MessageInfo.Description += string.Format(Environment.NewLine + "Cause: This is caused by a problem on this computer.");
					MessageInfo.Description += string.Format(Environment.NewLine + "Suggested action: Restart OPC Expert.  If this problem continues, contact LORSATO for help on your specific application.");
					break;


				case 0x80070424: // ERROR_SERVICE_DOES_NOT_EXIST
					MessageInfo.Description += Environment.NewLine + string.Format("The specified service does not exist as an installed service (Registry available but not service)");
					MessageInfo.Description += Environment.NewLine + string.Format("Suggested actions:");
					MessageInfo.Description += Environment.NewLine + string.Format("\t- Restart the service");
					MessageInfo.Description += Environment.NewLine + string.Format("\t- Try Re-installing the service");
					break;

				// server could not be reached
				case 0x800706BA: // RPC server unavailable
				case 0x87000100:
					// Both names start empty and are filled only for computers and servers. For a
					// computer, the message's ServerName is the target; for a server, its own name
					// is.
					string rpcps = "";
					string servername = "";

					if (this is EComputer)
					{
						servername = UserFriendlyName;
						rpcps = MessageInfo.ServerName;
					}
					else if (this is EServer)
					{
						servername = (this as EServer).Computer.UserFriendlyName;
						rpcps = UserFriendlyName;
					}
					// An "N/A" target switches to wording about the enumeration service. In both
					// forms the assignment overwrites Description, so the header lines and the
					// error code added earlier are dropped.
					if (rpcps == "N/A")
						MessageInfo.Description = "Problem: OPC Expert could not connect to OpcEnum (used to browse OPC servers) on computer \"" + servername + "\".";
					else
						MessageInfo.Description = "Problem: OPC Expert could not connect to " + rpcps + " on the " + servername + " computer.";
					MessageInfo.Description += Environment.NewLine;
					MessageInfo.Description += Environment.NewLine + "Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and computer \"" + servername + "\". In both cases, OPC Expert is unable to get network access to \"" + servername + "\".";
					MessageInfo.Description += Environment.NewLine;
					MessageInfo.Description += Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on computer called " + servername + ".";

					break;

				case 0x800706B9:
					MessageInfo.Description += Environment.NewLine + string.Format("Cause: This is likely because DCOM tried to open a port to connect to {0}, but Windows did not permit the action.", MessageInfo.ComputerName);
					MessageInfo.Description += Environment.NewLine + string.Format("Suggested actions:");
					MessageInfo.Description += Environment.NewLine + string.Format("\t- Temporarily disable the firewall on {0}, or", MessageInfo.ComputerName);
					MessageInfo.Description += Environment.NewLine + string.Format("\t- Check your DCOM settings on {0} to ensure you assigned the correct ports, or", MessageInfo.ComputerName);
					MessageInfo.Description += Environment.NewLine + string.Format("\t- Add more port exceptions to the firewall on {0} to ensure more ports are available", MessageInfo.ComputerName);
					break;

				case 0xC0000005:
					MessageInfo.Description += Environment.NewLine + string.Format("OPC Expert encountered a memory access violation.");
					MessageInfo.Description += Environment.NewLine + string.Format("Suggested action: Restart OPC Expert, and try this again.");
					MessageInfo.Description += Environment.NewLine + string.Format("If this problem persists, please contact LORSATO with this information so we can enhance OPC Expert.");
					break;

				// default
				default:
					// Unlisted codes land here; the exception's own message is added inside <i>
					// tags after the hex code.
					MessageInfo.Description += string.Format(Environment.NewLine + "OPC Expert did not categorize this error yet.");
					MessageInfo.Description += string.Format(Environment.NewLine + "Windows reports error 0x" + MessageInfo.ErrorCode.ToString("X2") + " as: ");
					MessageInfo.Description += Environment.NewLine + "<i>" + e.Message + "</i>";
					MessageInfo.Description += string.Format(Environment.NewLine);
					MessageInfo.Description += string.Format(Environment.NewLine + "Please contact LORSATO with this information so we can enhance OPC Expert.");
					break;
			}

			// Only when asked is the message queued through EnqueueIfUnique and the listeners
			// notified. Without bSendMessage nothing is queued and no event fires, but the logging
			// and the return value stay the same.
			if (bSendMessage)
			{
				ResourceInfo.EnqueueIfUnique(MessageInfo);
				SendMessage();
			}
			// Logged whether or not the message was sent.
			Debugging.LogTrace.WriteError("Resource.cs CheckException method defines this error as: " + Environment.NewLine + MessageInfo.Description);

			return MessageInfo.Description;
		}

		/// <summary>
		/// Diagnoses without queuing or notifying; only logs and returns the text.
		/// </summary>
		/// <summary>Logs the caller's message with the exception, then checks the exception as CheckException(e, false) does.</summary>
		public string CheckException(Exception e, string message)
		{
			// Logs the caller's text joined to the exception message with a space, then diagnoses
			// without queuing or notifying.
			Debugging.LogTrace.WriteError(message + " " + e.Message);
			return CheckException(e, false);
		}
		/// <summary>
		/// Shorthand for CheckException(e, false). Because that overload is virtual, a derived
		/// override also handles calls made here and through the string overload.
		/// </summary>
		public string CheckException(Exception e)
		{
			return CheckException(e, false);
		}

		/// <summary>
		/// Deep-copies through a binary round trip in memory. Everything serializable reachable
		/// from this object, Parent and Tag included, is copied, so the clone gets its own copy of
		/// the ancestor chain. Fields marked NonSerialized, such as the queue, metric, payload and
		/// event, come back null, and the queue getter recreates its value on demand. The call
		/// throws if any reachable object is not serializable.
		/// </summary>
		public virtual Resource Clone()
		{
			System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
			using (stream)
			{
				formatter.Serialize(stream, this);
				// Rewinds to the start, because Serialize leaves the position at the end and
				// Deserialize reads from the current position.
				stream.Seek(0, SeekOrigin.Begin);
				Resource result = (Resource)formatter.Deserialize(stream);
				result.PropertyChanged = null; //Don't take over any event handling it also has
				return result;
			}
		}
        /// <summary>
        /// Has the shape of an AppDomain.AssemblyResolve handler: it loads a missing assembly from
        /// bytes stored under a matching key in this assembly's Resources.Properties.Resources
        /// table. Returning null leaves the request unresolved.
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(System.Object sender, ResolveEventArgs args)
        {

            // Takes the key from the simple name: "Foo.Bar, Culture=neutral" gives "Foo.Bar", and
            // with no comma, "Foo.Bar.dll" gives "Foo.Bar". The next line turns the dots into
            // underscores, giving "Foo_Bar".
            string dllName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
            dllName = dllName.Replace(".", "_");

            // Satellite resource requests and XmlSerializers assemblies are declined with null
            // instead of being looked up.
            if (dllName.EndsWith("_resources")) return (null);

            
            if (dllName.Contains("XmlSerializers")) return (null);

            ResourceManager rm = new ResourceManager("Resources.Properties.Resources", Assembly.GetExecutingAssembly());

            // The cast throws if the stored object is not a byte array.
            byte[] bytes = (byte[])rm.GetObject(dllName);
            // A missing or empty entry shows the dialog and then ends the process with exit code
            // 0, so the load below runs only when bytes are present.
            if
            (
                (bytes == null) ||
                (bytes.Length == 0)
            )
            {
                string sMessage = "Could not find the \"" + dllName + "\" dll\n";
                sMessage += "OPC Expert will now close.";
                CustomMessageBox.CustomShowDialog(sMessage);
                Environment.Exit(0);
            }
            // Loads the assembly image directly from memory; nothing is written to disk.
            return (Assembly.Load(bytes));

        }

        /// <summary>
        /// Used by the message system to identify this resource object
        /// </summary>
        public static uint GetTypeID(Type resource)
        {
            // Matches on the simple Type.Name, so the namespace is ignored; for example,
            // typeof(UAItem) gives 5008. Any name not listed, including a subclass with a
            // different name, returns 0.
            switch (resource.Name)
            {
                case "ENetwork":
                    return 5000;

                case "EComputer":
                    return 5001;

                case "OPCServer":
                    return 5003;

                case "OPCBranch":
                    return 5004;

                case "OPCItem":
                    return 5005;

                case "UAServer":
                    return 5006;

                case "UABranch":
                    return 5007;

                case "UAItem":
                    return 5008;

                case "HDAServer":
                    return 5011;

                case "HDABranch":
                    return 5012;

                case "HDAItem":
                    return 5013;

                case "AEServer":
                    return 5014;

                case "AEArea":
                    return 5015;

                case "AESource":
                    return 5016;

                case "MqttServerSubscriber":
                    return 5017;

                case "MqttBranch":
                    return 5018;

                case "MqttItem":
                    return 5019;
            }
            // 0 is the result for every type name without an assigned ID.
            return 0;
        }
    }
}
