/*
 * Configures the OWIN pipeline for the REST server: Web API routes with a custom binder for object
 * parameters, a static file server for the web pages, and CORS. The page directory comes from
 * RestDevice.WebPageDirectory unless the machine name and an existing local folder select a
 * development copy, which also sets DeveloperMode. Middleware runs in registration order, so CORS
 * applies first. The file server comes next, and requests it cannot serve pass on to Web API.
 */
using System;
using System.IO;
using OPC_Expert_Rest_API_Plugin_Server.Web_Utilities;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using System.Web.Http.Routing;
using System.Web.Http.Validation;
using Owin;
using System.Web.Http.ExceptionHandling;
using Microsoft.Owin.Hosting;
using QRCoder;
using System.Net.Http;
using PlugIn;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using Opc.Ua;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using Licensing;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.FileSystems;
using System.Web;
using Microsoft.Owin.Cors;
using System.IO.Compression;

namespace OPC_Expert_Rest_API_Plugin_Server
{
	public class StartupHost
	{
		private const string FirstLocalDirectory = @"C:\Users\dev.one\source\repos\OPC Expert Rest API Plugin Server\OPC Expert Rest API Plugin Server\Pages";
		private const string SecondLocalDirectory = @"C:\Users\dev.two\source\repos\OPC Expert Rest API Plugin\OPC Expert Rest API Plugin Server\Pages";
		/// <summary>
		/// Set only by Configuration. It stays false on machines that match none of the name
		/// checks.
		/// </summary>
		public static bool DeveloperMode { get; private set; }
		public void Configuration(IAppBuilder application)
		{
			HttpConfiguration configuration = new HttpConfiguration();

			// Attribute routes are mapped first. The conventional routes are tried in the order
			// added, so api/x/5 matches DefaultApi before the bare {controller}/{id} route.
			configuration.MapHttpAttributeRoutes();

			configuration.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}/{id}",
				defaults: new { id = RouteParameter.Optional });

			configuration.Routes.MapHttpRoute(
				name: "OPC Api",
				routeTemplate: "{controller}/{id}",
				defaults: new { id = RouteParameter.Optional }
			);

			configuration.Routes.MapHttpRoute(
				name: "OPC Rebrowse API",
				routeTemplate: "{controller}/{action}/{path}",
				defaults: new { path = RouteParameter.Optional }
			);

			configuration.Routes.MapHttpRoute(
				name: "OPC Browse GetType API",
				routeTemplate: "{controller}/{action}/type/{type}",
				defaults: new { type = "" }
			);

			// Every action parameter of type object is bound by MyValueStringModelBinder instead
			// of the default binder.
			configuration.BindParameter(typeof(object), new MyValueStringModelBinder());

			var directory = RestDevice.WebPageDirectory;
			//Load a local test folder only when running on a developer machine
			if (Environment.MachineName.ToLower() == "dev-box" && Directory.Exists(FirstLocalDirectory))
			{
				directory = FirstLocalDirectory;
				DeveloperMode = true;
				
			}else if(Environment.MachineName.ToLower() == "dev-box" && Directory.Exists(SecondLocalDirectory))
			{
				directory = SecondLocalDirectory;
				DeveloperMode = true;
				
			} else if (Environment.MachineName.ToLower() == "azureedge")
			{
				// This machine name turns on DeveloperMode but keeps the normal page directory.
				DeveloperMode = true;
			}
			

            var fileServerOptions = new FileServerOptions
            {
                EnableDefaultFiles = true,
                RequestPath = new PathString(""), // Empty to serve all files in the specified directory
                FileSystem = new PhysicalFileSystem(directory)
			};
			Utilities.WriteLog("FileSystem is set to \"" + ((PhysicalFileSystem)fileServerOptions.FileSystem).Root + "\"");
			// Files of any extension are served, and directory listings are enabled for the whole
			// page directory.
			fileServerOptions.StaticFileOptions.ServeUnknownFileTypes = true;
			fileServerOptions.EnableDirectoryBrowsing = true;

			// Registered first, so CORS headers reach both static file and API responses.
			application.UseCors(CorsOptions.AllowAll);
			Utilities.WriteLog("Enabling CORS Middleware with \"AllowAll\"");

			application.UseFileServer(fileServerOptions);

			// WebAPI for controllers and routes
			application.UseWebApi(configuration);

		}
	}

}
