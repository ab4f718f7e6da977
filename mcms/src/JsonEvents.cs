using System.Collections.Generic;

namespace mcms
{
    // JSON bodies of the messages the server publishes over MQTT (see MqttMcms's convert* methods).
    // The member names are the JSON names.

    /// <summary>"CALL" event: one call of the line.</summary>
    public class CallJsonEvent
    {
        public EventParams parameters;
    }

    /// <summary>"CALLSINFO" event: every call of the line.</summary>
    public class CallJsonInfo
    {
        public List<EventParams> parameters;
    }

    public class EventParams
    {
        public long callid;
        public long oldcallid;
        public int duration;
        public string state;
        public MyInfo my_info;
        public OtherInfo other_info;
    }

    public class MyInfo
    {
        public string number;
        public string dialed;
        public bool has_redirect;
        public string redirect_alpha;
        public string redirect_number;
    }

    public class OtherInfo
    {
        public bool is_caller;
        public string alpha;
        public string number;
        public string dialed;
        public bool has_redirect;
        public string redirect_alpha;
        public string redirect_number;
    }

    /// <summary>"MEVO" event: voicemail counters and the last voicemail event.</summary>
    public class MevoJsonEvent
    {
        public MevoStatus Status;
        public MevoEvent Event;
    }

    public class MevoStatus
    {
        public int New;
        public int Old;
        public int Quota;
    }

    public class MevoEvent
    {
        public string Type;
        public string Timestamp;
        public string From;
    }

    /// <summary>"FAX" event: fax counters and the last fax event.</summary>
    public class FaxJsonEvent
    {
        public FaxStatus Status;
        public FaxEvent Event;
    }

    public class FaxStatus
    {
        public int New;
        public int Old;
    }

    public class FaxEvent
    {
        public string Type;
        public string Timestamp;
        public string From;
        public int Pages;
    }

    /// <summary>"CALLMISSED" event.</summary>
    public class CallMissedJsonEvent
    {
        public CallMissedEvent Event;
    }

    public class CallMissedEvent
    {
        public string Type;
        public string Timestamp;
        public string Number;
        public string Alpha;
    }

    /// <summary>Command published on the phone topic of the line.</summary>
    public class PhoneJsonEvent
    {
        public string Command;
        public PhoneParameters Parameters;
    }

    public class PhoneParameters
    {
        public string Destination;
    }

    /// <summary>Softphone session state published on the softphone topic of the user.</summary>
    public class SoftphoneSessionJsonEvent
    {
        public string Id;
        public string Type;
        public string Name;
        public string State;
    }
}
