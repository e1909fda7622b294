// Stand-in for the central server's API (the company's back office, not available): an HttpListener
// that holds one company's registers as one JSON file a kind in its data folder (SincronizaEmpresa.json,
// …), issues tokens to the users it holds, and stores what the till exports. The paths, queries and
// reply shapes are those the till's callers use (ServiceImport's services, SincronizadorExportar,
// Principal.login, APIService.EnviarXML).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiCentral
{
    public class ServidorApi : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly string pastaDados;
        readonly string senha;

        /// <summary>Answers at every address given (the API's and DFe's), from the data folder.</summary>
        public ServidorApi(string pastaDados, string senha, params string[] enderecos)
        {
            this.pastaDados = pastaDados;
            this.senha = senha;
            foreach (var endereco in enderecos)
                listener.Prefixes.Add(endereco.TrimEnd('/') + "/");
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>The records of a kind as held in its file ([] without one).</summary>
        public JArray Registros(string tipo)
        {
            var arquivo = Path.Combine(pastaDados, tipo + ".json");
            return File.Exists(arquivo) ? JArray.Parse(File.ReadAllText(arquivo)) : new JArray();
        }

        static bool Igual(JToken valor, string texto) => string.Equals((string)valor, texto, StringComparison.OrdinalIgnoreCase);

        /// <summary>A record is found by its GUID, in any case ("Guid" in a stock movement; users and permission groups by their Id).</summary>
        static bool TemGuid(JToken registro, string guid) => Igual(((JObject)registro).GetValue("GUID", StringComparison.OrdinalIgnoreCase), guid) || Igual(registro["Id"], guid);

        /// <summary>The records of a kind for the company asked for: none for a company it doesn't hold.</summary>
        JArray DaEmpresa(string tipo, string guidEmpresa)
        {
            return Registros("SincronizaEmpresa").Any(e => TemGuid(e, guidEmpresa)) ? Registros(tipo) : new JArray();
        }

        void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); } catch { return; }
                try
                {
                    Responder(contexto.Request, contexto.Response);
                }
                catch (Exception erro)
                {
                    Escrever(contexto.Response, 500, JsonConvert.SerializeObject(new { Message = erro.Message }));
                }
            }
        }

        static void Escrever(HttpListenerResponse resposta, int status, string texto)
        {
            var bytes = Encoding.UTF8.GetBytes(texto);
            resposta.StatusCode = status;
            resposta.ContentType = "application/json; charset=utf-8";
            resposta.ContentLength64 = bytes.Length;
            resposta.OutputStream.Write(bytes, 0, bytes.Length);
            resposta.Close();
        }

        void Responder(HttpListenerRequest pedido, HttpListenerResponse resposta)
        {
            var caminho = pedido.Url.AbsolutePath.Trim('/');
            var partes = caminho.Split('/');
            var query = pedido.QueryString;
            string corpo;
            using (var leitor = new StreamReader(pedido.InputStream, Encoding.UTF8))
                corpo = leitor.ReadToEnd();
            var post = pedido.HttpMethod == "POST";

            // The address itself answers, for the program's internet check (GET or HEAD).
            if (caminho == "")
            {
                resposta.StatusCode = 200;
                resposta.Close();
                return;
            }
            if (post && caminho.Equals("token", StringComparison.OrdinalIgnoreCase))
            {
                Token(corpo, resposta);
                return;
            }
            if (post && caminho.Equals("DFe/SalvarXML", StringComparison.OrdinalIgnoreCase))
            {
                SalvarXML(corpo, resposta);
                return;
            }
            if (partes.Length != 3 || !partes[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            {
                Escrever(resposta, 404, JsonConvert.SerializeObject(new { Message = "Endereço não encontrado: " + caminho }));
                return;
            }

            var autorizacao = pedido.Headers["Authorization"] ?? "";
            lock (tokens)
                if (!autorizacao.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) || !tokens.Contains(autorizacao.Substring(7).Trim()))
                {
                    Escrever(resposta, 401, JsonConvert.SerializeObject(new { Message = "Authorization has been denied for this request." }));
                    return;
                }

            var tipo = partes[1];
            var acao = partes[2];
            if (post)
            {
                Escrever(resposta, 200, Guardar(tipo, acao, JToken.Parse(corpo)));
                return;
            }
            switch (acao.ToLowerInvariant())
            {
                case "gettodos":
                    Escrever(resposta, 200, DaEmpresa(tipo, query["guid"]).ToString(Formatting.None));
                    return;
                case "gettodostotais":
                    Escrever(resposta, 200, DaEmpresa(tipo, query["guid"]).Count.ToString());
                    return;
                case "gettodoslote":
                    var pagina = DaEmpresa(tipo, query["guid"]).Skip(Convert.ToInt32(query["skip"])).Take(Convert.ToInt32(query["take"]));
                    Escrever(resposta, 200, new JArray(pagina).ToString(Formatting.None));
                    return;
                case "obterporguid":
                case "getporguid":
                    // ObterPorGuid?guidEmpresa=…&guid=…; SincronizaProduto/GetPorGuid?guid=<company>&guidProduto=…
                    var guidEmpresa = query["guidEmpresa"] ?? query["guid"];
                    var guid = query["guidEmpresa"] != null ? query["guid"] : query["guidProduto"];
                    // Stock movements (ProdutoServico.AtualizaEstoque, AtualizaEstoqueMovimentacoes) are read as a
                    // GenericResult of a list: the one with that guid, or all of them without one.
                    if (tipo.Equals("SincronizaEstoque", StringComparison.OrdinalIgnoreCase))
                    {
                        var movimentacoes = DaEmpresa(tipo, guidEmpresa).Where(r => guid == null || TemGuid(r, guid));
                        Escrever(resposta, 200, JsonConvert.SerializeObject(new { Success = true, Message = "", Result = new JArray(movimentacoes) }));
                        return;
                    }
                    var registro = DaEmpresa(tipo, guidEmpresa).FirstOrDefault(r => TemGuid(r, guid));
                    if (registro == null)
                        Escrever(resposta, 404, JsonConvert.SerializeObject(new { Message = tipo + " não encontrado: " + guid }));
                    else
                        Escrever(resposta, 200, new JArray(registro).ToString(Formatting.None));
                    return;
                case "atualizanumeracao":
                    Escrever(resposta, 200, AtualizaNumeracao(tipo, query["guid"], query["novoNumero"]));
                    return;
            }
            Escrever(resposta, 404, JsonConvert.SerializeObject(new { Message = "Ação não encontrada: " + caminho }));
        }

        /// <summary>
        /// The password grant, posted as username=…&amp;password=…&amp;grant_type=password: a user it
        /// holds (by e-mail or user name) with the configured password gets a new bearer token.
        /// </summary>
        void Token(string corpo, HttpListenerResponse resposta)
        {
            var campos = corpo.Split('&').Select(c => c.Split(new[] { '=' }, 2)).Where(c => c.Length == 2)
                .GroupBy(c => c[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            campos.TryGetValue("username", out var usuario);
            campos.TryGetValue("password", out var senhaInformada);
            campos.TryGetValue("grant_type", out var concessao);
            if (concessao != "password")
            {
                Escrever(resposta, 400, JsonConvert.SerializeObject(new { error = "unsupported_grant_type" }));
                return;
            }
            var existe = Registros("SincronizaUsuario").Any(u => Igual(u["Email"], usuario) || Igual(u["UserName"], usuario));
            if (!existe || senhaInformada != senha)
            {
                Escrever(resposta, 400, JsonConvert.SerializeObject(new { error = "invalid_grant", error_description = "O nome de usuário ou a senha está incorreto." }));
                return;
            }
            var bytes = new byte[32];
            using (var aleatorio = RandomNumberGenerator.Create())
                aleatorio.GetBytes(bytes);
            var token = Convert.ToBase64String(bytes);
            lock (tokens)
                tokens.Add(token);
            Escrever(resposta, 200, JsonConvert.SerializeObject(new { access_token = token, token_type = "bearer", expires_in = 86399, userName = usuario }));
        }

        /// <summary>Stores one record under dados/&lt;Controller&gt;/&lt;Action&gt;/&lt;id&gt;.json and returns its new id.</summary>
        long Gravar(string tipo, string acao, JToken registro)
        {
            var pasta = Path.Combine(pastaDados, tipo, acao);
            Directory.CreateDirectory(pasta);
            var id = Directory.GetFiles(pasta, "*.json").Select(a => long.TryParse(Path.GetFileNameWithoutExtension(a), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            File.WriteAllText(Path.Combine(pasta, id + ".json"), registro.ToString(Formatting.Indented));
            return id;
        }

        /// <summary>
        /// An export: a record is answered as ObjetoRetornoViewModel (mensagem carries the id, which
        /// Caixa parses); a list (SalvarTEF, SincronizaAuditoria/Salvar) as a GenericResult with each
        /// item's GUID and id.
        /// </summary>
        string Guardar(string tipo, string acao, JToken corpo)
        {
            if (corpo is JArray lista)
            {
                var resultado = lista.Select(item => new
                {
                    GUID = item is JObject objeto && Guid.TryParse((string)objeto.GetValue("GUID", StringComparison.OrdinalIgnoreCase), out var guid) ? guid : Guid.Empty,
                    ID = Gravar(tipo, acao, item)
                }).ToList();
                return JsonConvert.SerializeObject(new { Success = true, Message = "", Result = resultado });
            }
            var id = Gravar(tipo, acao, corpo);
            return JsonConvert.SerializeObject(new { retorno = true, mensagem = id.ToString(), id });
        }

        /// <summary>Sets Numero on the numbering record with that GUID (an establishment's or a till's configuration).</summary>
        string AtualizaNumeracao(string tipo, string guid, string novoNumero)
        {
            var registros = Registros(tipo);
            var configuracao = registros.Descendants().OfType<JObject>().FirstOrDefault(o => TemGuid(o, guid) && o["Numero"] != null);
            if (configuracao == null)
                return JsonConvert.SerializeObject(new { retorno = false, mensagem = "Configuração não encontrada" });
            configuracao["Numero"] = novoNumero;
            File.WriteAllText(Path.Combine(pastaDados, tipo + ".json"), registros.ToString(Formatting.Indented));
            return JsonConvert.SerializeObject(new { retorno = true, mensagem = "OK" });
        }

        /// <summary>An issued document's XML, kept under its key in dados/DFe.</summary>
        void SalvarXML(string corpo, HttpListenerResponse resposta)
        {
            var documento = JObject.Parse(corpo);
            var xml = (string)documento["XML"];
            var chave = (string)documento["Chave"];
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(chave))
            {
                Escrever(resposta, 200, JsonConvert.SerializeObject(new { Success = false, Message = "XML ou chave não informados" }));
                return;
            }
            var pasta = Path.Combine(pastaDados, "DFe");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, Path.GetFileName(chave) + ".xml"), xml);
            Escrever(resposta, 200, JsonConvert.SerializeObject(new { Success = true, Message = "" }));
        }
    }
}
