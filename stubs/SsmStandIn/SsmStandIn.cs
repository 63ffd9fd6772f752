// Stand-in for AWS Systems Manager Parameter Store, which can't be had here: an HTTP server on loopback that
// answers AmazonSSM.GetParameter (AWS JSON 1.1, the X-Amz-Target header) from a dictionary of parameter names and
// values; an unknown name gets ParameterNotFound (HTTP 400), as the service does. The real AWS SDK client talks to it
// unchanged when AWS_ENDPOINT_URL points at it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SsmStandIn
{
    public sealed class SsmStandIn
    {
        private readonly HttpListener _listener = new HttpListener();

        public SsmStandIn(IDictionary<string, string> parameters, int port = 0)
        {
            Parameters = new ConcurrentDictionary<string, string>(parameters);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public int Port { get; }

        public ConcurrentDictionary<string, string> Parameters { get; }

        public static async Task Main(string[] args)
        {
            var parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(args[0]));
            var standIn = new SsmStandIn(parameters, args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine($"SSM stand-in listening on http://127.0.0.1:{standIn.Port}");
            await Task.Delay(-1);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                var request = JsonDocument.Parse(await reader.ReadToEndAsync()).RootElement;
                var name = request.TryGetProperty("Name", out var nameElement) ? nameElement.GetString() : null;

                object body;
                // Only GetParameter is answered, and the SigV4 signature is never checked; the
                // real service serves many actions and rejects bad signatures.
                if (context.Request.Headers["X-Amz-Target"] != "AmazonSSM.GetParameter")
                {
                    context.Response.StatusCode = 400;
                    body = new Dictionary<string, string> { ["__type"] = "InvalidAction", ["message"] = "Only GetParameter is served." };
                }
                else if (name != null && Parameters.TryGetValue(name, out var value))
                {
                    // Type is fixed at String and Version at 1, and WithDecryption is ignored,
                    // unlike the real service, which returns each parameter's stored type and
                    // version.
                    body = new { Parameter = new { Name = name, Type = "String", Value = value, Version = 1 } };
                }
                else
                {
                    context.Response.StatusCode = 400;
                    body = new Dictionary<string, string> { ["__type"] = "ParameterNotFound", ["message"] = $"Parameter {name} not found." };
                }

                var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                context.Response.ContentType = "application/x-amz-json-1.1";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
