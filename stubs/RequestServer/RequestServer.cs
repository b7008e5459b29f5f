// Stand-in for the request-service server, which can't be had: answers POSTs on
// http://127.0.0.1:PORT/ with a Response JSON. The root answers a Ping (Result true), module
// "echo" answers the parameters it received, and any other endpoint answers 404 with Error set.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using K4os.Compression.LZ4;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace RequestServer
{
    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public Server(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using (new Server(port))
            {
                Console.WriteLine($"Listening on http://127.0.0.1:{port}/ (Ctrl+C to stop)");
                Task.Delay(-1).Wait();
            }
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var module = path.Split('/')[0];
            var reply = new JObject
            {
                ["Completed"] = true,
                ["Time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            if (path.Length == 0)
                reply["Result"] = true;
            else if (module == "echo")
                reply["Result"] = ReadParameters(context.Request);
            else
            {
                context.Response.StatusCode = 404;
                reply["Completed"] = false;
                reply["Error"] = new JObject { ["Id"] = 404, ["Message"] = "Unknown endpoint: " + path };
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static JToken ReadParameters(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var data = body.ToArray();
            switch (request.ContentType?.Split(';')[0])
            {
                case "application/bson":
                    using (var reader = new BsonDataReader(new MemoryStream(data)))
                        return JToken.ReadFrom(reader);
                case "application/x-lz4":
                    return JToken.Parse(Encoding.UTF8.GetString(LZ4Pickler.Unpickle(data)));
                default:
                    return JToken.Parse(Encoding.UTF8.GetString(data));
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
