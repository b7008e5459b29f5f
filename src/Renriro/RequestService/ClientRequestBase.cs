/*
 * Holds the shared state of a service request: target URL, module, version, function name,
 * parameters, timeout and serialization mode. It also builds the endpoint path from a brace-token
 * format. Subclasses supply the callback-based and task-based sending. The parameter dictionary is
 * what RequestUtils serializes into the request body.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Renriro.RequestService
{
    abstract class ClientRequestBase : IClientRequest
    {
        public const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DefaultEndPointFormat = "{ModuleName}/{VersionName}/{FunctionName}";
        int _timeout;

        /// <summary>
        /// The factory always returns a ClientRequest, whatever subclasses exist.
        /// </summary>
        public static ClientRequestBase Create (string serviceUrl, string moduleName, string versionName,
            string functionName)
        {
            return new ClientRequest(serviceUrl, moduleName, versionName, functionName);
        }

        /// <summary>
        /// Matches one brace token starting with a letter, such as {ModuleName}; tokens starting
        /// with a digit are left as plain text.
        /// </summary>
        readonly static Regex EndPointRegex = new Regex(@"\{[a-zA-Z]+[a-zA-Z0-9_\$]*\}", RegexOptions.IgnoreCase);
        string _customEndPointFormat = null;
        public abstract void Send (Action<Response> onResponse);
        public abstract void Send <T> (Action<Response<T>> onResponse);
        public abstract Task<Response> SendAsync ();
        public abstract Task<Response<T>> SendAsync <T> ();

        protected ClientRequestBase ()
        {
            Parameters = new Dictionary <string, object> ();
            ServiceUrl = "";
            ModuleName = "";
            VersionName = "";
            FunctionName = "";
            // -1 is the value the Timeout setter uses for any negative input.
            Timeout = -1;
            SerializationMode = RequestSerializationMode.Json;
        }

        protected ClientRequestBase (string serviceUrl, string moduleName, string versionName, 
            string functionName) : this()
        {
            // serviceUrl must not be null, since EndsWith is called on it; a trailing slash is
            // appended so the URL can be joined with a relative endpoint.
            if (!serviceUrl.EndsWith ("/"))
                serviceUrl += "/";

            ServiceUrl = serviceUrl;
            ModuleName = moduleName;
            VersionName = versionName;
            FunctionName = functionName;
        }

        /// <summary>
        /// Replaces each known token case-insensitively and any other token with an empty string,
        /// then drops empty path segments. Example: module "users", version "" and function "get"
        /// give "users//get", which becomes "users/get".
        /// </summary>
        protected string CreateEndPoint ()
        {
            string format = DefaultEndPointFormat;
            if (!PortableString.IsNullOrWhiteSpace (_customEndPointFormat))
                format = _customEndPointFormat;

            string result = EndPointRegex.Replace (format, match =>
                match.Value.ToLower () == "{modulename}" ? ModuleName :
                match.Value.ToLower () == "{versionname}" ? VersionName :
                match.Value.ToLower () == "{functionname}" ? FunctionName :
                string.Empty);

            // Removing empty entries also strips leading and trailing slashes that come from the
            // token values.
            return string.Join (@"/", result.Split (new [] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        internal Dictionary <string, object> Parameters { get; private set; }

        public string FunctionName { get; internal set; }
        public string ModuleName { get; internal set; }
        public string VersionName { get; internal set; }
        public string ServiceUrl { get; internal set; }

        /// <summary>
        /// A null or whitespace custom format falls back to the default. Assigning the default
        /// string clears the custom format.
        /// </summary>
        public string EndPointFormat
        {
            get
            {
                if (!PortableString.IsNullOrWhiteSpace (_customEndPointFormat))
                    return _customEndPointFormat;
                return DefaultEndPointFormat;
            }
            set 
            {
                if (value == DefaultEndPointFormat) {
                    _customEndPointFormat = null;
                } else
                    _customEndPointFormat = value;
            }
        }

        public int Timeout
        {
            get { return _timeout; }
            set
            {
                // Any negative value, for example -5, is stored as -1.
                if (value < 0)
                    value = -1;
                _timeout = value;
            }
        }

        public RequestSerializationMode SerializationMode { get; set; }

        /// <summary>
        /// Adding an existing name replaces its value instead of throwing.
        /// </summary>
        public void AddParameter (string name, object value)
        {
            if (Parameters.ContainsKey (name)) {
                Parameters [name] = value;
            } else {
                Parameters.Add (name, value);
            }
        }

        public bool HasParameter (string name) { return Parameters.ContainsKey (name); }

        /// <summary>
        /// Asking for a missing name throws ArgumentOutOfRangeException; call HasParameter first to
        /// avoid it.
        /// </summary>
        public object GetParameter (string name)
        {
            if (!Parameters.ContainsKey (name)) {
                throw new ArgumentOutOfRangeException ("name");
            }
            return Parameters [name];
        }

        public ReadOnlyCollection <KeyValuePair <string, object>> GetParameters ()
        {
            // ToList copies the pairs, so later AddParameter calls don't change the returned
            // collection.
            return new ReadOnlyCollection<KeyValuePair <string, object>> (Parameters.ToList ());
        }
    }
}
