/*
 * Before installation, builds the service's configuration section from the installer's context
 * parameters and saves it next to the executable. The designer setup registers the service to run
 * as LocalSystem and start automatically. The helper methods run the sc tool with a hidden window
 * and wait for it to finish. Each one throws InvalidOperationException when sc returns a nonzero
 * exit code.
 */
namespace Expert_Service
{
		using System;
		using System.Collections;
		using System.ComponentModel;
		using System.Configuration;
		using System.Configuration.Install;
		using System.Diagnostics;
		using System.Security.AccessControl;
		using System.Security.Principal;
		using System.ServiceProcess;
		using System.Text.RegularExpressions;
		using System.Linq;
		using System.Collections.Generic;

		using ConfigurationClasses;

		[RunInstaller(true)]
		public class ProjectInstaller : Installer
		{
				private ServiceProcessInstaller serviceProcessInstaller1;
				private ServiceInstaller serviceInstaller1;
				private System.ComponentModel.IContainer components = null;

				public ProjectInstaller()
				{
						InitializeComponent();
				}

				public override void Uninstall(IDictionary savedState)
				{
						base.Uninstall(savedState);
				}

				protected override void OnBeforeInstall(IDictionary savedState)
				{
						// The configuration file is written before base.OnBeforeInstall runs. Any
						// exception from opening or saving it propagates out of this override.
						CreateConfigurationFile();
						base.OnBeforeInstall(savedState);
				}

				protected override void OnCommitted(IDictionary savedState)
				{
						base.OnCommitted(savedState);
				}


				/// <summary>
				/// Asks Windows to restart the service 5000 ms after a failure; reset= 0 sets the
				/// failure count's reset period to zero.
				/// </summary>
				private static void SetRecoveryOptions(string serviceName)
				{
						int exitCode;
						using (var process = new Process())
						{
								var startInfo = process.StartInfo;
								startInfo.FileName = "sc";
								startInfo.WindowStyle = ProcessWindowStyle.Hidden;

								// tell Windows that the service should restart if it fails
								startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/5000", serviceName);

								process.Start();
								process.WaitForExit();

								exitCode = process.ExitCode;
						}

						if (exitCode != 0)
						{
								throw new InvalidOperationException();
						}
				}

				private static void SetStartupOptions(string serviceName)
				{
						int exitCode;
						using (var process = new Process())
						{
								var startInfo = process.StartInfo;
								startInfo.FileName = "sc";
								startInfo.WindowStyle = ProcessWindowStyle.Hidden;

								// tell Windows that the service should start automatically
								startInfo.Arguments = string.Format("config \"{0}\" start= auto", serviceName);

								process.Start();
								process.WaitForExit();

								exitCode = process.ExitCode;
						}

						if (exitCode != 0)
						{
								throw new InvalidOperationException();
						}
				}

				private void SetLogOnOptions(string serviceName)
				{
						// Starts at 0 so that when no Account parameter is given, or it is System,
						// sc never runs and the method returns without throwing.
						int exitCode = 0;
						using (var process = new Process())
						{
								var startInfo = process.StartInfo;
								startInfo.FileName = "sc";
								startInfo.WindowStyle = ProcessWindowStyle.Hidden;

								//workaround for local machine or null account
								if (Context.Parameters.ContainsKey("Account") &&
										Context.Parameters["Account"] != "System")
								{
										string sAccount = Context.Parameters["Account"] as string;
										string sPass = Context.Parameters["Password"] as string;

										// An account name without a domain part is treated as
										// local; for example, svcuser becomes .\svcuser.
										if (!sAccount.Contains('\\'))
														sAccount = sAccount.Insert(0, ".\\");

										// Both values go through QuoteArgument so that spaces or
										// quotes in them reach sc as a single argument.
										startInfo.Arguments = string.Format("config \"{0}\" obj= {1} password= {2}", serviceName, QuoteArgument(sAccount), QuoteArgument(sPass));

										process.Start();
										process.WaitForExit();

										exitCode = process.ExitCode;
								}
						}

						if (exitCode != 0)
						{
								throw new InvalidOperationException("An error occurred setting the LogOn options for the service: " + exitCode.ToString());
						}
				}

				private void SetDependencyOptions(string serviceName, List<string> dependencies)
				{
						if (dependencies.Count == 0)
								return;

						int exitCode = 0;
						using (var process = new Process())
						{
								var startInfo = process.StartInfo;
								startInfo.FileName = "sc";
								startInfo.WindowStyle = ProcessWindowStyle.Hidden;

								string sdependencies = "";
								// Each name is stripped of quotes, wrapped in quotes and prefixed
								// with a slash; a null entry becomes an empty quoted name. For
								// example, [A, B] gives /"A"/"B".
								dependencies.ForEach(d => sdependencies += "/\"" + (d ?? "").Replace("\"", "") + "\"");

								sdependencies = sdependencies.TrimEnd('/');

								startInfo.Arguments = string.Format("config \"{0}\" depend= {1}", serviceName, sdependencies);

								process.Start();
								process.WaitForExit();

								exitCode = process.ExitCode;
						}

						if (exitCode != 0)
						{
								throw new InvalidOperationException("An error occurred setting the LogOn options for the service: " + exitCode.ToString());
						}
				}

				/// <summary>
				/// Quotes a value so that it is passed to the command line as a single argument
				/// </summary>
				private static string QuoteArgument(string value)
				{
						// Doubles the backslashes that come before each quote, then escapes the
						// quote. For example, a\"b becomes a\\\"b.
						string escaped = Regex.Replace(value ?? "", @"(\\*)""", "$1$1\\\"");
						// Trailing backslashes are doubled so they cannot escape the closing quote
						// added next.
						escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
						return "\"" + escaped + "\"";
				}


				public void CreateConfigurationFile()
				{
						//get our configuration file
						Configuration config = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
						// An existing file loses all its sections, so only the newly built section
						// is saved.
						if (config.HasFile)
								config.Sections.Clear();
						ServiceConfiguration serviceconfigsection = new ServiceConfiguration();

						//put our values into it
						serviceconfigsection.ExpertPath = Context.Parameters["ExpertPath"];
						if (Context.Parameters.ContainsKey("SaveFile"))		//these not required since this is the very first install
								serviceconfigsection.SaveFile = Context.Parameters["SaveFile"];
						try
						{
								// A non-numeric value, or one outside the Int16 range, falls back
								// to 60. A missing parameter gives null, which Convert.ToInt16
								// turns into 0 without throwing.
								serviceconfigsection.RestartTime = Convert.ToInt16(Context.Parameters["RestartTime"]);
						}
						catch
						{
								serviceconfigsection.RestartTime = 60;
						}
						serviceconfigsection.RestartExpert = true;

						//save our section
						config.Sections.Add("ServiceConfiguration", serviceconfigsection);
						// With Minimal mode and forceSaveAll set to true, the section is written
						// even if nothing counts as modified.
						config.Save(ConfigurationSaveMode.Minimal, true);
				}

				protected override void Dispose(bool disposing)
				{
						if (disposing && (components != null))
						{
								components.Dispose();
						}
						base.Dispose(disposing);
				}

				#region Component Designer generated code

				/// <summary>
				/// The service name here matches the name ExpertService gives itself in its own
				/// InitializeComponent.
				/// </summary>
				private void InitializeComponent()
				{
						this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
						this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
						// 
						// serviceProcessInstaller1
						// 
						this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
						this.serviceProcessInstaller1.Password = null;
						this.serviceProcessInstaller1.Username = null;
						// 
						// serviceInstaller1
						// 
						this.serviceInstaller1.ServiceName = "OPC Expert Service";
						this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
						// 
						// ProjectInstaller
						// 
						this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

				}

				#endregion
		}

}
