/*
 * Runs RequestServiceClient against a RequestServer.Server started on a free loopback port for
 * each test and disposed after it, so every test talks to its own server. Calls go through both
 * the task and the callback forms of the client, with Callback turning the callback form into a
 * task. Further tests cover errors from an unknown endpoint, a refused connection and a server
 * that never answers, then the epoch converter and the compression of FileSource on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Renriro.RequestService;
using Xunit;

public class RequestServiceTests : IDisposable
{
    readonly int _port = FreePort();
    readonly RequestServer.Server _server;

    public RequestServiceTests() { _server = new RequestServer.Server(_port); }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Binding to port 0 lets the system choose a free port, which is read back and then released;
    /// nothing holds it afterwards.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    RequestServiceClient Client() => new RequestServiceClient($"http://127.0.0.1:{_port}");

    /// <summary>
    /// Completes the task with the first response handed to the callback; SetResult throws if the
    /// client called back a second time.
    /// </summary>
    static Task<Response<T>> Callback<T>(Action<Action<Response<T>>> call)
    {
        var done = new TaskCompletionSource<Response<T>>();
        call(done.SetResult);
        return done.Task;
    }

    [Theory]
    [InlineData(RequestSerializationMode.Json)]
    [InlineData(RequestSerializationMode.Bson)]
    [InlineData(RequestSerializationMode.Compressed)]
    public async Task CallsReachTheServerInEachMode(RequestSerializationMode mode)
    {
        var client = Client();
        client.SerializationMode = mode;
        var parameters = new Dictionary<string, object> { { "name", "Ada" }, { "count", 3 } };

        var echo = await client.CallAsync<Dictionary<string, object>>("echo", "v1", "say", parameters);
        var viaCallback = await Callback<Dictionary<string, object>>(done => client.Call("echo", "say", parameters, done));
        var ping = await Callback<bool>(client.Ping);

        Assert.False(echo.HasError);
        Assert.Equal("echo/v1/say", echo.EndPoint);
        Assert.Equal(200, echo.HttpStatus.Code);
        Assert.Equal("Ada", echo.Result["name"]);
        // The count comes back as 3L because Json.NET reads an integer into an object as a long.
        Assert.Equal(3L, viaCallback.Result["count"]);
        Assert.True(ping.Result);
        Assert.True((await client.Ping()).Completed);
    }

    [Fact]
    public async Task EndPointFormatDropsEmptyNamesAndUnknownTokens()
    {
        var client = Client();
        // With only a module and a function given, the empty version, the unknown Region token and
        // the trailing slash all drop out, leaving echo/say.
        client.EndPointFormat = "{ModuleName}/{Region}/{VersionName}/{FunctionName}/";

        var response = await client.CallAsync("echo", "say");

        Assert.Equal("echo/say", response.EndPoint);
        Assert.False(response.HasError);
    }

    [Fact]
    public async Task UnknownEndPointComesBackAsAnError()
    {
        var response = await Client().CallAsync("nowhere", "v1", "call", null);

        // The 404 shows up both as the HTTP status and as the error id, and the call counts as not
        // completed.
        Assert.Equal(404, response.HttpStatus.Code);
        Assert.Equal(404, response.Error.Id);
        Assert.False(response.Completed);
    }

    [Fact]
    public async Task RefusedConnectionComesBackAsAnError()
    {
        // A second free port has no listener, so the connection is refused and no HTTP status is
        // available.
        var response = await new RequestServiceClient($"http://127.0.0.1:{FreePort()}/").Ping();

        Assert.True(response.HasError);
        Assert.Equal(HttpStatusInfo.Unknown, response.HttpStatus);
    }

    [Fact]
    public async Task TimeoutEndsACallToAServerThatDoesNotAnswer()
    {
        // This listener accepts connections but never answers, so only the client's short timeout
        // can end the call, with error id 408.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var client = new RequestServiceClient($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
            client.Timeout = 300;

            var response = await Callback<bool>(client.Ping);

            Assert.Equal(408, response.Error.Id);
        }
        finally { silent.Stop(); }
    }

    [Fact]
    public async Task CompressedFileSourceComesBackFromTheServer()
    {
        var data = new byte[1024];
        // Repeating the values 0 to 4 makes the data compressible.
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(i % 5);
        var source = FileSource.FromArray("data.bin", data);
        source.Compress();

        // The file travels as a parameter and is expected back under the same name, still
        // compressed.
        var echo = await Client().CallAsync<Dictionary<string, FileSource>>("echo", "v1", "file", new Dictionary<string, object> { { "file", source } });
        var file = echo.Result["file"];

        Assert.Equal("data.bin", file.Filename);
        Assert.True(file.IsCompressed);
        file.Decompress();
        Assert.Equal(data, file.Data);
    }

    [Fact]
    public void EpochConverterReadsNumbersAndStrings()
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var fromNumber = JsonConvert.DeserializeObject<Response>("{\"Time\":1500}");
        // A string value is parsed with a comma before the fractional milliseconds, so 1500,5
        // gives 1500.5 ms.
        var fromString = JsonConvert.DeserializeObject<Response>("{\"Time\":\"1500,5\"}");

        Assert.Equal(epoch.AddMilliseconds(1500), fromNumber.Time.ToUniversalTime());
        Assert.Equal(epoch.AddMilliseconds(1500.5), fromString.Time.ToUniversalTime());
        // A negative string value is expected to give the epoch itself.
        Assert.Equal(new DateTime(1970, 1, 1), UnixEpochMillisecondsConverter.FromUnixEpoch("-5"));
    }

    [Fact]
    public void FileSourceCompressesAndRestoresItsData()
    {
        var data = new byte[4096];
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(i % 7);
        var source = FileSource.FromStream("data.bin", new MemoryStream(data));

        source.Compress();
        Assert.True(source.IsCompressed);
        Assert.True(source.Data.Length < data.Length);
        // A second Compress must leave the data as it is, since a single Decompress after it has
        // to give back the original bytes.
        source.Compress();
        source.Decompress();

        Assert.False(source.IsCompressed);
        Assert.Equal(data, source.Data);
        Assert.Equal(data, FileSource.FromArray("a", data).Data);
        // FromStream reads from the stream's current position, so starting at 7 yields only the
        // bytes from index 7 on.
        var rest = new MemoryStream(data) { Position = 7 };
        Assert.Equal(data[7..], FileSource.FromStream("rest.bin", rest).Data);
    }
}
