/*
 * Serves canned HTTP answers to the code under test from inside the test process. The constructor
 * takes a free port, starts listening, begins the first asynchronous accept and only then makes
 * itself the default web proxy. Each Answer call begins the next accept, records its request and
 * replies from Files. Dispose restores the earlier proxy and closes the listener, after which the
 * pending accept fails and the chain of accepts stops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests.Helpers
{
    /// <summary>
    /// The backend services for a test: a listener on 127.0.0.1, set as the process's proxy, so
    /// that the code's own URLs reach it. It answers with the files it is given, by path, and 404
    /// otherwise, and keeps every request it gets.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        public class Request
        {
            public string Method, Path, ContentType;
            public byte[] Body;
        }

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Read as the object is built, before the constructor replaces the default proxy, so
        /// Dispose can put it back.
        /// </summary>
        private readonly IWebProxy previousProxy = WebRequest.DefaultWebProxy;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();

        public Backend()
        {
            int port = FreePort();
            // The "+" host matches any Host header, so a proxied request that still names the real
            // service's host is accepted.
            listener.Prefixes.Add($"http://+:{port}/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                // Begun before this request is handled, so the next caller is not held up; once
                // the listener is closed, EndGetContext throws and the method just returns.
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                return;
            }
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            // AbsolutePath leaves out the query string, so Files keys are bare paths.
            string path = context.Request.Url.AbsolutePath;
            Requests.Add(new Request { Method = context.Request.HttpMethod, Path = path, ContentType = context.Request.ContentType, Body = body.ToArray() });
            byte[] file;
            lock (Files)
            {
                Files.TryGetValue(path, out file);
            }
            context.Response.StatusCode = file == null ? 404 : 200;
            if (file != null)
            {
                context.Response.ContentLength64 = file.Length;
                context.Response.OutputStream.Write(file, 0, file.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = previousProxy;
            listener.Close();
        }
    }
}
