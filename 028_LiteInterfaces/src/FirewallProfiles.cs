/*
 * Runs netsh to print the settings of all firewall profiles, captures that text and parses it into
 * one Settings value per profile type. ReadSettings cuts the output into profile blocks at the
 * triple line break. Each block is split at the dashed-line separator into a header, which picks
 * the profile type, and a body. The body is split at the "Logging:" line: option lines before it
 * are matched by name, and the rest goes to LogSetting. Every option line is split on runs of two
 * spaces into a name and a value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LiteInterfaces
{
	public class FirewallProfiles
	{
		const string m_setting_separator = "\r\n\r\n\r\n";
		const string m_profile_separator =
			": \r\n----------------------------------------------------------------------\r\n";

		/// <summary>
		/// Reads all of standard output before the process is disposed; Trim drops leading and
		/// trailing whitespace so the first block starts at its header and the last block has no
		/// trailing line breaks.
		/// </summary>
		static string GetSettingsAsString()
		{
			using (Process process = new Process())
			{
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.FileName = "netsh";
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.Arguments = "advfirewall show allprofiles";
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				return process.StandardOutput.ReadToEnd().Trim();
			}
		}

		public Dictionary<Settings.ProfileType, Settings> ReadSettings()
		{
			string config = GetSettingsAsString();
			// Every element must contain the dashed separator, or the Settings constructor fails
			// reading split[1].
			string[] split = config.Split(new[] { m_setting_separator }, StringSplitOptions.None);
			var profiles = new Dictionary<Settings.ProfileType, Settings>();
			foreach (var profile in split)
			{
				var settings = new Settings(profile);
				// Assigning through the indexer means a repeated profile type keeps the block
				// parsed last instead of throwing.
				profiles[settings.Profile] = settings;
			}

			return profiles;
		}

		public struct Settings
		{
			/// <summary>
			/// After the split, element 0 is the header line and element 1 is the body of settings.
			/// </summary>
			public Settings(string settings)
				: this(settings.Split(new[] { m_profile_separator }, StringSplitOptions.None))
			{

			}

			public Settings(string[] split)
			{
				// A struct constructor must assign every auto-property before it returns, so the
				// string options start as null and stay null when their line is absent.
				LocalFirewallRules = null;
				LocalConSecRules = null;
				InboundUserNotification = null;
				LocalConSecRules = null;
				RemoteManagement = null;
				UnicastResponseToMulticast = null;

				Profile = GetProfileType(split[0]);
				UserFriendlyName = GetProfileName(split[0]);
				string data = split[1];
				// These defaults remain when no policy or state line parses: both directions
				// allowed, state OFF.
				InboundFirewallPolicy = FirewallPolicy.AllowInbound;
				OutboundFirewallPolicy = FirewallPolicy.AllowOutbound;
				State = Status.OFF;

				// The body must hold exactly one "Logging:" line break; none or several give a
				// length other than 2 and throw ArgumentException.
				string[] logging = data.Split(new[] { m_logging_newline }, StringSplitOptions.None);
				if (logging.Length != 2)
				{
					throw new ArgumentException("Invalid content");
				}

				string[] options = logging[0].Split(new[] { Environment.NewLine }, StringSplitOptions.None);

				foreach (var line in options)
				{
					if (string.IsNullOrEmpty(line))
					{
						continue;
					}
					// Note: Each line split will contain either:
					//  - an empty string
					//  - 3x spaces followed by a name and the setting
					split = line.Split(new[] { m_triple_space }, StringSplitOptions.RemoveEmptyEntries);
					// For a line such as "State" followed by many spaces and "ON", splitting on
					// two spaces and dropping empty entries leaves ["State", "ON"], while a value
					// with single spaces inside stays whole.
					if (split.Length == 0)
					{
						continue;
					}

					string option = split[0];
					switch (option)
					{
						case "State":
							// TryParse here is case-sensitive, so only "ON" or "OFF" change State;
							// anything else keeps the previous value.
							if (Enum.TryParse(split[1], out Status state))
							{
								State = state;
							}

							break;
						case "Firewall Policy":
						case "FirewallPolicy":
							{
								// Note: Need to split it up further because the value will be:
								//    FirewallPolicy  BlockInbound,AllowOutbound
								var fp_split = split[1].Split(',').ToList();
								// For "BlockInbound,AllowOutbound" the parts set
								// InboundFirewallPolicy to BlockInbound and OutboundFirewallPolicy
								// to AllowOutbound; parts that fail to parse are skipped.
								foreach (var fp in fp_split)
								{
									if (Enum.TryParse(fp.Trim(), out FirewallPolicy policy))
									{
										switch (policy)
										{
											case FirewallPolicy.AllowInbound:
											case FirewallPolicy.BlockInbound:
												InboundFirewallPolicy = policy;
												break;
											case FirewallPolicy.AllowOutbound:
											case FirewallPolicy.BlockOutbound:
												OutboundFirewallPolicy = policy;
												break;
										}
									}
								}

								break;
							}
						case "LocalFirewallRules":
							LocalFirewallRules = split[1];
							break;
						case "LocalConSecRules":
							LocalConSecRules = split[1];
							break;
						case "InboundUserNotification":
							InboundUserNotification = split[1];
							break;
						case "RemoteManagement":
							RemoteManagement = split[1];
							break;
						case "UnicastResponseToMulticast":
							UnicastResponseToMulticast = split[1];
							break;
						case "Logging":
							Logging = new LogSetting(split[1]);

							break;
					}
				}

				// Runs after the loop, so the section after the "Logging:" line sets Logging even
				// if an option line named Logging set it earlier.
				Logging = new LogSetting(logging[1]);
			}

			private static string GetProfileName(string line)
			{
				// "Domain" is tested before "Private", and a header containing neither falls
				// through to Public.
				if (line.Contains("Domain"))
				{
					return ProfileType.Domain.ToString();
				}

				if (line.Contains("Private"))
				{
					return ProfileType.Private.ToString();
				}

				return ProfileType.Public.ToString();
			}

			/// <summary>
			/// Uses the same checks in the same order as GetProfileName, so the dictionary key and
			/// the display name always agree.
			/// </summary>
			private static ProfileType GetProfileType(string line)
			{
				if (line.Contains("Domain"))
				{
					return ProfileType.Domain;
				}

				if (line.Contains("Private"))
				{
					return ProfileType.Private;
				}

				return ProfileType.Public;
			}


			const string m_logging_newline = "Logging:\r\n";
			const string m_triple_space = "  ";

			public string UserFriendlyName { get; set; }
			public ProfileType Profile { get; set; }
			public Status State { get; set; }
			public FirewallPolicy InboundFirewallPolicy { get; set; }
			public FirewallPolicy OutboundFirewallPolicy { get; set; }
			public string LocalFirewallRules { get; set; }
			public string LocalConSecRules { get; set; }
			public string InboundUserNotification { get; set; }
			public string RemoteManagement { get; set; }
			public string UnicastResponseToMulticast { get; set; }
			public LogSetting Logging { get; set; }

			public enum ProfileType
			{
				Domain,
				Private,
				Public
			}

			public enum FirewallPolicy
			{
				AllowInbound,
				AllowOutbound,
				BlockInbound,
				BlockOutbound
			}

			public enum Status
			{
				ON,
				OFF
			}

			public struct LogSetting
			{
				const string m_triple_space = "  ";

				public LogSetting(string logging)
				{
					LogAllowedConnections = LogConnectionState.DISABLED;
					LogDroppedConnections = LogConnectionState.DISABLED;
					FileName = null;
					MaxFileSize = 0;

					// Uses the same two-space split as the option lines; names that aren't matched
					// are ignored and leave the defaults set above.
					var split = logging.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
					foreach (var setting in split)
					{
						if (string.IsNullOrEmpty(setting))
						{
							continue;
						}

						split = setting.Split(new[] { m_triple_space }, StringSplitOptions.RemoveEmptyEntries);
						if (split.Length == 0)
						{
							continue;
						}

						string data = split[0];
						switch (data)
						{
							case "LogAllowedConnections":
								if (Enum.TryParse(split[1], out LogConnectionState la))
								{
									LogAllowedConnections = la;
								}

								break;
							case "LogDroppedConnections":
								if (Enum.TryParse(split[1], out LogConnectionState ld))
								{
									LogDroppedConnections = ld;
								}

								break;
							case "FileName":
								FileName = split[1];
								break;
							case "MaxFileSize":
								// A value that is not a plain unsigned integer leaves MaxFileSize
								// at 0.
								if (uint.TryParse(split[1], out uint size))
								{
									MaxFileSize = size;
								}

								break;
						}
					}
				}

				public LogConnectionState LogAllowedConnections { get; set; }
				public LogConnectionState LogDroppedConnections { get; set; }
				public string FileName { get; set; }
				public uint MaxFileSize { get; set; }


				public enum LogConnectionState
				{
					ENABLED,
					DISABLED
				}
			}
		}
	}
}
