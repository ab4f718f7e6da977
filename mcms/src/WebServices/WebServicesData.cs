using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace mcms.WebServices
{
    // Bodies of the web services (WebServicesApi). The member names are the JSON names.

    /// <summary>Id of the logged-in user, given by the login.</summary>
    public class InfoAuth
    {
        public string user_id;
    }

    /// <summary>Buttons of a popup; the lost connection popup takes one and does not read it.</summary>
    public enum BUTTON { }

    #region User
    public class UserEntity
    {
        public UserData data;
    }

    public class UserData
    {
        public string mobile;
        public List<string> fax;
        public List<DataTty> tty;
    }

    public class DataTty
    {
        public string line_id;
        public string model;
    }
    #endregion

    #region Contacts
    public class ContactUserEntity
    {
        public List<DataContactUser> datas;
    }

    /// <summary>Personal contact of the user.</summary>
    public class DataContactUser
    {
        public string contact_id;
        public string civility;
        public string firstname;
        public string lastname;
        public string mail;
        public string mobile;
        public string telephone;
        public string telephone_other;
        public string fax;
        public bool shared;
        public string company;
        public string url;
        public string description;
        public string relationship;
        [JsonProperty]
        private string address;
        public string postalcode;
        public string city;

        public void setAddress(string p_address)
        {
            address = p_address;
        }
    }

    public class ContactCompanyEntity
    {
        public List<DataContactCompany> datas;
    }

    /// <summary>Shared contact of the company.</summary>
    public class DataContactCompany
    {
        public string firstname;
        public string lastname;
        public string telephone;
        public string mobile;
        public string e164;
        public string s164;
    }

    /// <summary>Bookmark shown in the call panel (kept in the local database, not on the server).</summary>
    public class ContactCompany
    {
        public string firstname;
        public string lastname;
        public string mobile;
        public string telephone;
    }
    #endregion

    #region Calls
    public class IncomingCall
    {
        public List<InCall> data;
    }

    public class InCall
    {
        public string id;
        public DateTime date;
        /// <summary>Only the time of day is the duration.</summary>
        public DateTime duration;
        public string src_name;
        public string src_number;
        public string state;
        public bool seen;
    }

    public class OutgoingCall
    {
        public List<OutCall> data;
    }

    public class OutCall
    {
        public string id;
        public DateTime date;
        /// <summary>Only the time of day is the duration.</summary>
        public DateTime duration;
        public string dst_name;
        public string dst_number;
        public string state;
    }
    #endregion

    #region Faxes
    public class IncomingFax
    {
        public List<DataIncomingFax> data;
    }

    public class DataIncomingFax
    {
        public string id;
        public DateTime date_stop;
        public string src_number;
        public string dst_number;
        public int page_count;
        /// <summary>"2" when received.</summary>
        public string state;
        public bool seen;
        public string recycled_date;
    }

    public class OutgoingFax
    {
        public List<DataOutgoingFax> data;
    }

    public class DataOutgoingFax
    {
        public string id;
        public DateTime date_stop;
        public string src_number;
        public string dst_number;
        public int page_count;
        /// <summary>3 when sent.</summary>
        public int state;
        public string recycled_date;
    }
    #endregion

    #region Voicemail
    public class MEVO
    {
        public int count;
        public List<MsgMEVO> datas;
    }

    public class MsgMEVO
    {
        public string id;
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public long date;
        public string caller_number;
        public bool seen;
    }
    #endregion

    #region Forward
    public class ForwardEntity
    {
        public ForwardData data;
    }

    /// <summary>Forwarding rules: all calls (usr), no answer (na), busy.</summary>
    public class ForwardData
    {
        public Usr usr;
        public Na na;
        public Busy busy;
    }

    public class Usr
    {
        public string name;
        public List<DataForward> forwards;
    }

    public class Na
    {
        public List<DataForward> forwards;
    }

    public class Busy
    {
        public List<DataForward> forwards;
    }

    public class DataForward
    {
        public List<DataDest> dests;
    }

    public class DataDest
    {
        public DataEntity entity;
        /// <summary>Seconds, -1 for none.</summary>
        public int timeout;
    }

    /// <summary>type NONE, PHONE, MEVO, E164 (data: the number) or USER (data: DataOfEntityStructure).</summary>
    public class DataEntity
    {
        public string type;
        public object data;
    }

    public class DataOfEntityStructure
    {
        public string dest;
        public string id;
    }

    /// <summary>Body of PATCH forward: the rules of one forward type (usr, na or busy).</summary>
    public class ForwardEntityFormated
    {
        public string user_id;
        public string forward_type;
        public List<DataForward> forwards;
    }
    #endregion
}
