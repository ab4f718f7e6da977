using System.Runtime.InteropServices;

namespace cti
{
    /// <summary>
    /// Sequential layout keeps fields in declaration order, so the native stats block can be copied
    /// straight into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AM_BANDWIDTH_STATS
    {
        /// <summary>
        /// Field order and types must match the native struct exactly; adding, removing or
        /// reordering fields shifts every later value.
        /// </summary>
        public float upload_rate; /**< Real-time upload rate (bits/second) */
        public float download_rate; /**< Real-time download rate (bits/second) */

        public int incoming_received; /**< Number of packets received in packets */
        public int incoming_expected; /**< Number of packets expected in packets */
        public int incoming_packetloss; /**< Number of incoming packetloss in packets
	*/
        public int incoming_outoftime; /**< Number of incoming packets received too late
                                       in packets */
        public int incoming_notplayed; /**< Number of incoming signal dropped because it
	 wasn't played on time in packets. */
        public int incoming_discarded; /**< Number of incoming packets discarded in
	 packets */

        public int outgoing_sent; /**< Number of outgoing packets sent in packets */

        /// <summary>
        /// Jitter is in seconds while the rates above are bits per second.
        /// </summary>
        public float incoming_average_jitter; /**< Incoming jitter in seconds */

        public float rtcp_upload_rate; /**< RTCP packets upload rate (in bits/second)*/
        public float rtcp_download_rate;/**< RTCP packets download rate (in bits/second)*/

        public float rtp_upload_rate; /**< RTP packets upload rate (in bits/second) */
        public float rtp_download_rate;/**< RTP packets download rate (in bits/second)*/

        public float other_upload_rate;/**< other packets upload rate (in bits/second)*/
        public float other_download_rate;/**< other packets download rate(in bits/second)*/
        /// <summary>
        /// The misspelled name is kept as is; renaming the field does not change the layout.
        /// </summary>
        public float bad_downlnoad_rate;/**< Undecodable packets download rate (in
                                     bits/second)*/

        public int reserved1;/**< reserved field. */
        /// <summary>
        /// Reserved fields keep the struct size matching the native block and must stay even when
        /// unused.
        /// </summary>
        public int reserved2;/**< reserved field. */
        public int reserved3;/**< reserved field. */
        public int reserved4;/**< reserved field. */
    }
}
