/*
 * Every Send and SendAsync overload ends in PostAsync. It arms the timeout, posts, reads the body
 * as text and deserializes it as JSON, whatever encoding the request used. The callback forms of
 * Send only continue that task. One static HttpClient with no timeout of its own serves all
 * requests, and each request's Timeout drives its own cancellation token instead.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Renriro.RequestService.Utils;

namespace Renriro.RequestService
{
    /// <summary>
    /// Sends the request as an HTTP POST to ServiceUrl plus the endpoint, with the parameters in
    /// the body as SerializationMode says. Failures come back as a Response with Error set.
    /// </summary>
    class ClientRequest : ClientRequestBase
    {
        /// <summary>
        /// One client is shared by every request so that its connections are reused. Its own
        /// timeout is off because PostAsync cancels through a token per request, which lets each
        /// request keep its own Timeout.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public ClientRequest (string serviceUrl, string moduleName, string versionName, string functionName)
            : base (serviceUrl, moduleName, versionName, functionName)
        {
        }

        public override void Send (Action<Response> onResponse)
        {
            // The callback runs in a continuation after the task completes, so reading Result does
            // not block; any exception that PostAsync does not catch surfaces here wrapped in an
            // AggregateException.
            SendAsync ().ContinueWith (task => onResponse (task.Result));
        }

        public override void Send<T> (Action<Response<T>> onResponse)
        {
            SendAsync<T> ().ContinueWith (task => onResponse (task.Result));
        }

        public override Task<Response> SendAsync ()
        {
            return PostAsync<Response> ();
        }

        public override Task<Response<T>> SendAsync<T> ()
        {
            return PostAsync<Response<T>> ();
        }

        HttpContent CreateContent ()
        {
            HttpContent content;
            // Any mode other than Bson and Compressed, including enum values added later, falls
            // through to the JSON default.
            switch (SerializationMode) {
            case RequestSerializationMode.Bson:
                content = new StreamContent (RequestUtils.CreateBsonContent (this));
                content.Headers.ContentType = new MediaTypeHeaderValue ("application/bson");
                break;
            case RequestSerializationMode.Compressed:
                content = new ByteArrayContent (RequestUtils.CreateBinaryContent (this, true));
                content.Headers.ContentType = new MediaTypeHeaderValue ("application/x-lz4");
                break;
            default:
                content = new StringContent (RequestUtils.CreateJsonContent (this), Encoding.UTF8, "application/json");
                break;
            }
            return content;
        }

        async Task<TResponse> PostAsync<TResponse> () where TResponse : Response, new()
        {
            var endPoint = CreateEndPoint ();
            TResponse response;
            using (var cancel = new CancellationTokenSource ()) {
                // CancelAfter takes milliseconds and -1 means no limit, so the token then never
                // fires. For example, a Timeout of 5000 cancels the post after five seconds and
                // yields a 408 error response.
                if (Timeout != -1)
                    cancel.CancelAfter (Timeout);
                try {
                    // CreateContent is called for each post, so every send builds new content; the
                    // using disposes the response message once its body has been read.
                    using (var message = await Client.PostAsync (ServiceUrl + endPoint, CreateContent (), cancel.Token)) {
                        var body = await message.Content.ReadAsStringAsync ();
                        // The reply is parsed as JSON even when the request body was BSON or
                        // compressed.
                        response = ReadBody<TResponse> (body);
                        response.RawResult = body;
                        // HttpStatus is recorded for every reply that arrives, whether it
                        // succeeded or not.
                        response.HttpStatus = new HttpStatusInfo { Code = (int)message.StatusCode, Message = message.ReasonPhrase };
                        // An error in the server's own JSON wins; only a failing status with no
                        // error in the body gets one built from the status, so a 404 with body {}
                        // gives Error (404, reason phrase).
                        if (!message.IsSuccessStatusCode && response.Error == null)
                            response.Error = new ResponseError ((int)message.StatusCode, message.ReasonPhrase);
                    }
                } catch (OperationCanceledException) {
                    // TaskCanceledException derives from OperationCanceledException, so the token
                    // firing at Timeout lands here; HttpStatus and RawResult stay unset.
                    response = new TResponse { Error = new ResponseError ((int)HttpStatusCode.RequestTimeout, "The request timed out.") };
                } catch (HttpRequestException ex) {
                    // Failures at the connection level get id -1, because there is no HTTP status
                    // to report.
                    response = new TResponse { Error = new ResponseError (-1, ex.Message) };
                }
            }
            // The endpoint is set after the try, so every outcome, including timeouts and network
            // errors, carries it.
            response.EndPoint = endPoint;
            return response;
        }

        static TResponse ReadBody<TResponse> (string body) where TResponse : Response, new()
        {
            try {
                // An empty body or the JSON null deserializes to null, which becomes an empty
                // response so that PostAsync can always set fields on it.
                return JsonConvert.DeserializeObject<TResponse> (body) ?? new TResponse ();
            } catch (JsonException ex) {
                // Malformed JSON becomes an error response with id -1, and PostAsync still copies
                // RawResult and the status onto it.
                return new TResponse { Error = new ResponseError (-1, ex.Message) };
            }
        }
    }
}
