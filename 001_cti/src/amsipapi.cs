using System;
using System.Linq;

namespace cti
{
    /// <summary>
    /// state maps to display text: below 1 is waiting, 1 is contacting, 2 is established, 3 is
    /// terminated. Values of 4 or more keep "no call pending...".
    /// </summary>
    public class AM_CALL
    {
        public int cid;
        public int tid;
        public int did;
        public string remote_address;
        public int transfer_cid;
        public int transfer_did;

        public int state;    /* state of the dialog*/

        public int cid_code;

        public string cid_status;

        // Position in call_list
        public int call_idx;


        public override String ToString()
        {
            string state_msg = "no call pending...";
            if (state < 1)
                state_msg = "---? "
                        + remote_address + " //  Waiting for answer from remote party";
            else if (state < 2)
                state_msg = "---> "
                        + remote_address + " //  Remote party is being contacted";
            else if (state < 3)
                state_msg = "<--> "
                        + remote_address + " //  Call established";
            else if (state < 4)
                state_msg = "---- "
                        + remote_address + " //  Call terminated";
            return state_msg;
        }
    }

    /// <summary>
    /// The send and receive flags and the refer ids start at -1, so a value of zero or more means
    /// the SIP layer has set them. The state thresholds follow AM_CALL, but the first two states
    /// show the last status code and text instead.
    /// </summary>
    public class AM_DIALOG
    {
        public int cid;
        public int tid;
        public int did;
        public string remote_address;
        public int state;    /* state of the dialog*/

        public int cid_code;

        public string cid_status;
        public int audio_sendrecv = -1;
        public int video_sendrecv = -1;
        public int muted;

        public int refer_cid = -1; /* CID of the SUBSCRIBE negotiation. */
        public int refer_did = -1; /* DID of the SUBSCRIBE negotiation. */


        public override String ToString()
        {
            string state_msg = "no dialog pending...";
            if (state < 1)
                state_msg = "---> "
                        + remote_address + " // " + cid_code.ToString() + " " + cid_status;
            else if (state < 2)
                state_msg = "<---> "
                        + remote_address + " // " + cid_code.ToString() + " " + cid_status;
            else if (state < 3)
                state_msg = "<--> "
                        + remote_address + " //  Call established";
            else if (state < 4)
                state_msg = "---- "
                        + remote_address + " //  Call terminated";
            return state_msg;
        }
    }
}
