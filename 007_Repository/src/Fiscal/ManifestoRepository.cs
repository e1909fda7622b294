/*
 * Keeps the Manifesto records of one company (EmpresaID) and establishment: date-window queries,
 * key and GUID lookups, pending lists, and a transactional insert or update behind a permission
 * check. Two API 2.0 flows build a DFe view model through DocumentoRepository on the same context
 * and POST it as JSON to the "apinova" endpoint. They then merge the reply into Manifesto and
 * ManifestoLog rows, which are only tracked until one SaveChangesBasic call near the end.
 * Manifesto(guid, evento, motivo, usuario) stores the event and reason, and ManifestoManifestar
 * later reads that event to decide what to send and which Situacao to set. Without a stored event,
 * ManifestoManifestar falls back to Evento 4.
 */
using Infra.Resource;
using Integration.Message;
using Library.Utils;
using Models.Fiscal;
using Models.Seguranca;
using Models.dbo;
using ServicoViewModels.DFe;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Text;
using ViewModels.Fiscal;
using Newtonsoft.Json;
using RestSharp;
using Repository.Seguranca;

namespace Repository.Fiscal
{
    /// <summary>
    /// All queries go through the context field inherited from GenericRepository, so entities
    /// loaded or added by one method stay tracked for later calls on the same instance until a save
    /// writes them.
    /// </summary>
    public class ManifestoRepository : GenericRepository<Manifesto>
    {
        /// <summary>
        /// The API methods create DocumentoRepository and AutorizacaoRepository over this same
        /// context, so their reads and this class's pending changes share one unit of work.
        /// </summary>
        public ManifestoRepository(Models.EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Each period query returns an unexecuted query typed as IEnumerable, so the filter runs
        /// in the database only when the caller enumerates it. The time of day in inicio and fim is
        /// ignored: an inicio of day 3 at 14:15 still starts the window at day 3, 00:00.
        /// </summary>
        public IEnumerable<Manifesto> GetPorPeriodoInclusao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoId)
        {
            // The result spans from midnight of the first day to 23:59:59.997 of the last day,
            // both inclusive, so a range from 3 to 3 covers the whole of day 3.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Both bounds are inclusive, and only rows of the given company and establishment
            // count.
            return context.Manifesto.Where(w => w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoId && w.Inclusao.CompareTo(dataInicio) >= 0 && w.Inclusao.CompareTo(datafim) <= 0);
        }

        /// <summary>
        /// Autorizacao is a non-nullable date here, so it is compared directly; the nullable dates
        /// in the next two queries need an explicit null test.
        /// </summary>
        public IEnumerable<Manifesto> GetPorPeriodoAutorizacao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Manifesto.Where(w => w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoId && w.Autorizacao.CompareTo(dataInicio) >= 0 && w.Autorizacao.CompareTo(datafim) <= 0);
        }

        /// <summary>
        /// Rows never manifested (Manifestada null) are excluded before .Value is read.
        /// </summary>
        public IEnumerable<Manifesto> GetPorPeriodoManifestada(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Manifesto.Where(w => w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoId && w.Manifestada != null && w.Manifestada.Value.CompareTo(dataInicio) >= 0 && w.Manifestada.Value.CompareTo(datafim) <= 0);
        }

        /// <summary>
        /// Baixada is stamped further down when a returned XML contains "nfeProc", so this lists
        /// records whose XML arrived inside the period.
        /// </summary>
        public IEnumerable<Manifesto> GetPorPeriodoBaixada(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Manifesto.Where(w => w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoId && w.Baixada != null && w.Baixada.Value.CompareTo(dataInicio) >= 0 && w.Baixada.Value.CompareTo(datafim) <= 0);
        }

        /// <summary>
        /// The lookup is by company only, not by establishment, and returns the first match or
        /// null. Both API flows use it to decide whether a returned document updates an existing
        /// record or creates a new one.
        /// </summary>
        public Manifesto GetPorChave(string chave, int empresaID)
        {
            return context.Manifesto.FirstOrDefault(f => f.Chave == chave && f.EmpresaID == empresaID);
        }

        /// <summary>
        /// Returns the first record of the establishment whose Chave column equals the value
        /// passed, or null when none does.
        /// </summary>
        public Manifesto GetPorProtocolo(string protocolo, long estabelecimentoID)
        {
            return context.Manifesto.FirstOrDefault(f => f.Chave == protocolo && f.EstabelecimentoID == estabelecimentoID);
        }

        /// <summary>
        /// Pending means Situacao 1, or Situacao 5 that has no Manifestada date and was authorised
        /// within the last ten days. The result is materialised with ToList, so the query runs at
        /// once.
        /// </summary>
        public List<Manifesto> GetPendentesPorEstabelecimento(int empresaID, Int64 estabelecimentoID)
        {
            // The cut-off keeps the current time of day: at day 20, 15:00 it is day 10, 15:00, so
            // a record authorised on day 10 at 14:00 is no longer listed.
            DateTime dezdias = DateTime.Now.AddDays(-10);

            return context.Manifesto.Where(x => x.EmpresaID == empresaID && x.EstabelecimentoID == estabelecimentoID &&
            (x.Situacao == 1 || (x.Situacao == 5 && x.Manifestada == null && x.Autorizacao >= dezdias))).ToList();
        }

        /// <summary>
        /// Lists records whose EntradaRealizada is still null. Unlike the period queries, this one
        /// is filtered by establishment as well as company.
        /// </summary>
        public IEnumerable<Manifesto> GetPorEstabelecimentoSemEntrada(int empresaID, long estabelecimentoID)
        {
            return context.Manifesto.Where(x => x.EmpresaID == empresaID && x.EntradaRealizada == null && x.EstabelecimentoID == estabelecimentoID);
        }

        /// <summary>
        /// ManifestoManifestar uses this lookup, so a GUID that belongs to another company resolves
        /// to null.
        /// </summary>
        public Manifesto GetGuidEmpresa(int empresaID, Guid guid)
        {
            return context.Manifesto.FirstOrDefault(x => x.GUID == guid && x.EmpresaID == empresaID);
        }

        /// <summary>
        /// Stores the chosen event and its reason on one record and saves at once, outside any
        /// transaction. On failure Success stays false and Message says why. usuario must not be
        /// null, because its EmpresaID scopes the lookup.
        /// </summary>
        public GenericSimpleResult Manifesto(Guid guid, byte evento, string motivo, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            // Only null or empty is rejected; a reason made only of spaces passes and is stored.
            if (string.IsNullOrEmpty(motivo))
            {
                retorno.Message = "Campo Motivo obrigatório";
                return retorno;
            }

            // The GUID is looked up only within the user's company, so another company's record
            // yields "not found".
            Manifesto manifesto = context.Manifesto.FirstOrDefault(f => f.GUID == guid && f.EmpresaID == usuario.EmpresaID);

            if (manifesto == null)
            {
                retorno.Message = "Manifesto não encontrado";
                return retorno;
            }

            // ManifestoManifestar reads this Evento later: 4 and 6 take their own paths there, and
            // null or 0 is replaced by 4.
            manifesto.Evento = evento;
            manifesto.Justificativa = motivo;
            context.SaveChanges();

            retorno.Success = true;

            return retorno;
        }

        /// <summary>
        /// Inserts when ID is 0 and otherwise updates, inside a database transaction. With usuario
        /// null the permission check is skipped entirely. Any failure is rethrown as a new
        /// Exception that carries only the message built by InnerException.Exception, so the
        /// original exception type and stack are not kept.
        /// </summary>
        public void Salvar(Manifesto manifesto, Usuario usuario = null)
        {
            using (var _contextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    var _autorizacaoRepository = new AutorizacaoRepository(context);

                    if (manifesto.ID == 0)
                    {

                        // Insert and update both check the same permission path; a refusal throws
                        // before anything is written.
                        if ((usuario != null) && (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Manifesto/ProcurarNotas", "")))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(manifesto, usuario);

                    }
                    else
                    {

                        if ((usuario != null) && (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Manifesto/ProcurarNotas", "")))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var filialToModify = ObterPorId(manifesto.ID);

                        if (filialToModify == null)
                            throw new Exception("Registro não encontrado");

                        // Throwing before Commit leaves the transaction uncommitted, so nothing
                        // from this call persists for a record with Situacao 4.
                        if (filialToModify.Situacao == 4)
                            throw new Exception("Manifesto já autorizado não é permitido editar");

                        if (filialToModify.Situacao != 4)
                        {
                            // Only these fields are copied. Evento, Justificativa, Manifestada,
                            // Baixada, Rejeicao and the other columns keep their stored values.
                            filialToModify.Situacao = manifesto.Situacao;
                            filialToModify.Chave = manifesto.Chave;
                            filialToModify.Autorizacao = manifesto.Autorizacao;
                            filialToModify.UltimoNSU = manifesto.UltimoNSU;
                            filialToModify.CNPJCPF = manifesto.CNPJCPF;
                            filialToModify.xNome = manifesto.xNome;
                            filialToModify.IE = manifesto.IE;
                            filialToModify.vNF = manifesto.vNF;
                            filialToModify.Protocolo = manifesto.Protocolo;
                            filialToModify.NFeNumero = manifesto.NFeNumero;
                            filialToModify.NFeSerie = manifesto.NFeSerie;
                            filialToModify.XMLDocumentoAutorizado = manifesto.XMLDocumentoAutorizado;
                        }

                        // This overload receives the user, who may be null here when the
                        // permission check was skipped.
                        context.SaveChanges(usuario);

                    }

                    // Commit is reached only after the save succeeded; any exception before it
                    // leaves the transaction uncommitted.
                    _contextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));

                }
                finally
                {
                    _contextTransaction.Dispose();
                }

            }

        }


        #region API 2.0

        /// <summary>
        /// Asks the API for documents of one establishment, or for a single document when chave is
        /// given. Returned documents are merged into Manifesto and every returned log line into
        /// ManifestoLog, and the run is recorded in the fiscal queue with type 11. Exceptions
        /// become the returned Message with Success false.
        /// </summary>
        public GenericSimpleResult Manifesto(Estabelecimento estabelecimento, string chave = null)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {

                DFeParametrosConverteViewModel dFeParametrosConverte = new DFeParametrosConverteViewModel();

                if (estabelecimento == null)
                {
                    retorno.Message = "Estabelecimento não encontrado.";
                    return retorno;
                }

                // The rejection pre-check only applies when a key was given.
                if (!string.IsNullOrEmpty(chave))
                {
                    Manifesto manifesto = GetPorChave(chave, estabelecimento.EmpresaID);

                    if (manifesto != null)
                    {
                        // Example: a record authorised 12 days ago with Situacao 5 gives TotalDays
                        // of about 12, which is at least 10. The method returns the fixed message
                        // plus the stored Rejeicao, with no API call and no queue entry.
                        TimeSpan diferenca = DateTime.Now - (manifesto.Autorizacao);
                        Console.WriteLine(diferenca.TotalDays);

                        if (manifesto != null && diferenca.TotalDays >= 10 && manifesto.Situacao == 5)
                        {
                            retorno.Message = "Manifesto com situação rejeitada. Realize a entrada por meio da funcionalidade Importar XML. " + manifesto.Rejeicao;
                            return retorno;
                        }
                    }
                }

                // This GUID ties together the queue entries of this run; the catch below uses a
                // fresh GUID instead.
                Guid guid = Guid.NewGuid();

                // The queue is checked first. Only when that check succeeds is an "Entrando na
                // Fila" entry written and the flow continued; otherwise the failure is recorded
                // and the queue's own result object is returned.
                GenericSimpleResult sequence = BuscarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11);

                if (sequence.Success)
                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, "Entrando na Fila", true, guid);
                else
                {
                    retorno.Message = sequence.Message;
                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retorno.Message, false, guid);
                    return sequence;
                }

                // Without a key the parameters carry no Chave, so the view model is built for a
                // general query of the establishment.
                if (!string.IsNullOrEmpty(chave))
                {
                    dFeParametrosConverte.Chave = chave;
                }

                DocumentoRepository documentoRepository = new DocumentoRepository(context);

                // A null third argument builds the query model; ManifestoManifestar passes the
                // record itself instead.
                GenericResult<DFeViewModel> dFeViewModel = documentoRepository.ManifestoDFeViewModel(estabelecimento.ID, dFeParametrosConverte, null);

                if (!dFeViewModel.Success)
                {
                    retorno.Message = dFeViewModel.Message;
                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retorno.Message, false, guid);

                    return retorno;
                }

                RetornoDFeViewModel retornoAPI = new RetornoDFeViewModel();

                // The setting is joined directly with "DFe/", so it must end with a path
                // separator. A base of X/ yields X/DFe/ManifestoConsultarNotas.
                string URL = AppSettings.SettingString("apinova");

                if (string.IsNullOrEmpty(URL))
                {
                    retorno.Message = "Caminho da nova API não informado";
                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retorno.Message, false, guid);

                    return retorno;
                }

                string json = JsonConvert.SerializeObject(dFeViewModel.Result);

                string MetodoAPI = "ManifestoConsultarNotas";

                RestClient client = new RestClient(URL + "DFe/" + MetodoAPI);

                var request = new RestRequest(Method.POST);
                // The serialized view model is sent as the raw JSON request body.
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);


                // Only status 200 is read as a reply. Any other status, including other 2xx codes,
                // records a failure in the queue and returns.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    retornoAPI = JsonConvert.DeserializeObject<RetornoDFeViewModel>(response.Content);
                }
                else
                {
                    // When the response has no body, the message is built from the URL and
                    // RestSharp's ErrorMessage instead.
                    if (string.IsNullOrEmpty(response.Content))
                        retorno.Message = "Sem retorno da API. " + "URL: " + URL + ", erro: " + response.ErrorMessage;
                    else
                        retorno.Message = response.Content;


                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retorno.Message, false, guid);

                    return retorno;
                }

                // A returned document whose key already exists is updated only when it carries
                // XML. XML containing "nfeProc" sets Situacao 3 and stamps Baixada; any other XML
                // sets Situacao 1. An existing record whose returned item has no XML stays
                // unchanged.
                if (retornoAPI.Manifestos != null)
                {
                    foreach (DFeManifestoViewModel item in retornoAPI.Manifestos)
                    {

                        Manifesto consulta = GetPorChave(item.Chave, estabelecimento.EmpresaID);

                        if (consulta != null)
                        {

                            if (!string.IsNullOrEmpty(item.XML))
                            {
                                // Contains is a case-sensitive substring test on the whole XML
                                // text.
                                if (item.XML.Contains("nfeProc"))
                                {
                                    consulta.XMLDocumentoAutorizado = item.XML;
                                    consulta.Baixada = DateTime.Now;
                                    consulta.Edicao = DateTime.Now;
                                    consulta.Situacao = 3;
                                }
                                else
                                {

                                    consulta.XMLDocumentoAutorizado = item.XML;
                                    consulta.Situacao = 1;
                                    consulta.Edicao = DateTime.Now;
                                }
                            }
                        }
                        else
                        {
                            // For an unknown key a second lookup tries the protocol. If that finds
                            // a record, the record is left as it is and no new one is created.
                            if (!string.IsNullOrEmpty(item.Protocolo))
                            {
                                consulta = GetPorProtocolo(item.Protocolo, estabelecimento.ID);
                            }

                            if (consulta == null)
                            {
                                // New records start with Status 0 and Situacao 1, stamped with the
                                // current local time.
                                consulta = new Manifesto();

                                consulta.Inclusao = DateTime.Now;
                                consulta.Edicao = DateTime.Now;
                                consulta.GUID = Guid.NewGuid();

                                consulta.EmpresaID = estabelecimento.EmpresaID;
                                consulta.EstabelecimentoID = estabelecimento.ID;
                                consulta.Status = 0;
                                consulta.Situacao = 1;

                                consulta.Chave = item.Chave;
                                consulta.Autorizacao = item.DataAutorizacao;
                                consulta.UltimoNSU = item.UltimoNSU;
                                consulta.CNPJCPF = item.CNPJCPF;
                                consulta.xNome = item.Nome;
                                consulta.IE = item.IE;
                                consulta.vNF = item.Valor;
                                consulta.Protocolo = item.Protocolo;
                                // A null Numero converts to 0. A value that cannot convert throws;
                                // the catch then returns the message, and this call does not save
                                // the rows added so far.
                                consulta.NFeNumero = Convert.ToInt64(item.Numero);
                                consulta.NFeSerie = item.Serie;

                                if (!string.IsNullOrEmpty(item.Arquivo))
                                {
                                    consulta.Arquivo = item.Arquivo;
                                }

                                // GetPorChave queries the database and does not see rows that are
                                // only added, so two items with the same key in one reply each
                                // create a record.
                                context.Manifesto.Add(consulta);
                            }
                        }
                    }
                }

                if (retornoAPI.ManifestoLogs != null)
                {
                    foreach (DFeManifestoViewModel item in retornoAPI.ManifestoLogs)
                    {

                        // For status 656 a text notice naming the company, establishment, NSU and
                        // returned reason is sent through DiscordService. The log row below is
                        // still written for that item.
                        if (item.CStatus == 656)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.AppendLine("**DISTRIBUIÇÃO DFE**");
                            stringBuilder.AppendLine("Empresa: " + estabelecimento.Empresa.Nome);
                            stringBuilder.AppendLine("Estabelecimento: " + estabelecimento.Nome);
                            stringBuilder.AppendLine("NSU: " + item.UltimoNSU.ToString());
                            stringBuilder.AppendLine("Descrição: " + item.XMotivo);
                            stringBuilder.AppendLine("Resolução: Verificar com o estabelecimento se algum outro aplicativo está consultando NFe-s no sevidor da SEFAZ.");
                            stringBuilder.AppendLine("--------------------------------------------------------------------------");

                            DiscordService discordService = new DiscordService();
                            discordService.Enviar("https://discord.com/api/webhooks/YOUR_WEBHOOK_ID/YOUR_WEBHOOK_TOKEN", "https://cdn-icons-png.flaticon.com/512/169/169780.png", "FISCAL", stringBuilder.ToString());
                        }

                        // Every returned log item becomes one ManifestoLog row, whatever its
                        // status.
                        ManifestoLog consulta = new ManifestoLog();

                        consulta.Inclusao = DateTime.Now;
                        consulta.Edicao = DateTime.Now;
                        consulta.Status = 0;
                        consulta.GUID = Guid.NewGuid();

                        consulta.EmpresaID = estabelecimento.EmpresaID;
                        consulta.EstabelecimentoID = estabelecimento.ID;
                        consulta.Ambiente = (Int16)item.Ambiente;
                        consulta.ultNSU = item.UltimoNSU;
                        consulta.maxNSU = item.MaxNSU;
                        consulta.dhResp = item.dhResp;
                        consulta.xMotivo = item.XMotivo;
                        consulta.cStat = (Int16)item.CStatus;

                        consulta.Schema = item.Schema;
                        consulta.Chave = item.Chave;
                        consulta.Protocolo = item.Protocolo;
                        consulta.CNPJCPFDestinatario = item.CNPJCPF;
                        consulta.EventoTipo = item.EventoTipo;
                        consulta.XML = item.XML;
                        consulta.NSU = item.NSU;
                        if (!string.IsNullOrEmpty(item.Arquivo))
                        {
                            consulta.Arquivo = item.Arquivo;
                        }
                        context.ManifestoLog.Add(consulta);
                    }
                }

                // When the reply has neither list, one log row records the attempt: zero NSUs,
                // current time and the API Message as the reason.
                if (retornoAPI.Manifestos == null && retornoAPI.ManifestoLogs == null)
                {

                    ManifestoLog novoLog = new ManifestoLog();

                    novoLog.Inclusao = DateTime.Now;
                    novoLog.Edicao = DateTime.Now;
                    novoLog.Status = 0;
                    novoLog.GUID = Guid.NewGuid();

                    novoLog.EmpresaID = estabelecimento.EmpresaID;
                    novoLog.EstabelecimentoID = estabelecimento.ID;
                    novoLog.Ambiente = (Int16)retornoAPI.Ambiente;
                    novoLog.ultNSU = 0;
                    novoLog.maxNSU = 0;
                    novoLog.dhResp = DateTime.Now;
                    novoLog.xMotivo = retornoAPI.Message;
                    novoLog.cStat = 0;
                    novoLog.Schema = 0;

                    if (!string.IsNullOrEmpty(retornoAPI.Arquivo))
                    {
                        novoLog.Arquivo = retornoAPI.Arquivo;
                    }

                    context.ManifestoLog.Add(novoLog);

                }

                // Applies only to a single-key query whose reply has exactly one log line; with
                // two or more lines the record is left as it is.
                if (!string.IsNullOrEmpty(chave)
                    && retornoAPI.ManifestoLogs != null
                    && retornoAPI.ManifestoLogs.Count() == 1
                )
                {
                    // This reads the database, so a record added earlier in this same call is not
                    // found yet.
                    Manifesto consulta = GetPorChave(chave, estabelecimento.EmpresaID);

                    if (consulta != null)
                    {
                        // Status 632 marks the record Situacao 5 and stores the reason. The
                        // pre-check at the top of this method reads that state on later calls,
                        // once ten days have passed since authorisation.
                        if (retornoAPI.ManifestoLogs[0].CStatus == 632)
                        {
                            consulta.Situacao = 5;
                            consulta.Rejeicao = retornoAPI.ManifestoLogs[0].XMotivo;
                        }
                    }
                }

                // Every Manifesto and ManifestoLog change made above is only tracked until this
                // single call.
                context.SaveChangesBasic();

                if (!retornoAPI.Success)
                {
                    retorno.Message = retornoAPI.Message;
                    SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retornoAPI.Message, false, guid);
                }

                SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retornoAPI.Message, false, guid);

                // Reaching this point always returns Success true; an unsuccessful API reply shows
                // only through the message it carries.
                retorno.Message = retornoAPI.Message;

                retorno.Success = true;

            }
            catch (Exception e)
            {
                // Success stays false. The queue entry here gets a new GUID, so it is not tied to
                // the earlier entries of this run.
                retorno.Message = InnerException.Exception(e, true);

                SalvarDocumentoFiscalFila(estabelecimento.Empresa.GUID, estabelecimento.GUID, 11, 0, 0, retorno.Message, false, Guid.NewGuid());
            }

            return retorno;
        }

        /// <summary>
        /// Sends the manifestation event of one record, chosen by company and GUID, and updates
        /// that record and the ManifestoLog rows from the reply. Unlike the query flow, it writes
        /// no fiscal queue entries, and a failed HTTP call returns before anything besides the
        /// default event is saved.
        /// </summary>
        public GenericSimpleResult ManifestoManifestar(int empresaId, Guid manifestoGuid)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                DFeParametrosConverteViewModel dFeParametrosConverte = new DFeParametrosConverteViewModel();

                Manifesto manifesto = GetGuidEmpresa(empresaId, manifestoGuid);

                if (manifesto == null)
                {
                    retorno.Message = "Manifesto não encontrado";
                    return retorno;
                }

                // The establishment comes from the record's navigation property; if it is null the
                // method stops with a message.
                Estabelecimento estabelecimento = manifesto.Estabelecimento;


                if (estabelecimento == null)
                {
                    retorno.Message = "Estabelecimento não encontrado.";
                    return retorno;
                }

                // Both null and 0 mean no event was chosen. The default event 4 and its fixed
                // reason are saved at once, so they persist even if a later step fails.
                if (manifesto.Evento == null || manifesto.Evento == 0)
                {
                    manifesto.Edicao = DateTime.Now;
                    manifesto.Evento = 4;
                    manifesto.Justificativa = "CIENCIA DA OPERACAO AUTOMATICA API 2.0";

                    context.SaveChangesBasic();
                }

                DocumentoRepository documentoRepository = new DocumentoRepository(context);

                // Passing the record builds the model for this one document's event instead of a
                // general query.
                GenericResult<DFeViewModel> dFeViewModel = documentoRepository.ManifestoDFeViewModel(estabelecimento.ID, dFeParametrosConverte, manifesto);

                if (!dFeViewModel.Success)
                {
                    retorno.Message = dFeViewModel.Message;
                    return retorno;
                }

                RetornoDFeViewModel retornoAPI = new RetornoDFeViewModel();

                string URL = AppSettings.SettingString("apinova");

                if (string.IsNullOrEmpty(URL))
                {
                    retorno.Message = "Caminho da nova API não informado";
                    return retorno;
                }

                string json = JsonConvert.SerializeObject(dFeViewModel.Result);

                string MetodoAPI = "ManifestoManifestar";

                // Same URL rule as the query flow: the base setting followed by
                // DFe/ManifestoManifestar.
                RestClient client = new RestClient(URL + "DFe/" + MetodoAPI);

                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    retornoAPI = JsonConvert.DeserializeObject<RetornoDFeViewModel>(response.Content);
                }
                else
                {
                    if (string.IsNullOrEmpty(response.Content))
                        retorno.Message = "Sem retorno da API. " + "URL: " + URL + ", erro: " + response.ErrorMessage;
                    else
                        retorno.Message = response.Content;

                    return retorno;
                }

                // Situacao values here depend on the event stored on the record being manifested,
                // not on each returned item. An existing record moves to 6 only for Evento 6 with
                // a non-empty IdEvento. A new record starts at 2 for Evento 4 and at 1 otherwise.
                if (retornoAPI.Manifestos != null)
                {
                    foreach (DFeManifestoViewModel item in retornoAPI.Manifestos)
                    {
                        Manifesto consulta = GetPorChave(item.Chave, estabelecimento.EmpresaID);

                        if (consulta != null)
                        {
                            if (manifesto.Evento == 6 && !string.IsNullOrEmpty(retornoAPI.IdEvento))
                            {
                                consulta.Situacao = 6;
                            }
                        }
                        else
                        {
                            consulta = new Manifesto();

                            consulta.Inclusao = DateTime.Now;
                            consulta.Edicao = DateTime.Now;
                            consulta.GUID = Guid.NewGuid();

                            consulta.EmpresaID = estabelecimento.EmpresaID;
                            consulta.EstabelecimentoID = estabelecimento.ID;
                            consulta.Status = 0;

                            if (manifesto.Evento == 4)
                            {
                                consulta.Situacao = 2;
                            }
                            else
                            {
                                consulta.Situacao = 1;
                            }

                            consulta.Chave = item.Chave;
                            consulta.Autorizacao = item.DataAutorizacao;
                            consulta.UltimoNSU = item.UltimoNSU;
                            consulta.CNPJCPF = item.CNPJCPF;
                            consulta.xNome = item.Nome;
                            consulta.IE = item.IE;
                            consulta.vNF = item.Valor;
                            consulta.Protocolo = item.Protocolo;
                            consulta.NFeNumero = Convert.ToInt64(item.Numero);
                            consulta.NFeSerie = item.Serie;
                            if (!string.IsNullOrEmpty(item.Arquivo))
                            {
                                consulta.Arquivo = item.Arquivo;
                            }

                            context.Manifesto.Add(consulta);
                        }
                    }
                }

                // Log rows here keep only the NSU, reply date, reason and status fields; key,
                // protocol, XML and schema are not copied as they are in the query flow.
                if (retornoAPI.ManifestoLogs != null)
                {
                    foreach (DFeManifestoViewModel item in retornoAPI.ManifestoLogs)
                    {
                        ManifestoLog log = new ManifestoLog();

                        log.Inclusao = DateTime.Now;
                        log.Edicao = DateTime.Now;
                        log.Status = 0;
                        log.GUID = Guid.NewGuid();

                        log.EmpresaID = estabelecimento.EmpresaID;
                        log.EstabelecimentoID = estabelecimento.ID;
                        log.Ambiente = (Int16)item.Ambiente;
                        log.ultNSU = item.UltimoNSU;
                        log.maxNSU = item.MaxNSU;
                        log.dhResp = item.dhResp;
                        log.xMotivo = item.XMotivo;
                        log.cStat = (Int16)item.CStatus;
                        if (!string.IsNullOrEmpty(item.Arquivo))
                        {
                            log.Arquivo = item.Arquivo;
                        }
                        context.ManifestoLog.Add(log);
                    }
                }
                else
                {

                    // With no log lines the record is marked Situacao 5 with the API message as
                    // Rejeicao. Status 573 turns that into Situacao 2 with an empty Rejeicao. The
                    // protocol handling below runs afterwards and can overwrite both.
                    ManifestoLog log = new ManifestoLog();

                    log.Inclusao = DateTime.Now;
                    log.Edicao = DateTime.Now;
                    log.Status = 0;
                    log.GUID = Guid.NewGuid();

                    log.EmpresaID = estabelecimento.EmpresaID;
                    log.EstabelecimentoID = estabelecimento.ID;
                    log.Ambiente = 0;
                    log.ultNSU = 0;
                    log.maxNSU = 0;
                    log.dhResp = DateTime.Now;
                    log.xMotivo = retornoAPI.Message;
                    if (!string.IsNullOrEmpty(retornoAPI.Arquivo))
                    {
                        log.Arquivo = retornoAPI.Arquivo;
                    }
                    log.cStat = 0;

                    manifesto.Situacao = 5;
                    manifesto.Rejeicao = retornoAPI.Message;

                    //Caso a nota tenha sido manifestado.
                    if (retornoAPI.Status == 573 && manifesto.Situacao == 5)
                    {
                        manifesto.Edicao = DateTime.Now;
                        manifesto.Situacao = 2;
                        manifesto.Rejeicao = "";
                    }

                    context.ManifestoLog.Add(log);
                }

                // A returned protocol sets Manifestada to the reply's DataAutorizacao and Situacao
                // to 2, and the XML checks may then change it. Example: Evento 4, a non-empty
                // IdEvento and XML without "nfeProc" end at Situacao 2 with the message as
                // Rejeicao; the same XML without an IdEvento ends at 1.
                if (!string.IsNullOrEmpty(retornoAPI.Protocolo))
                {
                    manifesto.Protocolo = retornoAPI.Protocolo;
                    manifesto.Manifestada = retornoAPI.DataAutorizacao;
                    manifesto.Situacao = 2;
                    if (!string.IsNullOrEmpty(retornoAPI.Arquivo))
                    {
                        manifesto.Arquivo = retornoAPI.Arquivo;
                    }
                    if (!string.IsNullOrEmpty(retornoAPI.XML))
                    {
                        // XML containing "nfeProc" sets Situacao 3 and stamps Baixada, matching
                        // the period query on Baixada.
                        if (retornoAPI.XML.Contains("nfeProc"))
                        {
                            manifesto.XMLDocumentoAutorizado = retornoAPI.XML;
                            manifesto.Baixada = DateTime.Now;
                            manifesto.Situacao = 3;
                        }
                        else
                        {
                            if (manifesto.Evento == 6 && !string.IsNullOrEmpty(retornoAPI.IdEvento))
                            {
                                manifesto.Rejeicao = retornoAPI.Message;
                                manifesto.Situacao = 2;
                            }

                            else
                            {
                                if (manifesto.Evento == 4 && !string.IsNullOrEmpty(retornoAPI.IdEvento))
                                {
                                    manifesto.Rejeicao = retornoAPI.Message;
                                    manifesto.Situacao = 2;
                                }
                                else
                                {
                                    manifesto.Situacao = 1;
                                }
                            }

                            // Both branches without "nfeProc" store the XML, whatever Situacao
                            // they chose.
                            manifesto.XMLDocumentoAutorizado = retornoAPI.XML;
                        }
                    }
                }
                else
                {
                    // Without a protocol, status 573 sets Situacao 2 only while the record is
                    // within ten days of authorisation. Authorised on day 1 at 09:00 qualifies
                    // until day 11 at 09:00; after that the Situacao set earlier stays.
                    if (retornoAPI.Status == 573)
                    {
                        if (manifesto.Autorizacao.AddDays(10) >= DateTime.Now)
                        {
                            manifesto.Edicao = DateTime.Now;
                            manifesto.Situacao = 2;
                            manifesto.Rejeicao = "";
                        }
                    }
                    else if (retornoAPI.Status == 650)
                    {
                        // Status 650 sets Situacao 5 with the reply's message as Rejeicao; any
                        // other status keeps the Situacao set above.
                        manifesto.Edicao = DateTime.Now;
                        manifesto.Situacao = 5;
                        manifesto.Rejeicao = retornoAPI.Message;
                    }
                }

                // All updates to the record and every new row from this reply are written together
                // here.
                context.SaveChangesBasic();

                if (!retornoAPI.Success)
                {
                    retorno.Message = retornoAPI.Message;
                }

                // Success is true whenever the flow gets this far; Message is set only when the
                // API reported failure and is otherwise left unset.
                retorno.Success = true;

            }
            catch (Exception e)
            {
                retorno.Message = InnerException.Exception(e, true);
            }

            return retorno;
        }
        #endregion
    }
}
