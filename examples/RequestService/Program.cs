// Calls a request-service server given by URL (for example the stand-in in stubs/RequestServer).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Renriro.RequestService;

// Drives a request-service client against the server URL in the first argument, or a local
// default. It makes one ping, then one echo call for each serialization mode, then one call whose
// error it prints, and reports each reply's status and raw body.
var client = new RequestServiceClient(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
void Print(string what, Response response) =>
    Console.WriteLine($"{what}: HTTP {response.HttpStatus.Code}, {response.RawResult}");

Print("Ping", await client.Ping());
foreach (RequestSerializationMode mode in Enum.GetValues(typeof(RequestSerializationMode)))
{
    client.SerializationMode = mode;
    var parameters = new Dictionary<string, object> { { "name", "Ada" }, { "mode", mode.ToString() } };
    var echo = await client.CallAsync<Dictionary<string, object>>("echo", "v1", "say", parameters);
    Console.WriteLine($"echo ({mode}): {JsonConvert.SerializeObject(echo.Result)}");
}
var missing = await client.CallAsync("nowhere", "call");
Console.WriteLine($"nowhere/call: error {missing.Error.Id}: {missing.Error.Message}");
