/*
 * Builds one request per call to a remote service, addressed by the service URL plus module,
 * version and function names, and returns a Response either through a callback or as an awaited
 * task. Overloads that omit a version pass an empty version name and forward to the full overload.
 * The full overload creates the request through ClientRequestBase.Create, copies the client's
 * current settings onto it, adds the parameters and sends it. The client keeps nothing per
 * request, so a setting changed between calls affects only later requests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renriro.RequestService
{
    /// <summary>
    /// Provides a simple way to make a Request-Response.
    /// </summary>
    public class RequestServiceClient
    {
        /// <summary>
        /// Read on each access; the parameterless constructor copies it into EndPointFormat once.
        /// </summary>
        public static string DefaultEndPointFormat { get { return ClientRequestBase.DefaultEndPointFormat; } }

        public RequestServiceClient()
        {
            EndPointFormat = DefaultEndPointFormat;
            // This -1 is passed unchanged onto each request built by the callback-style Call and
            // Ping methods.
            Timeout = -1;
            SerializationMode = RequestSerializationMode.Json;
        }

        public RequestServiceClient(string serviceUrl)
            : this()
        {
            // Stored without checks and read again on every call, so a null or empty URL reaches
            // ClientRequestBase.Create as is.
            _serviceUrl = serviceUrl;
        }

        private string _serviceUrl;
        public string ServiceUrl { get { return _serviceUrl; } set { _serviceUrl = value; } }

        public string EndPointFormat { get; set; }

        public int Timeout { get; set; }

        public RequestSerializationMode SerializationMode { get; set; }

        #region Call

        public void Call(string moduleName, string functionName, Action<Response> onResponse)
        {
            // Passing null parameters makes the full overload skip its parameter loop rather than
            // fail.
            Call(moduleName, "", functionName, null, onResponse);
        }

        public void Call(string moduleName, string functionName, Dictionary<string, object> parameters, Action<Response> onResponse)
        {
            Call(moduleName, "", functionName, parameters, onResponse);
        }

        public void Call(string moduleName, string versionName, string functionName, Dictionary<string, object> parameters, Action<Response> onResponse)
        {
            // Settings are read from the client at this moment and a fresh request is built per
            // call; the request is not kept after Send.
            var clientRequest = ClientRequestBase.Create(_serviceUrl, moduleName, versionName, functionName);
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.Timeout = Timeout;
            clientRequest.SerializationMode = SerializationMode;

            // A null dictionary means no parameters. Entries are added in the dictionary's
            // enumeration order, and each key appears once because Dictionary keys are unique.
            if (parameters != null)
            {
                foreach (var kv in parameters)
                    clientRequest.AddParameter(kv.Key, kv.Value);
            }

            // The outcome arrives only through onResponse; this method returns nothing of its own
            // once Send returns.
            clientRequest.Send(onResponse);
        }

        #endregion

        #region Call<T>

        public void Call<T>(string moduleName, string functionName, Action<Response<T>> onResponse, Func<float> getProgressCallback = null)
        {    
            Call<T>(moduleName, "", functionName, null, onResponse, null);
        }

        public void Call<T>(string moduleName, string functionName, Dictionary<string, object> parameters, Action<Response<T>> onResponse, Func<float> getProgressCallback = null)
        {
            Call<T>(moduleName, "", functionName, parameters, onResponse, null);
        }

        public void Call<T>(string moduleName, string versionName, string functionName, Dictionary<string, object> parameters, Action<Response<T>> onResponse, Func<float> getProgressCallback = null)
        {
            // Same steps as the non-generic full Call, but Send<T> delivers a Response<T> whose
            // Result is typed as T.
            var clientRequest = ClientRequestBase.Create(_serviceUrl, moduleName, versionName, functionName);
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.Timeout = Timeout;
            clientRequest.SerializationMode = SerializationMode;

            if (parameters != null)
            {
                foreach (var kv in parameters)
                    clientRequest.AddParameter(kv.Key, kv.Value);
            }

            clientRequest.Send<T>(onResponse);
        }

        #endregion

        public void Ping(Action<Response<bool>> onResponse)
        {
            // Empty module, version and function names are passed to Create with no parameters,
            // and the reply is read as a bool.
            var clientRequest = ClientRequestBase.Create(_serviceUrl, "", "", "");
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.Timeout = Timeout;
            clientRequest.SerializationMode = SerializationMode;
            clientRequest.Send<bool>(onResponse);
        }

        #region Async

        public async Task<Response> CallAsync(string moduleName, string functionName)
        {
            return await CallAsync(moduleName, "", functionName, null);
        }

        public async Task<Response> CallAsync(string moduleName, string functionName, Dictionary<string, object> parameters)
        {
            return await CallAsync(moduleName, "", functionName, parameters);
        }

        public async Task<Response> CallAsync(string moduleName, string versionName, string functionName, Dictionary<string, object> parameters)
        {
            // Builds the request like Call, then awaits SendAsync and passes its Response straight
            // back instead of using a callback.
            var clientRequest = ClientRequestBase.Create(_serviceUrl, moduleName, versionName, functionName);
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.SerializationMode = SerializationMode;

            if (parameters != null)
            {
                foreach (var kv in parameters)
                    clientRequest.AddParameter(kv.Key, kv.Value);
            }

            return await clientRequest.SendAsync();
        }

        public async Task<Response<T>> CallAsync<T>(string moduleName, string functionName)
        {            
            return await CallAsync<T>(moduleName, "", functionName, null);
        }

        public async Task<Response<T>> CallAsync<T>(string moduleName, string functionName, Dictionary<string, object> parameters)
        {
            return await CallAsync<T>(moduleName, "", functionName, parameters);
        }

        public async Task<Response<T>> CallAsync<T>(string moduleName, string versionName, string functionName, Dictionary<string, object> parameters)
        {
            var clientRequest = ClientRequestBase.Create(_serviceUrl, moduleName, versionName, functionName);
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.SerializationMode = SerializationMode;

            if (parameters != null)
            {
                foreach (var kv in parameters)
                    clientRequest.AddParameter(kv.Key, kv.Value);
            }

            return await clientRequest.SendAsync<T>();
        }

        public async Task<Response<bool>> Ping()
        {
            // Awaitable counterpart of the callback Ping, with the same empty names and bool
            // result.
            var clientRequest = ClientRequestBase.Create(_serviceUrl, "", "", "");
            clientRequest.EndPointFormat = EndPointFormat;
            clientRequest.SerializationMode = SerializationMode;

            return await clientRequest.SendAsync<bool>();
        }

        #endregion
    }
}
