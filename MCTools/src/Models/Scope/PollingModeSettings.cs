/*
 * Holds the polling-mode sample rate in milliseconds, starting at 100 ms, and publishes the 50 to
 * 2000 ms range through MinSampleRate and MaxSampleRate. SampleRate itself stores any value as
 * given.
 */
using System;

namespace MCTools.Models.Scope
{
    /// <summary>
    /// Direct method settings.
    /// </summary>
    public class PollingModeSettings
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PollingModeSettings()
        {
            _u32SampleRate = DEFAULT_SAMPLE_RATE_MILLISECONDS;
        }
        /// <summary>
        /// Copies only the sample rate, since the limits are constants shared by every instance; a
        /// null argument throws NullReferenceException.
        /// </summary>
        public PollingModeSettings(PollingModeSettings pollingModeSettings)
        {
            _u32SampleRate = pollingModeSettings.SampleRate;
        }
        #endregion

        #region Private Constants
        private const uint DEFAULT_SAMPLE_RATE_MILLISECONDS = 100;
        private const uint MINIMUM_SAMPLE_RATE_MILLISECONDS = 50;
        private const uint MAXIMUM_SAMPLE_RATE_MILLISECONDS = 2000;
        #endregion

        #region Attributes
        /// <summary>
        /// UInt32, so a value such as 0 or 5000 is stored unchanged; keeping it within 50..2000 is
        /// left to the caller.
        /// </summary>
        private UInt32 _u32SampleRate;
        #endregion

        #region Public Properties
        /// <summary>
        /// Direct method sample rate.
        /// </summary>
        public UInt32 SampleRate
        {
            get { return _u32SampleRate; }
            set { _u32SampleRate = value; }
        }
        /// <summary>
        /// Direct method minimum sample rate.
        /// </summary>
        public UInt32 MinSampleRate
        {
            get { return MINIMUM_SAMPLE_RATE_MILLISECONDS; }
        }
        /// <summary>
        /// Direct method maximum sample rate.
        /// </summary>
        public UInt32 MaxSampleRate
        {
            get { return MAXIMUM_SAMPLE_RATE_MILLISECONDS; }
        }
        #endregion
    }
}
