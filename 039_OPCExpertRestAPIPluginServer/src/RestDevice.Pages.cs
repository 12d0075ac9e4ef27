using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http.Controllers;
using PlugIn;

namespace OPC_Expert_Rest_API_Plugin_Server
{
	public partial class RestDevice : IDevice, System.Xml.Serialization.IXmlSerializable
	{
		#region Page and Image Services Requests
		/// <summary>
		/// Reads an HMI page, kept as text in HmiPagesDirectory.
		/// </summary>
		public object PageReadRequest(HttpRequestContext context, string id)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (string.IsNullOrEmpty(HmiPagesDirectory))
			{
				return "HMI directory path does not exist";
			}

			try
			{
				return File.ReadAllText(ResolvePathWithin(HmiPagesDirectory, id));
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}

		/// <summary>
		/// Saves an HMI page (its JSON or text) in HmiPagesDirectory.
		/// </summary>
		public object PageSaveRequest(HttpRequestContext context, string id, object content)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (string.IsNullOrEmpty(HmiPagesDirectory))
			{
				return "HMI directory path does not exist";
			}

			try
			{
				var page_path = ResolvePathWithin(HmiPagesDirectory, id);
				Directory.CreateDirectory(Path.GetDirectoryName(page_path));
				File.WriteAllText(page_path, content?.ToString() ?? string.Empty);
				return new Dictionary<string, string> { { "FileName", id } };
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}

		/// <summary>
		/// Deleting a page that does not exist still returns true.
		/// </summary>
		public object PageDeleteRequest(HttpRequestContext context, string id)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (string.IsNullOrEmpty(HmiPagesDirectory))
			{
				return "HMI directory path does not exist";
			}

			try
			{
				var page_path = ResolvePathWithin(HmiPagesDirectory, id);
				if (File.Exists(page_path))
				{
					File.Delete(page_path);
				}
				return true;
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}

		/// <summary>
		/// Saves an image sent as base64 text (a data URL or plain) next to the HMI files, under the given file name.
		/// </summary>
		public object ImageSaveRequest(HttpRequestContext context, string file, Dictionary<string, string> content)
		{
			try
			{
				string data = content?.Where(i => i.Key != "FileName").Select(i => i.Value).FirstOrDefault() ?? string.Empty;
				int comma = data.IndexOf(',');
				if (data.StartsWith("data:") && comma > 0)
				{
					data = data.Substring(comma + 1);
				}
				return FileSaveRequest(context, file, Convert.FromBase64String(data));
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}
		#endregion
	}
}
