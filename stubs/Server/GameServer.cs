// Stand-in for the game's server, on 127.0.0.1 and a given port.
//   GET .../redeem/{appId}/{code}  answers {"status": ...[, "payload": ...]} from the codes file
//                                  (each line: code, status, optional payload; others are "unknown")
//   GET any other path             serves that file from the given folder (the remote configuration)
// Usage: dotnet run --project stubs/Server -- PORT CODES_FILE FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

public static class GameServer {
    public static void Main(string[] args) {
        if (args.Length != 3) {
            Console.WriteLine("usage: Server PORT CODES_FILE FOLDER");
            Environment.Exit(2);
        }
        var listener = Start(int.Parse(args[0]), args[1], args[2]);
        Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/ (Enter stops it)");
        Console.ReadLine();
        listener.Stop();
    }

    public static HttpListener Start(int port, string codesFile, string folder) {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        listener.BeginGetContext(Accept, Tuple.Create(listener, codesFile, Path.GetFullPath(folder)));
        return listener;
    }

    static void Accept(IAsyncResult ar) {
        var state = (Tuple<HttpListener, string, string>)ar.AsyncState;
        HttpListenerContext context;
        try {
            context = state.Item1.EndGetContext(ar);
            state.Item1.BeginGetContext(Accept, state);
        }
        catch (Exception) {
            return;
        }
        var path = context.Request.Url.AbsolutePath;
        var response = context.Response;
        int at = path.IndexOf("/redeem/", StringComparison.Ordinal);
        byte[] body;
        if (at >= 0) {
            var parts = path.Substring(at + 8).Split('/');
            var answer = Redeem(state.Item2, parts.Length == 2 ? Uri.UnescapeDataString(parts[1]) : string.Empty);
            body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            response.ContentType = "application/json";
        }
        else {
            var file = Path.GetFullPath(Path.Combine(state.Item3, Uri.UnescapeDataString(path).TrimStart('/')));
            if (!file.StartsWith(state.Item3, StringComparison.Ordinal) || !File.Exists(file)) {
                response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("not found");
            }
            else {
                body = File.ReadAllBytes(file);
            }
        }
        Console.WriteLine(context.Request.HttpMethod + " " + path + " " + response.StatusCode);
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    static Dictionary<string, string> Redeem(string codesFile, string code) {
        foreach (var line in File.ReadAllLines(codesFile)) {
            var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 2 || f[0].StartsWith("#") || !string.Equals(f[0], code, StringComparison.OrdinalIgnoreCase)) continue;
            var answer = new Dictionary<string, string> { { "status", f[1] } };
            if (f.Length > 2) answer["payload"] = f[2];
            return answer;
        }
        return new Dictionary<string, string> { { "status", "unknown" } };
    }
}
