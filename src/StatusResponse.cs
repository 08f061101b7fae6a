/*
 * JSON shapes for session ids and for server status replies, with an error object that carries
 * code, type, message and trace details.
 */
using System;
using Newtonsoft.Json;

namespace Uploader
{
    [Serializable]
    class SessionId
    {
        [JsonProperty(Required = Required.Always)]
        public long session_id;
    }
    
    [Serializable]
    class StatusResponseError
    {
        [JsonProperty]
        public string message;
        [JsonProperty]
        public string type;
        [JsonProperty]
        public int code;
        [JsonProperty]
        public int error_subcode;
        [JsonProperty]
        public string error_user_title;
        [JsonProperty]
        public string error_user_msg;
        [JsonProperty]
        public string fbtrace_id;
    }
    
    [Serializable]
    class StatusResponse
    {
        [JsonProperty]
        public bool success;
        [JsonProperty]
        public StatusResponseError error;

        /// <summary>
        /// Without an error it prints success, e.g. "[StatusResponse] success = True". With an
        /// error it prints code, message and type, e.g. "[StatusResponse] ERROR #1 m type t)".
        /// </summary>
        public override string ToString()
        {
            if (error == null)
                return "[StatusResponse] success = " + success;
            return $"[StatusResponse] ERROR #{error.code} {error.message} type {error.type})";
        }
    }
}
