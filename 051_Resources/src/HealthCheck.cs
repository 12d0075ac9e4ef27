using System;
using System.Threading;

namespace Resources
{
    [Serializable]
    public class HealthCheck
    {
        public int CheckRate { get; private set; } = 5000;

        /// <summary>
        /// The timer is not serialized, so a deserialized instance reports Enabled false until
        /// Start is called.
        /// </summary>
        [field: NonSerialized]
        public Timer healthTimer { get; set; } = null;

        /// <summary>
        /// when enabled check to determine if server is connected
        /// </summary>
        public bool DoServerNotConnectedCheck = InterProcess.ExpertConfiguration.Options.HealthCheckerServerConnectionCheck;

        /// <summary>
        /// when enabled check to determine if subscription is enabled
        /// </summary>
        public bool DoSubscriptionNotEnabledCheck = InterProcess.ExpertConfiguration.Options.HealthCheckerSubscriptionEnabledCheck;

        /// <summary>
        /// when enabled check to determine if item has reached max age
        /// </summary>
        public bool DoItemReachedMaxAgeCheck = InterProcess.ExpertConfiguration.Options.MaximumAgeToggle;

        /// <summary>
        /// when enabled check to determine if item is enabled respecting partner configuration
        /// </summary>
        public bool DoItemNotEnabledCheck = InterProcess.ExpertConfiguration.Options.HealthCheckerItemEnabledCheck;

        /// <summary>
        /// when enabled Item Active flag in addition to Item Enabled flag will be used to determine healthy item
        /// </summary>
        public bool DoItemNotActiveCheck = InterProcess.ExpertConfiguration.Options.HealthCheckerItemActiveCheck;

        /// <summary>
        /// The Do… switches are copied from global options when the instance is built, so later
        /// option changes don't reach it.
        /// </summary>
        public HealthCheck(int checkRate = 5000)
        {
            CheckRate = checkRate;
        }
        public bool Enabled 
        { 
            get
            { 
                return healthTimer != null;
            } 
        }
        
        public delegate void Checkhealth();

        public event Checkhealth checkhealth;

        /// <summary>
        /// Runs on a thread-pool thread, so handlers run off the UI thread and may overlap if one
        /// check outlasts CheckRate.
        /// </summary>
        private void timer_fired(object state) 
        {
            CheckHealth();
        }

        public void CheckHealth()
        {
            checkhealth?.Invoke();
        }

        public void Start()
        {
            // The first check fires after one CheckRate interval, then every CheckRate
            // milliseconds.
            healthTimer = new Timer(timer_fired, null, CheckRate, CheckRate);
        }

        public void Stop()
        {
            healthTimer?.Dispose();
            healthTimer = null;
        }

        public void SetCheckRate(int value)
        {
            // Disposes any running timer before the new rate is set; this always restarts, even a
            // checker that was stopped.
            Stop();
            CheckRate = value;
            Start();
        }
    }
}
