/*
 * Last Contact
 * Date: 2008/7/18
 * - Monitor the clients activity
 * - Notify the server when the client is no longer responding
 * - This class is intended to keep track of the client activity
 * - Client (ie HMI, SCADA) talks to OPC server through DCOM
 * - If the client crashes, the DCOM connection remains
 * - Server needs to decide if the client is dead, and remove that connection.
 * */

using System;
using System.Threading;

namespace ExpertComServer
{
    /// <summary>
    /// Starts a one-shot timer that raises ContactExpired once TimeOut milliseconds pass without a
    /// call to UpdateContact. Each contact pushes the deadline back.
    /// </summary>
    public class LastContact
    {
        public enum ContactType { Callback, Poll, GetStatus, None, CreateSubscription };
        public ContactType LastContactType { get; set;} = ContactType.None;
        public int TimeOut { get; private set; } = 0;
        private Timer m_timer;
        private DateTime m_lastcontact = DateTime.MinValue;

        public delegate void NoContact(String message);
        public event NoContact ContactExpired;

        public LastContact(int timeout)
        {
            TimeOut = timeout;
        }

        public void UpdateContact(ContactType type)
        {
            // Before Start the timer is null, so contact is only recorded and no countdown runs
            // yet.
            if (m_timer != null)
                m_timer.Change(TimeOut, Timeout.Infinite);            

            m_lastcontact = DateTime.Now;

            LastContactType = type;

			System.Console.WriteLine("LastContact was updated:" + LastContactType.ToString());
		}

        /// <summary>
        /// Returns false for a negative rate, or when the current timeout is already longer than
        /// the rate. A rate equal to the current timeout is accepted.
        /// </summary>
        public bool NegotiateNewTimeout(int updaterate)
        {
            if (updaterate < 0)
                return false;

            if(TimeSpan.FromMilliseconds(TimeOut) > TimeSpan.FromMilliseconds(updaterate))
            {
                //Dont renegotiate, because the new subscription update rate is less than the current timeout
                return false;
            }
         
            //Set the new timeout to 3 updat intervals
            TimeOut = updaterate * 3;

            return true;
        }

        public void Start()
        {
            // A timeout of -1 means infinite, so the timer never fires. Values below -1 would make
            // the Timer constructor throw.
            if (TimeOut < -1)
                throw new ArgumentOutOfRangeException("Timeout", "The Timeout is set to less than the minimum.  Make sure the timeout is -1(infinite) or greater in milliseconds");           
           
            // The period is Timeout.Infinite, so the callback runs at most once per arm, unless
            // UpdateContact re-arms it.
            m_timer = new Timer(new TimerCallback(TimerFired),null, TimeOut, Timeout.Infinite);
        }

        private void TimerFired(object state)
        {
            String info;

            info = String.Format("We have not recieved any DCOM call from the server in {0} minutes.  The last update we recieved was at:{1}.  We will dispose this connection.", TimeSpan.FromMilliseconds(TimeOut), m_lastcontact);
            
            Console.WriteLine(info);
            // This runs on a thread-pool thread. Handlers must not assume they are on the caller's
            // thread.
            ContactExpired?.Invoke(info); //When the TimerFired Call back occurs, and we call the ContactExpired event, the Subscription will call Dispose

        }

        public void Stop()
        {
            if (m_timer != null)
                m_timer.Dispose();

            m_timer = null;
        }

    }
}
