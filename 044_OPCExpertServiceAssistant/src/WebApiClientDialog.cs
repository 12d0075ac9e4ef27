using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using LiteInterfaces.Controls;
using LiteInterfaces.Web;

namespace OPC_Expert_Service_Assistant
{
    /// <summary>
    /// Sends a GET request to a web API address (a REST plug-in server's, for example) and shows
    /// the JSON answer.
    /// </summary>
    public class WebApiClientDialog : Form
    {
        private readonly TextBox m_url = new TextBox { Dock = DockStyle.Fill, Text = "http://localhost/" };
        private readonly Button m_send = new Button { Text = "&Send", Dock = DockStyle.Right, Width = 80 };
        private readonly JsonTextbox m_response = new JsonTextbox { Dock = DockStyle.Fill };

        public WebApiClientDialog()
        {
            Text = "Web API Client";
            Size = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;
            var top = new Panel { Dock = DockStyle.Top, Height = m_url.PreferredHeight + 4, Padding = new Padding(2) };
            top.Controls.Add(m_url);
            top.Controls.Add(m_send);
            Controls.Add(m_response);
            Controls.Add(top);
            AcceptButton = m_send;
            m_send.Click += async (s, e) => await SendAsync();
        }

        private async Task SendAsync()
        {
            string url = m_url.Text.Trim();
            m_send.Enabled = false;
            try
            {
                string json = await Task.Run(() => Rest.Get(url));
                m_response.SetText(json);
            }
            catch (Exception e)
            {
                m_response.SetError(e.Message);
            }
            finally
            {
                m_send.Enabled = true;
            }
        }
    }
}
