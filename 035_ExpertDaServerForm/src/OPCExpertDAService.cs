/*
 * Hosts the server's COM class object inside a Windows service. The constructor copies the
 * arguments and drops the COM "-Embedding" switch before InitializeComponent names the service, so
 * the class id is the first argument left when the service control manager calls OnStart. OnStart
 * parses that id, builds a MyClassFactory from the same arguments and registers it with DCOM,
 * keeping the cookie in _cookie. If ole32 is absent, only an error is logged and the service keeps
 * running; any other registration failure is rethrown so the start fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using static CommonInterfaces.Utilities;
using ComServer;
using Debugging;

namespace Expert_Da_Server_Form
{
    class OPCExpertDAService : ServiceBase
    {
        private string m_host;
        private Guid m_mimicguid;
        private string m_wrappedprogid;
        private string m_description;
        private ServerConnectionType m_installtype;
        private string m_mimicprogid;
        
        /// <summary>
        /// Registration cookie written by CoRegisterClassObject; it stays 0 until OnStart registers
        /// the factory.
        /// </summary>
        private uint _cookie = 0;

        private List<string> m_args = null;

        private System.ComponentModel.IContainer components = null;

        public OPCExpertDAService(string[] args)
        {
            // The arguments are copied into a list so entries can be removed without touching the
            // caller's array.
            m_args = args.ToList();
            this.SetFromArguments();
            InitializeComponent();
        }

        protected override void OnStart(string[] startargs)
        {
            // Index 0 holds the class id once "-Embedding" is removed, and Main supplies a default
            // when there are no arguments. The Guid is parsed outside the try, so a malformed id
            // fails OnStart with a FormatException that is not logged here.
            string guidstring = m_args[0];
            Guid clsid = new Guid(guidstring);
            try
            {
                var classfactory = new MyClassFactory(m_args.ToArray());
                // A failing HRESULT is turned into an exception so the start fails.
                uint hr = ComAPI.CoRegisterClassObject(ref clsid, classfactory,
                                                4  /*CLSCTX_LOCAL_SERVER*/,
                                                1  /*MULTIPLEUSE*/,
                                                out _cookie);
                // The unchecked cast turns failure codes with the high bit set, such as
                // 0x80004005, into negative ints instead of overflowing; zero or positive success
                // codes throw nothing.
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(unchecked((int)hr));
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Where there is no DCOM (no ole32), the class object stays unregistered and the
                // service runs on, as the client does when it cannot revoke it.
                LogTrace.WriteError("The COM object could not be registered with DCOM: " + e.Message);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("An exception occurred registering the COM object with DCOM:" + e.ToString());
                // An exception that leaves OnStart makes the service control manager treat the
                // start as failed.
                throw e;
            }
        }

        /// <summary>
        /// Sets the windows Service from the passed in arguments.
        /// </summary>
        private void SetFromArguments()
        {
            int index = 0;
            #region Service Configuration

            try
            {
                // Remove the embedding.
                m_args.Remove("-Embedding");
            }
            catch (FormatException fe)
            {
                LogTrace.WriteError("The GUID passed in was not in a valid format: " + m_args[index - 1]);
                LogTrace.WriteError("Ensure the arguments for the service are in the correct format. Stopping service.");
                this.Stop();
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred creating the GUID for the COM Server: Args:" + string.Join(Environment.NewLine, m_args.ToArray()));
                LogTrace.WriteError("Windows error: " + e.ToString());
                LogTrace.WriteError("Ensure the arguments for the service are in the correct format. Stopping service.");
                this.Stop();
            }

            #endregion
        }

        protected override void OnStop()
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the name ServiceBase reports for
        /// this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "This is the mimic Service";
        }
    }
}
