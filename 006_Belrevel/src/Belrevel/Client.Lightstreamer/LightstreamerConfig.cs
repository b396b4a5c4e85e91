/*
 * Plain settable properties with no defaults or checks, so an unset number stays 0 and an unset
 * string stays null.
 */
namespace Client.Lightstreamer
{
    /// <summary>
    /// The Lightstreamer settings of a session; times in milliseconds.
    /// </summary>
    public class LightstreamerConfig
    {
        public string LSSignature { get; set; }
        public string LSSnapshot { get; set; }
        public long LSRetryDelayTime { get; set; }
        public long LSFirstRetryMaxTime { get; set; }
        public long LSStalledTimeout { get; set; }
        public long LSReconnectTimeout { get; set; }
        /// <summary>
        /// Unlike the long timeouts above, this and the next interval are doubles, so they can hold
        /// fractional milliseconds.
        /// </summary>
        public double LSHeatBeatSequenceTime { get; set; }
        public double LSLastActiveSessionInterval { get; set; }
    }
}
