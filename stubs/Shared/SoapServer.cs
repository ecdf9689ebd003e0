// Part of the stand-ins in stubs/ (not the libraries' code): the HTTP plumbing that the SOAP
// stand-ins share. A listener on 127.0.0.1 hands each request body to Respond and sends back its
// answer in a SOAP envelope, or the Fault of the exception it threw with HTTP status 500.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class SoapServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string envelopeNamespace;
        private readonly string contentType;

        protected SoapServer(int port, string envelopeNamespace, string contentType)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            this.envelopeNamespace = envelopeNamespace;
            this.contentType = contentType;
        }

        public string Url { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>The content of the reply's SOAP body for one request envelope.</summary>
        protected abstract string Respond(string body, HttpListenerRequest request);

        /// <summary>A SOAP Fault element carrying the (already escaped) message.</summary>
        protected abstract string Fault(string message);

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string content;
            int status = 200;
            try
            {
                content = Respond(body, context.Request);
            }
            catch (Exception ex)
            {
                status = 500;
                content = Fault(System.Security.SecurityElement.Escape(ex.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + envelopeNamespace + "\"><soap:Body>" + content + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
