using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Debugging;
using Newtonsoft.Json;
using QRCoder;
using Resources;
using Resources.Extensions;

namespace OPCExpert
{
    /// <summary>
    /// The REST API entry of the right-click menu: the selected items' REST API URLs (read, subscribe,
    /// write; copied, opened in a browser or shown as a QR code), code snippets that call them, their
    /// item IDs and their values as JSON.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        private static readonly string[] RestApiSnippetLanguages = { "C#", "Python", "JavaScript", "PowerShell", "curl" };

        /// <summary>Builds the REST API menu (once, with the right-click menu).</summary>
        private void Initialize_RestApiCommandMenuItems()
        {
            InitializeToolStripMenuItem(TSMI_RestApiCommand_MainMenu, nameof(TSMI_RestApiCommand_MainMenu), "REST &API");
            InitializeToolStripMenuItem(TSMI_RestApi_ItemID_MainMenu, nameof(TSMI_RestApi_ItemID_MainMenu), "Copy &Item IDs", RestApiCopyItemIds_Click);
            InitializeToolStripMenuItem(TSMI_RestApi_Url_MainMenu, nameof(TSMI_RestApi_Url_MainMenu), "&Url");
            InitializeToolStripMenuItem(TSMI_RestApi_Url_ReadMenu, nameof(TSMI_RestApi_Url_ReadMenu), "&Read");
            InitializeToolStripMenuItem(TSMI_RestApi_Url_SubscribeMenu, nameof(TSMI_RestApi_Url_SubscribeMenu), "&Subscribe");
            InitializeToolStripMenuItem(TSMI_RestApi_Url_WriteMenu, nameof(TSMI_RestApi_Url_WriteMenu), "&Write");
            InitializeToolStripMenuItem(TSMI_RestApi_Url_StringOpenLocalBrowser, nameof(TSMI_RestApi_Url_StringOpenLocalBrowser), "&Open Read Url in Browser", RestApiOpenInBrowser_Click);
            InitializeToolStripMenuItem(TSMI_RestApi_Url_StringQRCode, nameof(TSMI_RestApi_Url_StringQRCode), "Read Url as &QR Code", RestApiQRCode_Click);
            TSMI_RestApi_Url_MainMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                TSMI_RestApi_Url_ReadMenu, TSMI_RestApi_Url_SubscribeMenu, TSMI_RestApi_Url_WriteMenu,
                new ToolStripSeparator(), TSMI_RestApi_Url_StringOpenLocalBrowser, TSMI_RestApi_Url_StringQRCode
            });

            InitializeToolStripMenuItem(TSMI_RestApi_Snippet_MainMenu, nameof(TSMI_RestApi_Snippet_MainMenu), "&Snippet");
            InitializeToolStripMenuItem(TSMI_RestApi_Snippet_ReadMenu, nameof(TSMI_RestApi_Snippet_ReadMenu), "&Read");
            InitializeToolStripMenuItem(TSMI_RestApi_Snippet_WriteMenu, nameof(TSMI_RestApi_Snippet_WriteMenu), "&Write");
            InitializeToolStripMenuItem(TSMI_RestAPISnippetHttpNonSecure, nameof(TSMI_RestAPISnippetHttpNonSecure), "&HTTP", RestApiHttpsMenuItemClickEventHandler);
            InitializeToolStripMenuItem(TSMI_RestAPISnippetHttpSecure, nameof(TSMI_RestAPISnippetHttpSecure), "HTTP&S", RestApiHttpsMenuItemClickEventHandler);
            TSMI_RestAPISnippetHttpNonSecure.Checked = !RestApiSnippetHttps;
            TSMI_RestAPISnippetHttpSecure.Checked = RestApiSnippetHttps;
            TSMI_RestApi_Snippet_MainMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                TSMI_RestApi_Snippet_ReadMenu, TSMI_RestApi_Snippet_WriteMenu, TSMI_RestAPISnippetHttpDivider,
                TSMI_RestAPISnippetHttpNonSecure, TSMI_RestAPISnippetHttpSecure
            });
            // Choosing HTTP or HTTPS keeps the menu open.
            TSMI_RestApi_Snippet_MainMenu.DropDown.Closing += RestApiHttpsMenuItemClosingEventHandler;

            InitializeToolStripMenuItem(TSMI_RestApi_AsJson_MainMenu, nameof(TSMI_RestApi_AsJson_MainMenu), "Copy as &JSON", RestApiAsJson_Click);
            TSMI_RestApiCommand_MainMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                TSMI_RestApi_ItemID_MainMenu, TSMI_RestApi_Url_MainMenu, TSMI_RestApi_Snippet_MainMenu, TSMI_RestApi_AsJson_MainMenu
            });
            TSMI_RestApiCommand_MainMenu.Visible = false;
        }

        /// <summary>
        /// Shows the entries (the menu's reset hides those of every drop-down) and enables what the selected
        /// items allow: writing only when every item is writeable, URLs and snippets only when a REST API
        /// endpoint is known.
        /// </summary>
        private void Enable_RestApiCommandMenuItems(List<EItem> items)
        {
            foreach (ToolStripItem entry in TSMI_RestApiCommand_MainMenu.DropDownItems) entry.Visible = true;
            bool endpoint = RestApiEndpoints.Any();
            bool writeable = items.Count > 0 && items.All(i => i.Properties.Writeable);
            TSMI_RestApi_Url_MainMenu.Enabled = endpoint;
            TSMI_RestApi_Snippet_MainMenu.Enabled = endpoint;
            TSMI_RestApi_Url_WriteMenu.Enabled = writeable;
            TSMI_RestApi_Snippet_WriteMenu.Enabled = writeable;
            TSMI_RestApi_Url_StringOpenLocalBrowser.Enabled = endpoint;
            TSMI_RestApi_Url_StringQRCode.Enabled = endpoint;
            TSMI_RestAPISnippetHttpNonSecure.Checked = !RestApiSnippetHttps;
            TSMI_RestAPISnippetHttpSecure.Checked = RestApiSnippetHttps;
        }

        /// <summary>One entry a known REST API endpoint: the URL of the command for the selected items, copied when clicked.</summary>
        private void AddRestApi_UrlMenuSubItems(ToolStripMenuItem menu, string command)
        {
            menu.DropDownItems.Clear();
            List<EItem> items = TSMI_RestApiCommand_MainMenu.Tag as List<EItem> ?? new List<EItem>();
            foreach (string endpoint in RestApiEndpoints.Distinct().OrderBy(e => e))
            {
                string url;
                try
                {
                    url = GetRestApiStringFromSelectedItems(command, items, endpoint);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteWarning("No REST API url for " + endpoint + ": " + ex.Message);
                    continue;
                }
                ToolStripMenuItem entry = new ToolStripMenuItem(url) { Tag = url, ToolTipText = "Copy the url" };
                entry.Click += (s, e) => CopyRestApiText((s as ToolStripItem)?.Tag as string, "url");
                menu.DropDownItems.Add(entry);
            }
            if (menu.DropDownItems.Count == 0)
                menu.DropDownItems.Add(new ToolStripMenuItem("No REST API endpoint is known") { Enabled = false });
        }

        /// <summary>One entry a language: a code snippet that calls the read or write url, copied when clicked.</summary>
        private void AddRestApi_SnippetMenuSubItems(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            string command = menu == TSMI_RestApi_Snippet_WriteMenu ? "write?" : "read?";
            foreach (string language in RestApiSnippetLanguages)
            {
                ToolStripMenuItem entry = new ToolStripMenuItem(language) { Tag = language };
                entry.Click += (s, e) =>
                {
                    List<EItem> items = TSMI_RestApiCommand_MainMenu.Tag as List<EItem> ?? new List<EItem>();
                    string url = GetRestApiStringFromSelectedItems(command, items, null, RestApiSnippetHttps);
                    CopyRestApiText(CreateRestApiSnippet(language, url), language + " snippet");
                };
                menu.DropDownItems.Add(entry);
            }
        }

        /// <summary>A short program in the language that calls the url and prints the JSON answer.</summary>
        private static string CreateRestApiSnippet(string language, string url)
        {
            switch (language)
            {
                case "C#":
                    return "using (var client = new System.Net.Http.HttpClient())" + Environment.NewLine +
                           "{" + Environment.NewLine +
                           "    string json = client.GetStringAsync(\"" + url + "\").Result;" + Environment.NewLine +
                           "    System.Console.WriteLine(json);" + Environment.NewLine +
                           "}";
                case "Python":
                    return "import requests" + Environment.NewLine + "response = requests.get(\"" + url + "\")" + Environment.NewLine + "print(response.json())";
                case "JavaScript":
                    return "fetch(\"" + url + "\")" + Environment.NewLine + "    .then(response => response.json())" + Environment.NewLine + "    .then(data => console.log(data));";
                case "PowerShell":
                    return "Invoke-RestMethod -Uri \"" + url + "\" -Method Get";
                default:
                    return "curl -X GET \"" + url + "\"";
            }
        }

        private void CopyRestApiText(string text, string what)
        {
            if (string.IsNullOrEmpty(text)) return;
            Clipboard.SetText(text);
            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Copied the REST API " + what + " to the clipboard.";
            SendMessageToListView(info);
        }

        private List<EItem> RestApiSelectedItems => TSMI_RestApiCommand_MainMenu.Tag as List<EItem> ?? new List<EItem>();

        private void RestApiCopyItemIds_Click(object sender, EventArgs e)
        {
            CopyRestApiText(string.Join(Environment.NewLine, RestApiSelectedItems.Select(i => i.GetItemIdentifier())), "item IDs");
        }

        private void RestApiAsJson_Click(object sender, EventArgs e)
        {
            var values = RestApiSelectedItems.Select(i => new Dictionary<string, object>
            {
                ["ItemID"] = i.GetItemIdentifier(),
                ["Value"] = i.Properties.Value,
                ["Quality"] = i.Properties.GetQualityDescription().ToString(),
                ["Timestamp"] = i.Properties.Timestamp,
            }).ToList();
            CopyRestApiText(JsonConvert.SerializeObject(values, Formatting.Indented), "JSON");
        }

        private void RestApiOpenInBrowser_Click(object sender, EventArgs e)
        {
            string url = GetRestApiStringFromSelectedItems("read?", RestApiSelectedItems, GetDefaultRestApiEndpoint());
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                CheckWindowsException(ex, "OPC Expert could not open \"" + url + "\" in a browser.", true);
            }
        }

        /// <summary>Shows the read url as a QR code, for a phone or tablet on the same network.</summary>
        private void RestApiQRCode_Click(object sender, EventArgs e)
        {
            string url = GetRestApiStringFromSelectedItems("read?", RestApiSelectedItems);
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q))
            using (QRCode code = new QRCode(data))
            using (Bitmap image = code.GetGraphic(6))
            using (Form window = new Form())
            {
                window.Text = "REST API Url";
                window.Icon = Icon;
                window.StartPosition = FormStartPosition.CenterParent;
                window.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                PictureBox picture = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Dock = DockStyle.Fill };
                Label label = new Label { Text = url, Dock = DockStyle.Bottom, Height = 36 };
                window.Controls.Add(picture);
                window.Controls.Add(label);
                window.ClientSize = new Size(Math.Max(image.Width, 300), image.Height + label.Height);
                window.ShowDialog(this);
            }
        }
    }
}
