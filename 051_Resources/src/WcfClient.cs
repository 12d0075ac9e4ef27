/*
 * Holds static state for a duplex WCF channel over net.tcp to a local helper process on Port,
 * passing that process's callbacks on to the public static delegates. CheckWcfClient tries to
 * connect, and if that fails it kills and restarts the helper executable, which connects again.
 * CheckJSONServer finds or installs a Windows service by name, makes sure it is running and
 * reconnects. A null Client is the shared signal that a new channel is needed, and since
 * everything is static it is shared across the whole process.
 */
using CommonInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using static SparkplugBDataExchange.SparkplugBInterfaces.CommandObject;
using static SparkplugBDataExchange.SparkplugBInterfaces;
using Xi.Common;

namespace Resources
{
	public class WcfClient
	{
		public static ClientCommands ClientCommand { get; private set; }
		/// <summary>
		/// Null means not connected; cleared after a failed connect or after a service start so the
		/// next check builds a new channel.
		/// </summary>
		public static ICommandUpdate Client { get; private set; } = null;
		public static ServerUpdate Update;
		public static DeviceConnectionChange DeviceUpdateDelegate;
		public static int ProcessID { get; set; }
		public static SparkplugBCSVCallback SparkplugBDelegate;
		public static ServiceController JSONServerService { get; private set; }

		public static string ClientCommunicationErrorMessage { get; private set; } = "cannot be used for communication because it is in the Faulted state.";

		public static string WcfClientPath { get; private set; } = "OPC Expert SparkplugB Server.exe";
		public static string WcfClientName { get; private set; } = "OPC Expert SparkplugB Server";
		/// <summary>
		/// Also passed to the helper on its command line, so both sides use the same endpoint.
		/// </summary>
		public static int Port { get; set; } = 57808;

		/// <summary>
		/// Serializes kill-and-restart so two threads cannot start two helper processes.
		/// </summary>
		private static object initialize_lock = new object();
		public static void TestCalls()
		{
			try
			{

				InitializeClientCommunication();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Builds the callback, opens a channel with no security and message size up to
		/// int.MaxValue, then calls Initialize on the server. Only EndpointNotFoundException clears
		/// Client; other failures are swallowed and leave whatever was assigned.
		/// </summary>
		public static void InitializeClientCommunication()
		{

			try
			{
				// Update's value is read now; since delegates are immutable, assigning Update
				// later does not change this callback.
				IClientCommandsCallback callback = new IClientCommandsCallback(Update) { DeviceDelegate = IoTDeviceConnectionChange, SparkplugBDelegate = SparkplugBPayloadCall };
				ClientCommand = new ClientCommands(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress("net.tcp://localhost:" + Port));
				Client = ClientCommand.ChannelFactory.CreateChannel();
				Client.Initialize();
			}
			catch (EndpointNotFoundException)
			{
				Client = null;
			}
			catch (SocketException)
			{
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Wraps the subscriber call so its exception is logged instead of flowing back into the
		/// WCF callback.
		/// </summary>
		private static void IoTDeviceConnectionChange(string status, string reason)
		{
			try
			{
				DeviceUpdateDelegate?.Invoke(status, reason);
			}
			catch (Exception e2)
			{
				AzureServer.WriteLog(e2);
			}
		}

		private static void SparkplugBPayloadCall(string json, bool encode, string topic)
		{
			try
			{
				SparkplugBDelegate?.Invoke(json, encode, topic);
			}
			catch (Exception e2)
			{
				AzureServer.WriteLog(e2);
			}
		}

		private static string GetAssemblyPath()
		{
			// For an assembly in C:\A\B this returns C:\A, the parent of the assembly folder.
			return Directory.GetParent(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path))).FullName;
		}

		private static string GetSparkplugBExecutablePath()
		{
			// A relative name is resolved once against a fixed subfolder of the parent of the
			// assembly folder and stored back, so later calls see a rooted path and return it
			// unchanged.
			if (!Path.IsPathRooted(WcfClientPath))
			{
				string assemblyName1 = Assembly.GetExecutingAssembly().CodeBase;
				UriBuilder uri = new UriBuilder(assemblyName1);
				string assemblyName = Uri.UnescapeDataString(uri.Path);

				string folder = Path.GetDirectoryName(assemblyName);
				string folder1 = folder + "\\";
				string expertFolder = Directory.GetParent(folder).FullName;
				expertFolder = Path.Combine(expertFolder, "Expert Resources");
				WcfClientPath = Path.Combine(expertFolder, WcfClientPath);
			}
			return WcfClientPath;
		}


		private static void RestartSparkplugBServer()
		{
			try
			{
				lock (initialize_lock)
				{
					// Kills every process with that name, not only one started here.
					Process[] processName = Process.GetProcessesByName(WcfClientName);
					foreach (Process item in processName)
					{
						item.Kill();
					}


					RunSparkplugBServer();
				}
			}
			catch (Exception) { }
		}

		private static void RunSparkplugBServer()
		{
			try
			{
				// This call also roots WcfClientPath before Process.Start uses it; nothing happens
				// when the executable is missing.
				if (File.Exists(GetSparkplugBExecutablePath()))
				{
					// Arguments are newline-separated key:value lines giving this process's id,
					// the port and a flag with no value.
					string port = "processid:" + Process.GetCurrentProcess().Id.ToString() + Environment.NewLine;
					port = port + "port:" + Port.ToString() + Environment.NewLine;
					port = port + "runaswriter:" + Environment.NewLine;
					Process.Start(WcfClientPath, port);
					// Only checks that a process of that name exists; if the helper is not
					// listening yet, InitializeClientCommunication leaves Client null.
					Process[] processes = Process.GetProcessesByName(WcfClientName);
					if (processes.Any())
						InitializeClientCommunication();
				}
			}
			catch (Exception e) { throw e; }
		}

		private static bool PortAvailable(int port)
		{
			// Returns true when the scan of this machine's port yields no entries.
			ComputerPortScan cps = new ComputerPortScan(Environment.MachineName, new List<int> { port });
			return !cps.StartAsyncPortChecks().Any();

		}


		public static void CheckJSONServer()
		{
			// The service is looked up by service or display name only until found, then the
			// cached controller is reused. If it is missing, the installer in the parent folder
			// runs to completion and the search repeats.
			if (JSONServerService == null)
			{
				ServiceController[] scServices = ServiceController.GetServices().Where(s => s.ServiceName == "OPC Expert JSON Server" || s.DisplayName == "OPC Expert JSON Server").ToArray();
				if (!scServices.Any())
				{
					string cmdLaunchArguments = "-installplugin \"OPC Expert JSON Server\" \"opc.tcp://localhost:57898/JSONServer\" \"Expert Resources/JSON Server Plugin.dll\" \"true\" \"false\" \"\" \"false\"";
					string path = Path.Combine(GetAssemblyPath(), "OPC Expert.exe");
					if (File.Exists(path))
					{
						Process.Start(path, cmdLaunchArguments).WaitForExit();
						if (Client != null)
						{
							Client = null;
						}
						scServices = ServiceController.GetServices().Where(s => s.ServiceName == "OPC Expert JSON Server" || s.DisplayName == "OPC Expert JSON Server").ToArray();
					}
				}
				if (scServices.Any())
				{
					JSONServerService = scServices.FirstOrDefault();

				}
			}
			if (JSONServerService != null)
			{
				JSONServerService?.Refresh();
				// Waits up to 5 seconds for Stopped, starts the service, then waits up to 5
				// seconds for Running; a WaitForStatus timeout throws and leaves this method.
				if (JSONServerService?.Status != ServiceControllerStatus.Running)
				{
					JSONServerService?.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(5000));
					JSONServerService?.Start();
					JSONServerService?.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(5000));
					if (Client != null)
					{
						Client = null;
					}
				}
				if (Client == null)
				{
					InitializeClientCommunication();
				}
			}
		}

		/// <summary>
		/// Two stages: a plain reconnect, and if Client is still null a restart of the helper,
		/// which reconnects itself.
		/// </summary>
		public static void CheckWcfClient()
		{
			try
			{
				if (Client == null) InitializeClientCommunication();
				if (Client == null) RestartSparkplugBServer();
			}
			catch (Exception e) { throw e; }
		}

		public static void RunJsonServer()
		{
		}
	}
}
