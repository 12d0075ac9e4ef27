/*
 * Models a diagnostic value reported for a server, such as host name, connection counters,
 * last-contact time or current server action. The DefaultDiagnosticItemTypes value it is built
 * with selects which one. The constructor ties the item to its server and calls ResetValue, which
 * seeds a type-specific default and pushes it through ForceWrite. ForceWrite installs fresh
 * properties and cascades LastContact into the minute and second items, then notifies the server
 * through SendDiagnosticUpdate. Failover and ReconnectServer fall back to false one second later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable()]
	public class DiagnosticItem : EItem, IXmlSerializable
	{
		#region Definitions
		public enum DefaultDiagnosticItemTypes
		{
			//Host Info
			Host,

			//Server Info
			LastKnownError,
			LastKnownErrorCode,
			Failover,

			ServerIdentifier,
			
			PrimaryServer,
			PrimaryServerUpTime,
			ServerStatus,
			LastContact,
			LastContact_Minutes,
			LastContact_Seconds,
			LastCallback,
			ReconnectServer,
			DisconnectServer,
			ServerState,
			SuccessfulConnections,
			FailedConnections,
			NonDefault,
			Connected,
			IsReconnecting,
			ReconnectingTime,
			Generic,
			ServerAction,

			DateTime,
			Date,
			YearTwo,
			YearFour,
			Month,
			Day,
			DayName,
			Hour,
			Hour24,
			Minute,
			Second,
			Period,

			// Expert Related Stuff
			ExpertVersion,
			ExpertActivated,
			ExpertLicenseExpirationDate,
			Service,
			ExpertFileLocation,
			ItemsActive,
			ItemsInactive,
			GroupsActive,
			GroupsInactive,
			ServersKnown,
			InstallType,
			DiscoveryType,
			ProgID,
			GUID,
			FileLocation,
			ProcessName,
			ProcessID,
			CheckHealthLastCallback,
			CheckHealthLastHealthFault
		}
		#endregion

		#region Properties
		private DefaultDiagnosticItemTypes _DiagnosticType;
		public DefaultDiagnosticItemTypes DiagnosticType
		{
			get
			{
				return _DiagnosticType;
			}
			internal set
			{
				_DiagnosticType = value;
			}
		} 
		#endregion

		#region Constructors
		public DiagnosticItem() : base(null, null)
		{
		}

		public DiagnosticItem(Resource parent, DefaultDiagnosticItemTypes type, string name, ItemProperties properties, bool bUseParentsPath)
            : base(parent, properties)
		{
			UserFriendlyName = name;
			// The browse path is the parent's browse path, a dot and the name; parent "Srv1" with
			// name "Host" gives "Srv1.Host".
			BrowsePath = parent.BrowsePath + "." + name;
			// When bUseParentsPath is false, the directory path holds only this item's own entry.
			if (parent != null & bUseParentsPath)
				DirectoryPath.AddRange(parent.DirectoryPath);

			DirectoryPath.Add(new BrowseObject(GetType(), name));
			
			// Server is the parent itself when the parent is a server, or the branch's server when
			// it is a branch; no other parent kind is handled here.
			if (parent is EServer)
			{
                Server = parent as EServer;
            }
			else if (parent is EBranch)
			{
				Server = ((EBranch)parent).Server;
			}

			_DiagnosticType = type;
			Properties.UseStatusCode = true;
			// Server must already be resolved here, because some defaults (ServerAction, Host)
			// read it.
			ResetValue();
        }
        #endregion

        #region Methods
        internal void ResetValue()
		{
			#region Set default values
			switch (_DiagnosticType)
			{
				case DefaultDiagnosticItemTypes.Host:
					// For a redundant server, Host shows this machine's name when the current
					// server's computer is local, otherwise that computer's browse path; for other
					// servers the value is left as it was.
					if (Server is RedundantServer)
						Properties.Value = (Server as RedundantServer).CurrentServer.Computer.IsLocal ? System.Environment.MachineName : (Server as RedundantServer).CurrentServer.Computer.BrowsePath;
                    Properties.SetQuality(0);
					break;

				case DefaultDiagnosticItemTypes.LastKnownError:
					Properties.Value = "N/A";
                    Properties.SetQuality(0);
					break;

				case DefaultDiagnosticItemTypes.LastKnownErrorCode:
					Properties.Value = "N/A";
					Properties.SetQuality(0);
					break;

				case DefaultDiagnosticItemTypes.Failover:
					Properties.Value = false;
                    Properties.SetQuality(0);
					break;

				case DefaultDiagnosticItemTypes.PrimaryServer:
					if (Server is RedundantServer)
						Properties.Value = (Server as RedundantServer).PrimaryServer.Computer.BrowsePath;
					Properties.SetQuality(0);
                    break;

				case DefaultDiagnosticItemTypes.ServerStatus:
					// ServerStatus reports the state of the first member in Servers, not of the
					// current server; non-redundant servers get "N/A".
					if (Server is RedundantServer)
						Properties.Value = (Server as RedundantServer).Servers[0].State.ToString();
					else
						Properties.Value = "N/A";
					Properties.SetQuality(0);
                    break;

				case DefaultDiagnosticItemTypes.LastContact:
				case DefaultDiagnosticItemTypes.LastCallback:
					Properties.Value = DateTime.MinValue;
					Properties.SetQuality(0);
                    break;

                case DefaultDiagnosticItemTypes.LastContact_Minutes:
				case DefaultDiagnosticItemTypes.LastContact_Seconds:
					Properties.Value = 0;
					Properties.SetQuality(0);
                    break;

				case DefaultDiagnosticItemTypes.SuccessfulConnections:
				case DefaultDiagnosticItemTypes.FailedConnections:
					Properties.SetQuality(0);
					Properties.Value = 0;
					break;

				case DefaultDiagnosticItemTypes.ReconnectServer:
                    Properties.SetQuality(0);
                    Properties.Value = false;
					break;
				case DefaultDiagnosticItemTypes.ServerAction:
					Properties.Value = Server.CurrentAction;
					Properties.SetQuality(0);
					break;

				default:
				    Properties.SetQuality(0);
					break;
			}
			#endregion

			// ForceWrite runs for every type, including those with no default of their own. Each
			// reset therefore bumps UpdateCount and sends a diagnostic update.
			ForceWrite(Properties.Value);
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
		{
			switch (edata.PropertyName)
			{
				case "ItemState":
					// Only the Synchronous and Asynchronous states change quality; the other
					// states pass straight on to the base handler.
					switch (_State)
					{
						case ItemState.Synchronous:
						case ItemState.Asynchronous:
							Properties.SetQuality(0);
					    break;
						case ItemState.ManualPoll:
					    break;
						case ItemState.Disconnected:
						    break;
                        case ItemState.Fail:
						break;
                    }
					break;
				default:
				    break;
			}
			
			base.OnPropertyChanged(sender, edata);
		}

		#region Value and Property Handling
		/// <summary>
		/// Gets a value indicating whether the item is enabled (ie. does it display when browsed)
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
            internal set
			{
				base.Enabled = value;
				// Once enabled, the item's current value is pushed once through its subscription's
				// data-change path. The subscription's concrete type decides which method is
				// called, and other subscription kinds get no push.
				if (Enabled)
				if (Subscription is RedundantSubscription)
				    (Subscription as RedundantSubscription)?.OnDataChange(null, new List<EItem>{this});
			    else if (Subscription is VirtualSubscription)
				    (Subscription as VirtualSubscription)?.InnerDataChange(null, new List<EItem>{this});
			    else if (Subscription is OPCSubscription)
				    (Subscription as OPCSubscription)?.OnDataChange(null, new List<EItem> {this});
			}
        }

		public override ItemProperties Read()
		{
			return Properties;
		}
		
		public override ItemProperties Write(Object value)
		{
			// A write to a non-writeable item is ignored and the unchanged properties are
			// returned.
			if (Properties.Writeable)
			{
				ForceWrite(value);
			}
			else
			{ }
			return Properties;
		}

		internal void ForceWrite(Object value)
		{
			// The update is assembled on a separate ItemProperties and installed through one
			// SetProperties call. UpdateCount rises by one per call, so 4 becomes 5.
			var newProperties = new ItemProperties(Properties);

			var itemupdatelist = new List<EItem> {this};

			newProperties.SourceTimestamp = DateTime.Now;
			newProperties.SetQuality(0);
			newProperties.ResultID = 0;

			newProperties.Value = GetValue(value);
			newProperties.UpdateCount = Properties.UpdateCount + 1;
			newProperties.NaturalOrder = Properties.NaturalOrder;
			SetProperties(newProperties);
			
			if (DiagnosticType == DefaultDiagnosticItemTypes.Host)
			{
				System.Diagnostics.Debug.WriteLine(string.Format("Setting Host: {0}", newProperties.Value));
			}
			

			// A LastContact write also writes the current minute and second into the
			// LastContact_Minutes and LastContact_Seconds items when the server has them. They
			// join this item's update list, and each nested ForceWrite also sends its own update.
			if (DiagnosticType == DefaultDiagnosticItemTypes.LastContact)
			{
				var lastcontact_min = Server.GetDiagnosticItem(DefaultDiagnosticItemTypes.LastContact_Minutes);
				if (lastcontact_min != null)
				{
					lastcontact_min.ForceWrite(DateTime.Now.Minute);
					itemupdatelist.Add(lastcontact_min);
				}
				var lastcontact_sec = Server.GetDiagnosticItem(DefaultDiagnosticItemTypes.LastContact_Seconds);
				if (lastcontact_sec != null)
				{
					lastcontact_sec.ForceWrite(DateTime.Now.Second);
					itemupdatelist.Add(lastcontact_sec);
				}
			}
			Server.SendDiagnosticUpdate(null, itemupdatelist);
			// Failover and ReconnectServer act as momentary triggers. A background thread waits
			// 1000 ms, sets the value back to false with a new timestamp, and resends the same
			// update list.
			if (DiagnosticType == DefaultDiagnosticItemTypes.Failover || DiagnosticType == DefaultDiagnosticItemTypes.ReconnectServer)
			    new Thread(()=>
			    {
			        Thread.Sleep(1000);
			        var valueReset = new ItemProperties(Properties)
			        {
			            SourceTimestamp = DateTime.Now
			        };
			        valueReset.SetQuality(0);
			        valueReset.Value = false;
			        SetProperties(valueReset);
			        Server.SendDiagnosticUpdate(null, itemupdatelist);
			    }).Start();
        }

		/// <summary>
		/// The value is returned unchanged, so a write stores exactly what was passed.
		/// </summary>
		private Object GetValue(Object value)
		{
			return value;
		}
		#endregion
		#endregion

		#region Serialization
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Restores identity, the diagnostic type by its enum name, and a new ItemProperties
		/// holding only DataType and Writeable; the value itself is not stored in XML.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			UserFriendlyName = reader.GetAttribute("Name");
			Alias = reader.GetAttribute("Alias");
			BrowsePath = reader.GetAttribute("ID");
			DiagnosticType = (DefaultDiagnosticItemTypes)Enum.Parse(typeof(DefaultDiagnosticItemTypes), reader.GetAttribute("DiagnosticType"));
			Properties = new ItemProperties();
			Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
			Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
		}

		/// <summary>
		/// Name comes from GetOriginalName rather than UserFriendlyName. DataType is written as
		/// Type.ToString(), the form ReadXml passes back to Type.GetType.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Alias", Alias);
			writer.WriteAttributeString("Name", GetOriginalName);
			writer.WriteAttributeString("ID", BrowsePath);
			writer.WriteAttributeString("DiagnosticType", DiagnosticType.ToString());
			writer.WriteAttributeString("DataType", Properties.DataType.ToString());
			writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
		}
        #endregion
	}
}
