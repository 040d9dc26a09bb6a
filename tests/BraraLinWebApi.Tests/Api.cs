/*
 * Runs the program in memory with its media and BraraLin folders under one fresh temporary
 * directory, and with a SQL Server connection string that gives up after one second, so any call
 * that needs the database fails quickly. Shared holds a single instance, so the test classes that
 * use it share one host and one set of folders, and a file one test writes stays visible to the
 * others. Zip and Unzip write and read the length-prefixed BZip2 payloads. LocalServer answers
 * HTTP requests on loopback from a fixed table of paths.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BraraLinWebApi.Tests;

/// <summary>
/// The real program, with its folders in a temporary directory and SQL Server pointed at this machine, where
/// none listens.
/// </summary>
public class Api : WebApplicationFactory<Program>
{
    public static readonly Api Shared = new Api();

    public string Root { get; } = Directory.CreateTempSubdirectory("braralin").FullName;
    public string MediasDir => Path.Combine(Root, "Medias");
    public string BraraLinDir => Path.Combine(Root, "BraraLin");

    /// <summary>
    /// UseSetting overrides these configuration keys before the program reads them; Connect
    /// Timeout=1 limits each failed database call to about a second.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("BraraLin:MediasDir", MediasDir);
        builder.UseSetting("BraraLin:BraraLinDir", BraraLinDir);
        builder.UseSetting("ConnectionStrings:BraraLin", "Server=127.0.0.1,1433;Database=BraraLin;User Id=t;Password=t;Connect Timeout=1");
    }

    /// <summary>
    /// The legacy payload format: the UTF-8 length on 4 bytes, then the BZip2 stream.
    /// </summary>
    public static byte[] Zip(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        using var m = new MemoryStream();
        // BitConverter writes the int in the machine's byte order, which is little-endian on usual
        // hardware: a 3-byte text gives the prefix 03 00 00 00.
        m.Write(BitConverter.GetBytes(bytes.Length));
        // With IsStreamOwner = false, disposing the BZip2 stream finishes its output without
        // closing m, and ToArray still needs m after that.
        using (var bz = new BZip2OutputStream(m) { IsStreamOwner = false })
            bz.Write(bytes);
        return m.ToArray();
    }

    public static string Unzip(byte[] data)
    {
        // The 4 length bytes are skipped, not checked, and the text runs to the end of the BZip2
        // stream; data shorter than 4 bytes makes the MemoryStream constructor throw.
        using var m = new MemoryStream(data, 4, data.Length - 4);
        using var bz = new BZip2InputStream(m);
        using var r = new StreamReader(bz, Encoding.UTF8);
        return r.ReadToEnd();
    }
}

/// <summary>
/// Serves fixed answers on 127.0.0.1 (a free port) until disposed.
/// </summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();

    public LocalServer(Dictionary<string, (string type, byte[] body)> files)
    {
        // Binding port 0 lets the system pick a free port, which is read and then released so that
        // HttpListener can claim it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // The loop runs in the background and nothing awaits it; Dispose closes the listener, the
        // pending GetContextAsync then fails, and the loop ends.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // The key is the escaped path without its leading slash, so a request for /a/b.png
                // looks up a/b.png; the query string plays no part.
                if (files.TryGetValue(context.Request.Url!.AbsolutePath.TrimStart('/'), out var file))
                {
                    context.Response.ContentType = file.type;
                    await context.Response.OutputStream.WriteAsync(file.body);
                }
                else
                    context.Response.StatusCode = 404;
                // Closing sends the response; an unknown path gets 404 with an empty body.
                context.Response.Close();
            }
        });
    }

    public string Url { get; }

    public void Dispose() => _listener.Close();
}
