// Stand-in for the web server that hosts the suite's web applications (IIS on Windows). Mono's
// xsp4 (Debian's mono-xsp4 4.2) does not start under Mono 6.8: its start program and socket
// worker name TLS types that Mono.Security no longer has (TypeLoadException). This serves one
// ASP.NET site from its folder through Mono's own ASP.NET runtime (System.Web.Hosting), taking
// requests on 127.0.0.1 with HttpListener:
//   mono WebServer.exe <site folder> <port>
// It runs until Enter, SIGTERM or the end of its standard input.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebServer.exe <site folder> <port>");
                return 2;
            }
            string root = Path.GetFullPath(args[0]);
            int port = int.Parse(args[1]);
            // The host runs in the site's domain, which loads assemblies from the site's bin/.
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(root, "bin", "WebServer.exe"), true);
            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
            host.Listen(port);
            Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", root, port);
            Console.ReadLine();
            return 0;
        }
    }

    /// <summary>The listener in the site's domain: each request goes to the ASP.NET runtime.</summary>
    public class SiteHost : MarshalByRefObject
    {
        HttpListener m_listener;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Listen(int port)
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            new Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(c => HttpRuntime.ProcessRequest(new ListenerWorkerRequest((HttpListenerContext)c)), context);
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>One request of the listener as the ASP.NET runtime reads and answers it.</summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext m_context;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            m_context = context;
        }

        public override string GetHttpVerbName() { return m_context.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + m_context.Request.ProtocolVersion; }
        public override string GetRawUrl() { return m_context.Request.RawUrl; }
        public override string GetRemoteAddress() { return m_context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return m_context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return m_context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return m_context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return m_context.Request.Url.Host; }

        // The whole path names the file: the site's pages take no path info.
        public override string GetUriPath() { return m_context.Request.Url.AbsolutePath; }
        public override string GetFilePath() { return m_context.Request.Url.AbsolutePath; }
        public override string GetPathInfo() { return string.Empty; }

        public override string GetKnownRequestHeader(int index)
        {
            return m_context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return m_context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new System.Collections.Generic.List<string[]>();
            foreach (string name in m_context.Request.Headers.AllKeys)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                {
                    headers.Add(new[] { name, m_context.Request.Headers[name] });
                }
            }
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return null; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return m_context.Request.InputStream.Read(buffer, 0, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            m_context.Response.StatusCode = statusCode;
            m_context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
            {
                m_context.Response.ContentLength64 = long.Parse(value);
            }
            else if (!string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase))
            {
                m_context.Response.Headers.Add(name, value);
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            m_context.Response.OutputStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                SendResponseFromFile(file.SafeFileHandle.DangerousGetHandle(), offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(buffer, 0, buffer.Length);
                m_context.Response.OutputStream.Write(buffer, 0, read);
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            m_context.Response.OutputStream.Flush();
        }

        public override void EndOfRequest()
        {
            m_context.Response.Close();
        }
    }
}
