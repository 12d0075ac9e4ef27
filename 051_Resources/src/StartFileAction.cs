/*
 * Runs the program or file named by FileLocation when a trigger fires with any event other than
 * OnFalse. It waits for the process to finish, then logs a non-zero exit code or any exception. It
 * can also turn itself into XML text through a serializer for the base Action type.
 */
using CommonInterfaces;
using Debugging;
using System;
using System.Text;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class StartFileAction : Action
    {
        /// <summary>
        /// Public field, so it is written to XML as an element; it is used unchanged as the process
        /// file name.
        /// </summary>
        public string FileLocation;
        
        public StartFileAction() { }
        public StartFileAction(string sFile) {
            FileLocation = sFile;
        }

        /// <summary>
        /// Serializes through a serializer for the base Action type into a StringBuilder and
        /// returns its text.
        /// </summary>
        public override string SerializeToXml()
        {
            System.Text.StringBuilder input = new StringBuilder();
            System.Xml.XmlWriter output = System.Xml.XmlWriter.Create(input);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Action));
            x.Serialize(output, this);
            return input.ToString();
        }


        public override void Trigger(TriggerEvent trig)
        {
        }

         public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            // Only OnFalse leaves early; every other event, listed or not, goes on to start the
            // process.
            switch (trig)
            {
                case TriggerEvent.OnWrite:
                    { break; }
                case TriggerEvent.OnTrue:
                    {
                        break;
                    }
                case TriggerEvent.OnLowToHigh:
                    {
                        break;
                    }
                case TriggerEvent.OnHighToLow:
                    {
                        break;
                    }
                case TriggerEvent.OnChange:
                    {
                        break;
                    }
                case TriggerEvent.OnLC:
                    { break; }
                case TriggerEvent.OnHC:
                    { break; }
                case TriggerEvent.OnFalse:
                    {
                        return;
                    }
                default:
                    break;
            }

            bool start = true;
            bool StartSucceed = false;

            // A non-zero exit code is logged; the process is not started again.
            while (start)
            {
                // Cleared before anything else, so the loop body runs once per trigger however it
                // ends.
                start = false;
                try
                {
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = FileLocation;
                    proc.Start();
                    StartSucceed = false;
                    // Blocks the thread that called Trigger until the started process exits,
                    // however long that takes.
                    proc.WaitForExit();
                    var exitCode = proc.ExitCode;
                    if(exitCode != 0)
                    {
                        LogTrace.WriteError("16062101 - There was a problem trying to start the process. Exception: " + exitCode);
                    }
                    else
                        start = false;

                }
                catch (Exception ex)
                {
                    // Failures from Process.Start or the wait, such as an empty file name or a
                    // file that cannot be run, land here and are logged, not rethrown.
                    LogTrace.WriteError("16062102 - There was a problem trying to start the process. StartSucceed: " + StartSucceed + ". Exception: " + ex);
                    start = false;
                }                  
            }
        }

        internal override void Create()
        {
        }
    }
}
