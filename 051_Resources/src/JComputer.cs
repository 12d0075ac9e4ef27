/*
 * Flattens a computer resource into a serializable snapshot by copying its scalar settings and
 * turning its server and IP address collections into string lists. Every property is nullable, so
 * a default-constructed instance writes none of them to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using CsvHelper.Configuration.Attributes;

namespace Resources
{
	/// <summary>
	/// Class that represents EComputer object
	/// </summary>
	public class JComputer : JResource
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? BrowseCount { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Servers { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? StartTime { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsLocal { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public object State { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsMonirtoring { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? ReconnectServers { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<string> IpAddresses { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? AutoMonitorNetwork { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? NetworkRespondRate { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? ConnectionAttempts { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? NetworkCheckRate { get; set; }

		public JComputer() { }

		/// <summary>
		/// Each Select/ToList builds a new list, so later changes to the computer's collections do
		/// not reach this snapshot. Servers keeps each server's ProgID and IpAddresses keeps each
		/// address's ToString() text, both in source order.
		/// </summary>
		public JComputer(EComputer computer) : base(computer)
		{
			BrowseCount = computer.BrowseCount;
			Servers = computer.Servers.Select(i => i.ProgID).ToList();
			StartTime = computer.StartTime;
			IsLocal = computer.IsLocal;
			State = computer.State;
			// The IsMonitoring value is stored under the name IsMonirtoring, which is also the
			// JSON key and the default CSV column name.
			IsMonirtoring = computer.IsMonitoring;
			ReconnectServers = computer.ReconnectServers;
			IpAddresses = computer.IPAddresses.Select(i => i.ToString()).ToList();
			AutoMonitorNetwork = computer.AutoMonitorNetwork;
			NetworkRespondRate = computer.NetworkRespondRate;
			ConnectionAttempts = computer.ConnectionAttempts;
			NetworkCheckRate = computer.NetworkCheckRate;
		}
	}
}
