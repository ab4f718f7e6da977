namespace cti
{
    /// <summary>
    /// One softphone call, kept by amsipapi in Amsip.sip_call_collection. The panels find its
    /// WindowsApi.CallInfo by RemoteCallerNumber == otherInfoNumber.
    /// </summary>
    public class SipCall
    {
        public string RemoteCallerNumber;
        public int cid;
        public int tid;
        public int did;                 // dialog id, 0 until an outgoing call is answered
        public int audio_isonhold;      // 1 while on hold
        public bool isIncomingCall;
        public object id_call;
        public int transfer_did;        // the dialog a transfer of this call refers, set once answered
        public int refer_cid;           // call that an attended transfer of this call replaces, 0 when blind
        public int refer_did;
    }
}
