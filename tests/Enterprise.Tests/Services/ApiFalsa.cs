/*
 * A local HTTP server that tests point their clients at. The constructor binds an HttpListener and
 * starts a background thread that answers one request at a time. Each request is recorded in
 * Pedidos and then looked up by path in Rotas. A matched path is answered with the route's text
 * and the current Status; an unmatched one gets 404 with an empty body. Dispose stops the
 * listener, which ends the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests.Services
{
    /// <summary>
    /// The central API for the tests: an HttpListener on a free loopback port (or the one given) answering
    /// each path with the test's own JSON (404 for any other), and keeping every request it got.
    /// </summary>
    public class ApiFalsa : IDisposable
    {
        /// <summary>
        /// The method, path, query string, Authorization header and body of one received request.
        /// </summary>
        public class Pedido { public string Metodo, Caminho, Query, Autorizacao, Corpo; }

        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        /// <summary>
        /// Paths are matched ignoring case. Each function receives the Pedido, so a response can
        /// depend on the query or body.
        /// </summary>
        public readonly Dictionary<string, Func<Pedido, string>> Rotas = new Dictionary<string, Func<Pedido, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A concurrent queue because the listener thread fills it while the test thread reads it.
        /// </summary>
        public readonly ConcurrentQueue<Pedido> Pedidos = new ConcurrentQueue<Pedido>();
        /// <summary>
        /// The status sent for any matched path; unmatched paths always get 404.
        /// </summary>
        public int Status = 200;
        public string Url { get; }

        public ApiFalsa(int portaFixa = 0)
        {
            // The prefix must end with a slash for HttpListener, which is why it is added
            // separately below.
            Url = "http://127.0.0.1:" + PortaLivre(portaFixa);
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            thread = new Thread(Atender) { IsBackground = true };
            thread.Start();
        }

        /// <summary>A loopback port free now (or the one given, once it is checked free).</summary>
        internal static int PortaLivre(int porta = 0)
        {
            // Port 0 makes the operating system pick a free port; a given port makes Start throw
            // if it is already in use.
            var tcp = new TcpListener(IPAddress.Loopback, porta);
            tcp.Start();
            porta = ((IPEndPoint)tcp.LocalEndpoint).Port;
            // The probe is stopped so the HttpListener can bind the port it found.
            tcp.Stop();
            return porta;
        }

        /// <summary>
        /// Registers a fixed answer for a path, replacing any earlier one for the same path.
        /// </summary>
        public void Rota(string caminho, string json) { Rotas[caminho] = p => json; }

        void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose stops the listener, and returning ends the
                // thread.
                try { ctx = listener.GetContext(); } catch { return; }
                var pedido = new Pedido
                {
                    Metodo = ctx.Request.HttpMethod,
                    Caminho = ctx.Request.Url.AbsolutePath,
                    Query = ctx.Request.Url.Query,
                    Autorizacao = ctx.Request.Headers["Authorization"],
                    Corpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()
                };
                Pedidos.Enqueue(pedido);
                string resposta = null;
                // rota stays null when the path has no route, so no function is called below.
                ctx.Response.StatusCode = Rotas.TryGetValue(pedido.Caminho, out var rota) ? Status : 404;
                if (rota != null) resposta = rota(pedido);
                // A missing route, or a route that returns null, sends an empty body.
                var bytes = Encoding.UTF8.GetBytes(resposta ?? "");
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stop ends the listening that the serving loop checks; Close then releases the
            // listener.
            listener.Stop();
            listener.Close();
        }
    }
}
