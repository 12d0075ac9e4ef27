/*
 * Reports when an item's value has stayed the same for at least Seconds seconds (NoValueChange)
 * and when it changes again after that (Good). Set starts a one-second System.Timers.Timer whose
 * Elapsed handler calls InternalCheck; Check is empty, so WatchDog.Check has no effect on this
 * trigger. Values are compared as strings from GetValueAsString, and _LastTime holds the time of
 * the last change seen. Stop tears the timer down.
 */
using CommonInterfaces;
using Debugging;
using System;
using System.ComponentModel;
using System.Timers;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable()]
    [XmlRoot("Trigger")]
    public class ValueNoChangeTrigger : Trigger
    {
        /// <summary>
        /// Threshold in seconds, compared with &gt;=; 0 raises on the first unchanged tick after a
        /// change.
        /// </summary>
        public int Seconds { get; set; }

        [NonSerialized, XmlIgnore]
        private Timer timer;

        [XmlIgnore]
        private string m_oldvalue;
        /// <summary>
        /// The default DateTime stands for "no change seen yet", so no time counts as elapsed until
        /// a first change has been recorded; the first tick always counts as a change because
        /// m_oldvalue starts out null.
        /// </summary>
        private DateTime _LastTime = new DateTime();

        public ValueNoChangeTrigger() { }


        public override void Check()
        {
        }

        public void InternalCheck()
        {
            if (!Item.Properties.Validated) return;
            if (!Item.Server.Connected) return;
            if (DontTriggerWhenNull && Item.Properties.Value == null)
                return;

            string valuenew = Item.Properties.GetValueAsString();
            DateTime newtime = DateTime.Now;

            bool valuesarethesame = valuenew == m_oldvalue;
            // Example: Seconds is 10, the last change was at 12:00:00 and the tick is at 12:00:10,
            // so 10 >= 10 and the time has elapsed.
            bool timehaselapsed = (_LastTime != new DateTime()) && (newtime - _LastTime).TotalSeconds >= Seconds;

            System.Console.WriteLine(m_oldvalue + " : " + valuenew + " : " + valuesarethesame.ToString() + " : " + timehaselapsed.ToString() + " : " + _LastTime.ToString() + " : " + newtime.ToString() + " : " + (newtime - _LastTime).TotalSeconds.ToString());

            // While raised with WaitForGoodStatus set, only a change is acted on, and it clears
            // the trigger. With WaitForGoodStatus false this branch is skipped, so NoValueChange
            // is raised again on every tick while the value stays unchanged.
            if (this.Triggered && WaitForGoodStatus)
            {
                LogTrace.WriteImportantInfo("16093002 - The Trigger has already been triggered. Item: " + Item.BrowsePath);

                if (!valuesarethesame)
                {
                    LogTrace.WriteImportantInfo("trigger is now good. Value:" + valuenew +  " Valueold: " + m_oldvalue + " Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);

                    this.Triggered = false;
                    OnPropertyChanged(this, new PropertyChangedEventArgs(TriggerEvent.Good.ToString()));
                }
            }
            else if (valuesarethesame & timehaselapsed)
            {
                LogTrace.WriteImportantInfo("16093005- Sending out trigger. Value:" + valuenew + " Valueold: " + m_oldvalue + " Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);

                this.Triggered = true;
                OnPropertyChanged(this, new PropertyChangedEventArgs(TriggerEvent.NoValueChange.ToString()));

                LogTrace.WriteImportantInfo("16093006- Done sending out the trigger. Value:" + valuenew + " Valueold: " + m_oldvalue + " Item: " + Item.BrowsePath + ". Server: " + Item.Server.UserFriendlyName + ". Computer: " + Item.Server.Computer.UserFriendlyName);

            }

            // _LastTime moves only on a change, so unchanged ticks keep adding to the elapsed
            // time.
            m_oldvalue = Item.Properties.GetValueAsString();

            if (!valuesarethesame)
                _LastTime = DateTime.Now;
        }




        public override void Create()
        {
        }
        
        public override void ReInitialize()
        {
        }

        public override void Set()
        {
            // With no SynchronizingObject, Elapsed runs on a thread-pool thread, so InternalCheck
            // runs off the caller's thread once a second.
            timer = new Timer();
            timer.Interval = 1000; // 1000 ms = 1 sec
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            InternalCheck();
        }

        /// <summary>
        /// Unsubscribes before disposing and nulls the field, so a second call does nothing.
        /// </summary>
        public override void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= timer_Elapsed;
                timer.Dispose();
                timer = null;
            }
        }
    }
}
