/*
 * Sends every request through one HttpClient, whose base address and bearer header apply to all
 * calls. Each public member goes through send, which returns the raw body, or get<T>, which
 * deserializes the body with Newtonsoft. Paths are relative, and the ids placed in them are
 * percent-escaped by id. The token must be set before any request that needs the bearer header.
 * send blocks the calling thread until the whole response is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mcms.WebServices
{
    /// <summary>
    /// Client of the server's web services. Every member is one HTTP request, made synchronously;
    /// the list properties read the server again on each access. A failed request throws a
    /// WindowsApiException (SecurityError for 401, HttpError otherwise).
    /// </summary>
    public class WebServicesApi
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WebServicesApi));
        /// <summary>
        /// Shared by all requests, so setting token changes the header of every later request.
        /// </summary>
        private readonly HttpClient m_http;

        public InfoAuth info_auth { get; set; }

        public WebServicesApi(string p_base_url)
        {
            m_http = new HttpClient { BaseAddress = new Uri(p_base_url) };
            info_auth = new InfoAuth();
        }

        /// <summary>Bearer token sent with every request after login.</summary>
        internal string token
        {
            set { m_http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", value); }
        }

        #region Requests
        /// <summary>
        /// Returns the body on a 2xx status. On any other status it reads the error text, logs it
        /// and throws. Transport failures (HttpRequestException) are rethrown as HttpError too.
        /// </summary>
        internal byte[] send(HttpMethod p_method, string p_path, object p_body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(p_method, p_path);
            if (p_body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(p_body), Encoding.UTF8, "application/json");
            try
            {
                using (HttpResponseMessage response = m_http.Send(request))
                {
                    // The body is read before the status is checked, so the error text below is
                    // available on failure.
                    byte[] data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                        return data;
                    string error = Encoding.UTF8.GetString(data);
                    // A body {"error":"bad id"} gives "bad id"; a body that is not JSON, or has no
                    // "error" field, is kept as the raw text.
                    try { error = (string)JObject.Parse(error)["error"] ?? error; } catch (JsonException) { }
                    log.Error("(WebServicesApi::send) " + p_method + " " + p_path + " returned [" + (int)response.StatusCode + "] : " + error);
                    // Only 401 maps to SecurityError; every other failing status, such as 403, 404
                    // or 500, is HttpError.
                    throw new WindowsApiException(p_method + " " + p_path + " : " + (int)response.StatusCode + " " + error,
                        response.StatusCode == HttpStatusCode.Unauthorized ? WindowsApiException.ExceptionType.SecurityError : WindowsApiException.ExceptionType.HttpError);
                }
            }
            catch (HttpRequestException e)
            {
                log.Error("(WebServicesApi::send) " + p_method + " " + p_path + " failed : " + e.Message);
                throw new WindowsApiException(p_method + " " + p_path + " : " + e.Message, WindowsApiException.ExceptionType.HttpError);
            }
        }

        internal T get<T>(string p_path)
        {
            // Any WindowsApiException from send propagates unchanged; only a successful body is
            // deserialized.
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(send(HttpMethod.Get, p_path)));
        }

        private static string id(string p_id)
        {
            // Escaping keeps an id inside one path segment: "a/b c" becomes "a%2Fb%20c".
            return Uri.EscapeDataString(p_id);
        }
        #endregion

        #region User and contacts
        public UserEntity getUser() { return get<UserEntity>("user"); }

        public ContactUserEntity GetContactUser() { return get<ContactUserEntity>("contacts/user"); }

        public ContactCompanyEntity GetContactCompany() { return get<ContactCompanyEntity>("contacts/company"); }

        public void AddContactUser(DataContactUser contact) { send(HttpMethod.Post, "contacts/user", contact); }
        #endregion

        #region Calls
        public IncomingCall incoming_call { get { return get<IncomingCall>("calls/incoming"); } }

        public OutgoingCall outgoing_call { get { return get<OutgoingCall>("calls/outgoing"); } }

        public void mark_as_seen_incoming_call(List<string> ids) { send(HttpMethod.Post, "calls/incoming/seen", new { ids }); }

        public void del_incoming_call(string p_id) { send(HttpMethod.Delete, "calls/incoming/" + id(p_id)); }

        public void del_outgoing_call(string p_id) { send(HttpMethod.Delete, "calls/outgoing/" + id(p_id)); }

        /// <summary>
        /// Bulk deletes send POST to a .../delete path with the ids in the body, while single
        /// deletes use DELETE with the id in the path.
        /// </summary>
        public void del_all_incoming_call(List<string> ids) { send(HttpMethod.Post, "calls/incoming/delete", new { ids }); }

        public void del_all_outgoing_call(List<string> ids) { send(HttpMethod.Post, "calls/outgoing/delete", new { ids }); }
        #endregion

        #region Faxes
        public IncomingFax incoming_fax { get { return get<IncomingFax>("faxes/incoming"); } }

        public OutgoingFax outgoing_fax { get { return get<OutgoingFax>("faxes/outgoing"); } }

        public void mark_as_seen_fax(string fax_id, bool seen) { send(HttpMethod.Post, "faxes/" + id(fax_id) + "/seen", new { seen }); }

        /// <summary>Writes the fax (pdf) to directory\file_name.</summary>
        public void download_fax(string fax_id, string directory, string file_name)
        {
            // The whole file is held in memory, then written, replacing any existing file;
            // File.WriteAllBytes throws if the directory does not exist.
            File.WriteAllBytes(Path.Combine(directory, file_name), send(HttpMethod.Get, "faxes/" + id(fax_id) + "/file"));
        }

        public void del_incoming_fax(string p_id) { send(HttpMethod.Delete, "faxes/incoming/" + id(p_id)); }

        public void del_outgoing_fax(string p_id) { send(HttpMethod.Delete, "faxes/outgoing/" + id(p_id)); }

        public void del_all_incoming_fax(List<string> ids) { send(HttpMethod.Post, "faxes/incoming/delete", new { ids }); }

        public void del_all_outgoing_fax(List<string> ids) { send(HttpMethod.Post, "faxes/outgoing/delete", new { ids }); }
        #endregion

        #region Voicemail
        public MEVO mevo { get { return get<MEVO>("mevo"); } }

        /// <summary>Number of unseen voicemails (an int).</summary>
        public object unseen_mevo { get { return get<JObject>("mevo/unseen")["count"].ToObject<int>(); } }

        public void mark_as_seen_mevo(string mevo_id, bool seen) { send(HttpMethod.Post, "mevo/" + id(mevo_id) + "/seen", new { seen }); }

        /// <summary>Writes the voicemail (wav) to directory\file_name.</summary>
        public void download_mevo(string mevo_id, string directory, string file_name)
        {
            // Same as download_fax: the wav is fully buffered, then written over any existing
            // file.
            File.WriteAllBytes(Path.Combine(directory, file_name), send(HttpMethod.Get, "mevo/" + id(mevo_id) + "/file"));
        }

        public void del_mevo(string p_id) { send(HttpMethod.Delete, "mevo/" + id(p_id)); }

        public void del_all_mevo(List<string> ids) { send(HttpMethod.Post, "mevo/delete", new { ids }); }
        #endregion

        #region Forward
        public ForwardEntity getForward() { return get<ForwardEntity>("forward"); }

        /// <summary>
        /// Reads and writes use different types: getForward gives a ForwardEntity, while this sends
        /// the whole ForwardEntityFormated as the PATCH body.
        /// </summary>
        public void patchForward(ForwardEntityFormated forward) { send(HttpMethod.Patch, "forward", forward); }
        #endregion
    }
}
