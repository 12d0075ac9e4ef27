using System;
namespace Resources
{
    /// <summary>
    /// The playback interface for the file driver object in HMISimulationMain
    /// </summary>
    public interface IPlayback
    {
        /// <summary>
        /// Running has a setter, so callers can pause playback directly as well as through Start
        /// and Stop.
        /// </summary>
        bool Running { get; set; }
        void StartSimulation();
        void StopSimulation();
        void Reset();
        /// <summary>
        /// Seek moves the playback position without changing Running.
        /// </summary>
        void Seek(DateTime time);
    }
}
