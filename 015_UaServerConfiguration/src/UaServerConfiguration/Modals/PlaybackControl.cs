/*
 * Lets a user inspect and drive a CSV playback server. The constructor stores the server, then
 * fills the labels, timestamp choice and start-time picker from its header and settings.
 * Play/Stop, Reset and Apply send the checked timestamp type (each radio button's Tag holds a
 * Timestamp value) and the picker time back through CSVBundleServer and IPlayback casts. The
 * picker's MinDate is the file's first subscription update, which FromStart and the start-time
 * reset button both depend on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Resources;
using static Resources.Drivers.CSVSimulator;
using Resources.Drivers;

namespace UaServerConfiguration.Modals
{
    public partial class PlaybackControl : Form
    {
        /// <summary>
        /// True when the picker exactly equals the file's first subscription update; the whole
        /// DateTime is compared, though the picker shows only the time of day.
        /// </summary>
        private bool FromStart
        {
            get
            {
                DateTime currentpicker = PlaybackStartPicker.Value;
                HeaderInformation info = (m_playbackserver as CSVBundleServer).HeaderInformation;
                return (currentpicker == info.FirstSubscriptionUpdate.Timestamp);
            }
        }

        private EServer m_playbackserver;
        /// <summary>
        /// Server to configure
        /// </summary>
        public EServer PlaybackServer
        {
            get
            {
                return m_playbackserver;
            }
            private set
            {
                m_playbackserver = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Server">Server to configure</param>
        public PlaybackControl(EServer Server)
        {
            InitializeComponent();
            // Members cast this with as, so a server that is not a CSVBundleServer becomes null and
            // throws on first use in SetupFormOptions.
            m_playbackserver = Server;
            SetupFormOptions();
        }

        /// <summary>
        /// Setup the form with the current server parameters.
        /// </summary>
        private void SetupFormOptions()
        {
            lbl_Servername.Text = (m_playbackserver as CSVBundleServer).HeaderInformation.Serverinfo.Description;
            lbl_ServerProgid.Text = (m_playbackserver as CSVBundleServer).HeaderInformation.Serverinfo.ProgID;
            lbl_NumberofItems.Text = (m_playbackserver as CSVBundleServer).HeaderInformation.NumberOfItems.ToString();
            lbl_Filestarttime.Text = (m_playbackserver as CSVBundleServer).HeaderInformation.FirstSubscriptionUpdate.Timestamp.ToString();

            // The text mirrors Running because btn_PlayStop_Click chooses play or stop from this
            // text, not from the server.
            if ((m_playbackserver as CSVBundleServer).Running)
                btn_PlayStop.Text = "Stop";
            else
                btn_PlayStop.Text = "Play";

            // Offset leaves the designer default,
            // File, checked.
            switch ((m_playbackserver as CSVBundleServer).Settings.ItemTimestamp.TimeType)
            {
                case Resources.Drivers.Timestamp.Current:
                    rb_TimestampCurrent.Checked = true;
                    break;

                case Resources.Drivers.Timestamp.Recorded:
                    rb_TimestampFile.Checked = true;
                    break;

                case Resources.Drivers.Timestamp.Subscription:
                    rb_timestampSubscription.Checked = true;
                    break;
            }

            Timestamp t = (Timestamp)gb_Timestamp.Controls.OfType<RadioButton>().First(b => b.Checked).Tag;

            SetDateTimePicker();
        }

        /// <summary>
        /// Set the date time picker to the file start time.
        /// </summary>
        private void SetDateTimePicker()
        {
            // MinDate is set before Value so the file start is never rejected as below the
            // minimum; it also marks the time that FromStart and btn_Resetstarttime_Click use.
            PlaybackStartPicker.MinDate = (m_playbackserver as CSVBundleServer).HeaderInformation.FirstSubscriptionUpdate.Timestamp;

            try
            {
                PlaybackStartPicker.Value = (m_playbackserver as CSVBundleServer).HeaderInformation.FirstSubscriptionUpdate.Timestamp;
            }
            catch (Exception e)
            {
                // If setting the value throws, the error is logged and the picker falls back to
                // MinDate, so construction does not fail.
                Debugging.LogTrace.WriteError("16100703 - There was an error trying to set the first known time. Exception: " + e.Message);
                PlaybackStartPicker.Value = PlaybackStartPicker.MinDate;
            }
        }

        /// <summary>
        /// Starts or stops the simulation and sets the button text accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_PlayStop_Click(object sender, EventArgs e)
        {
            // The branch depends on the text being exactly Play or Stop.
            if (btn_PlayStop.Text == "Play") // simulation isn't running
            {
                // The checked button's Tag gives the timestamp type, saved with the existing
                // offset before StartSimulation so the new run uses it; First throws if no button
                // is checked.
                Timestamp t = (Timestamp)gb_Timestamp.Controls.OfType<RadioButton>().First(b => b.Checked).Tag;
                (m_playbackserver as CSVBundleServer).Settings.UpdateOptions(t, (m_playbackserver as CSVBundleServer).Settings.ItemTimestamp.Offset);

                (m_playbackserver as IPlayback).StartSimulation();
                btn_PlayStop.Text = "Stop";
                lbl_PlaybackStatus.Text = "Running.";
            }else//simulation is running
            {
                (m_playbackserver as IPlayback).StopSimulation();
                btn_PlayStop.Text = "Play";
                lbl_PlaybackStatus.Text = "Not running.";
            }
        }

        private void Btn_Reset_Click(object sender, EventArgs e)
        {
            // Running is read before Reset so a simulation that was playing is started again
            // afterwards, while a stopped one stays stopped.
            Boolean ToStart = (m_playbackserver as IPlayback).Running;
            (m_playbackserver as IPlayback).Reset();
            
            
            // Seek runs only when the picker differs from the file start; for example, after Reset
            // to start of file the picker equals MinDate, FromStart is true, and playback begins
            // at the first update.
            if(!FromStart)
                (m_playbackserver as IPlayback).Seek(PlaybackStartPicker.Value);
            
            if (ToStart)
                //Load the data into the server
                (m_playbackserver as IPlayback).StartSimulation();
        }

        private void btn_Apply_Click(object sender, EventArgs e)
        {
            // Saves the selected timestamp type with the current offset without starting, stopping
            // or resetting the simulation.
            Timestamp t = (Timestamp)gb_Timestamp.Controls.OfType<RadioButton>().First(b => b.Checked).Tag;
            (m_playbackserver as CSVBundleServer).Settings.UpdateOptions(t, (m_playbackserver as CSVBundleServer).Settings.ItemTimestamp.Offset);
        }

        private void btn_Resetstarttime_Click(object sender, EventArgs e)
        {
            // MinDate holds the file's first update time, so the next Reset will skip Seek.
            PlaybackStartPicker.Value = PlaybackStartPicker.MinDate;
        }

        private void PlaybackStartPicker_Leave(object sender, EventArgs e)
        {
            tt_Tippy.Show("You must hit Reset in order for the start time to take effect",PlaybackStartPicker);
        }

        private void rb_Timestamp_CheckedChanged(object sender, EventArgs e)
        {
            tt_Tippy.Show("You must hit Reset in order for the timestamp change to take effect",sender as Control);
        }
    }
}
