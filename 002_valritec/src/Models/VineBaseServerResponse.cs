/*
 * Generic envelope for Vine server replies: status code, success flag, typed data payload and
 * error text. Error starts as an empty string, so a reply with no "error" field leaves it empty
 * rather than null.
 */
using System;
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineBaseServerResponse<T>
    {
        [JsonProperty("code")]
        public int? Code
        {
            get;
            set;
        }

        [JsonProperty("success")]
        public bool? Success
        {
            get;
            set;
        }

        [JsonProperty("data")]
        public T Data
        {
            get;
            set;
        }

        [JsonProperty("error")]
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        public DateTimeOffset Timestamp
        {
            get;
            set;
        }

        private string _error = string.Empty;
    }
}
