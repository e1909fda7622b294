/*
 * Sends rows that are still pending in the local database to the remote API and marks each one as
 * sent once the API accepts it. ExportarPendentes runs one pass over every kind of row. Each kind
 * runs on its own context through ExportarEmContexto, and most kinds go through EnviarPendentes,
 * which sends, marks and saves one row at a time. Mobile cash sessions and participants have their
 * own loops. The pass shares form state: the apiTeste and logExterno switches, the tray
 * notification, the console list, and the exportandoAgora and syncActiveParticipante guard flags.
 */
using Models;
using Newtonsoft.Json;
using RestSharp;
using ServiceExport;
using ServiceImport;
using Sincronizador.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Models.Movimentacao;
using Infra;
using Models.Estoque;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using Enumerador.Estoque;
using Enumerador;
using Enumerador.Pdv;
using Enumerador.Financeiro;
using Models.Pdv;
using Models.Seguranca;
using Microsoft.AspNet.Identity;
using Models.dbo;
using ViewModels.Estoque;
using ViewModels.Configuracao;
using Repository.Movimentacao;
using Repository.Financeiro;
using Repository.Fiscal;

namespace Sincronizador
{
    public partial class Principal : Form
    {
        /// <summary>
        /// Sends mobile cash sessions whose SincronizacaoFecharStatus is 0 and that are still
        /// NaoSincronizado, oldest first. It returns the label of the last session it started
        /// sending, or the tabela passed in if none was sent.
        /// </summary>
        internal string ExportaCaixaAbertos(EntitiesContext context,SincronizadorExportar sincronizadorExportar, string tabela)
        {
            // The query keeps the newest QUANTIDADE_EXPORTAR sessions by ID, and ToList ends the
            // database query. The sort by start date and time then runs in memory. For example,
            // with a limit of 10 and 15 matching sessions, the 5 lowest IDs wait for a later pass.
            var caixasAbertos = context
                .Caixa.Where(x => x.SincronizacaoFecharStatus == 0 && x.Dispositivo.Tipo == (byte)Enumerador.Movimentacao.DispositivoTipo.Mobile)
                .OrderByDescending(p => p.ID).Take(Program.QUANTIDADE_EXPORTAR).ToList()
                .OrderBy(x => x.Inicio).ThenBy(x => x.InicioHora);

            foreach (var caixa in caixasAbertos)
            {
                // A session whose PessoaID matches no user (null included) throws and stops the
                // loop. ExportarEmContexto logs it under "Caixa", and the sessions after it in the
                // list are not sent in this pass.
                if (context.Users.FirstOrDefault(x => x.PessoaID != null && x.PessoaID == caixa.PessoaID) == null)
                {
                    throw new Exception("Usuário não encontrado ao fechar o caixa, PessoaID" + caixa.PessoaID);
                }

                if (logExterno)
                    Program.logger.Info("Exportação: Caixa Mobile ID => " + caixa.ID);

                // A console line is added for every listed session, including ones already sent.
                lstConsole.Items.Add("    " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "    Exportação: Caixa ID => " + caixa.ID);

                // Sessions already Sincronizado are only listed and are not sent again.
                if (caixa.SincronizacaoStatus == Enumerador.SincronizacaoStatus.NaoSincronizado)
                {
                    // The label is built from the session's start and only travels back through
                    // the return value.
                    tabela = "Atualizando Caixa Mobile (Inicio: " + caixa.Inicio.ToString("dd/MM/yyyy") + " " + caixa.InicioHora.ToString("hh\\:mm") + ")";
                    notification.BalloonTipText = "Atualizando Caixa...";
                    if (!apiTeste)
                    {
                        var retorno = sincronizadorExportar.Caixa(caixa);
                        // A session counts as sent only when the reply is true and carries a
                        // nonzero id. If the id is 0, the session stays NaoSincronizado and is
                        // sent again next pass. ExportarLancamentosCaixa also skips it, because it
                        // has no SincronizacaoID.
                        if (retorno.retorno)
                        {
                            caixa.SincronizacaoID = retorno.id;
                            if (caixa.SincronizacaoID != 0)
                            {
                                caixa.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            // A refused session is only logged and keeps its pending status.
                            criaLog("Abrindo Caixa: " + retorno.mensagem, true);
                        }
                    }
                }
            }

            return tabela;
        }
        /// <summary>
        /// One sync pass, run by the main timer's tick and by Exportar: the cash sessions first, so
        /// that their withdrawals, supplies and receipts find them sent, then every other kind of
        /// pending row, then the participants. A failure in one kind is logged and the pass goes on.
        /// While it runs, the timers' ticks are skipped.
        /// </summary>
        internal void ExportarPendentes(SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            // Set before the try so that the finally block clears it even if an export throws past
            // its own handler.
            exportandoAgora = true;
            try
            {
                ExportarEmContexto("Caixa", context => ExportaCaixaAbertos(context, sincronizadorExportar, ""));
                ExportarEmContexto("Vendas", context => ExportarVendas(context, sincronizadorExportar, usuarioLogado));
                ExportarEmContexto("Documentos", context => ExportarDocumentos(context, sincronizadorExportar, usuarioLogado));
                ExportarEmContexto("Lançamentos do caixa", context => ExportarLancamentosCaixa(context, sincronizadorExportar, usuarioLogado));
                ExportarEmContexto("Orçamentos", context => ExportarOrcamentos(context, sincronizadorExportar, usuarioLogado));
                ExportarEmContexto("Numeração", context => ExportarNumeracoes(context, sincronizadorExportar, usuarioLogado));
                // Participants are not wrapped by ExportarEmContexto; they open their own context
                // and catch their own errors. The last argument is always false here.
                ExportarParticipantes(sincronizadorExportar, usuarioLogado, false);
            }
            finally
            {
                exportandoAgora = false;
            }
        }

        /// <summary>
        /// Runs one export on a context of its own, so rows a failed save left changed don't ride
        /// along with the next kind's saves; its exception is logged under nome.
        /// </summary>
        private void ExportarEmContexto(string nome, Action<EntitiesContext> exportar)
        {
            try
            {
                // The context is disposed after each kind. Rows loaded by that kind's repositories
                // are tracked by it, which is what lets EnviarPendentes save their marks.
                using (var context = ServiceContext.GetContext())
                    exportar(context);
            }
            catch (Exception ex)
            {
                // The text logged comes from Infra.Resource.InnerException.Exception(ex), prefixed
                // by the kind's name.
                criaLog($"{nome}: {Infra.Resource.InnerException.Exception(ex)}", true);
            }
        }

        /// <summary>
        /// Sends each pending row in turn. A row the API accepts is marked by marcar and saved on
        /// its own, so rows sent before a later failure stay sent; a refused row is logged and stays
        /// pending for the next pass. With apiTeste set nothing is sent.
        /// </summary>
        private void EnviarPendentes<T>(EntitiesContext context, List<T> pendentes, string descricao, Func<T, ObjetoRetornoViewModel> enviar, Action<T, ObjetoRetornoViewModel> marcar)
        {
            // An empty list returns before the notification text changes.
            if (apiTeste || !pendentes.Any())
                return;

            if (logExterno)
                Program.logger.Info($"Exportação: {pendentes.Count} {descricao}");

            notification.BalloonTipText = $"Atualizando {descricao}...";
            foreach (var pendente in pendentes)
            {
                var retorno = enviar(pendente);
                if (retorno.retorno)
                {
                    marcar(pendente, retorno);
                    // Each save also writes every other change the context tracks. If it throws,
                    // the rest of the list is abandoned. The row just accepted stays unmarked
                    // locally and is sent again next pass.
                    context.SaveChanges();
                }
                else
                {
                    // A refused row is neither marked nor saved.
                    criaLog($"{descricao}: {retorno.mensagem}", true);
                }
            }
        }

        /// <summary>
        /// The mark of a sent sale: the server's id when the reply carries one, and the
        /// synchronised status.
        /// </summary>
        private static void MarcaVenda(Models.Movimentacao.Movimento movimento, ObjetoRetornoViewModel retorno)
        {
            // A reply id of 0 keeps the SincronizacaoID set earlier. For example, a reversal reply
            // with id 0 leaves the id from the closed-sale send in place.
            if (retorno.id != 0)
                movimento.SincronizacaoID = retorno.id;
            movimento.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
        }

        /// <summary>
        /// Closed sales, reversed sales and cancelled orders. A reversal or a cancellation re-sends
        /// the sale itself first (the senders do it).
        /// </summary>
        internal void ExportarVendas(EntitiesContext context, SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            var movimentoRepository = new MovimentoRepository(context);
            // The three lists share MarcaVenda and send with the logged user's Id. Each list is
            // fetched only when its EnviarPendentes call is reached, after the previous list's
            // saves.
            EnviarPendentes(context, movimentoRepository.GetVendasEncerradaFaltandoSincronizar(usuarioLogado.EmpresaID), "Venda encerrada",
                movimento => sincronizadorExportar.VendaEncerradas(movimento, usuarioLogado.Id), MarcaVenda);
            EnviarPendentes(context, movimentoRepository.GetVendasEstornadaFaltandoSincronizar(usuarioLogado.EmpresaID), "Venda estornada",
                movimento => sincronizadorExportar.VendaEstornar(movimento, usuarioLogado.Id), MarcaVenda);
            EnviarPendentes(context, movimentoRepository.GetEncomendasCanceladaFaltandoSincronizar(usuarioLogado.EmpresaID), "Encomenda cancelada",
                movimento => sincronizadorExportar.VendaCancelar(movimento, usuarioLogado.Id), MarcaVenda);
        }

        /// <summary>
        /// Authorised and cancelled fiscal documents. Their replies carry no id, so only the status
        /// is set.
        /// </summary>
        internal void ExportarDocumentos(EntitiesContext context, SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            var documentoRepository = new DocumentoRepository(context);
            // One mark serves both lists; the reply is ignored.
            Action<Models.Fiscal.Documento, ObjetoRetornoViewModel> marcar = (documento, retorno) =>
                documento.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
            EnviarPendentes(context, documentoRepository.ObterTodosAutorizadoFaltandoSincronizar(usuarioLogado.EmpresaID), "Documento autorizado",
                documento => sincronizadorExportar.Documento(documento, usuarioLogado.Id), marcar);
            EnviarPendentes(context, documentoRepository.ObterTodosCanceladosFaltandoSincronizar(usuarioLogado.EmpresaID), "Documento cancelado",
                documento => sincronizadorExportar.DocumentoCancelado(documento, usuarioLogado.Id), marcar);
        }

        /// <summary>
        /// Withdrawals, supplies and account receipts of each open cash session the server already
        /// knows (it has a SincronizacaoID, which the withdrawal and supply payloads carry).
        /// </summary>
        internal void ExportarLancamentosCaixa(EntitiesContext context, SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            var caixaRepository = new CaixaRepository(context);
            var transferenciaContaRepository = new TransferenciaContaRepository(context);
            Action<Models.Financeiro.TransferenciaConta, ObjetoRetornoViewModel> marcar = (transferencia, retorno) =>
                transferencia.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;

            // Sessions with a null or 0 SincronizacaoID are skipped until ExportaCaixaAbertos
            // stores the server's id for them.
            foreach (var caixa in caixaRepository.GetCaixasAbertos(usuarioLogado.EmpresaID).Where(x => x.SincronizacaoID != null && x.SincronizacaoID.Value != 0))
            {
                // Copied to a local so the lambdas below capture the server id and not the entity.
                var caixaID = caixa.SincronizacaoID.Value;
                // Withdrawals and supplies are queried by the session's own EmpresaID, while
                // receipts below use the logged user.
                EnviarPendentes(context, transferenciaContaRepository.ObterTodasSangriaPorCaixaFaltandoSincronizar(caixa.ID, caixa.EmpresaID), "Sangria",
                    transferencia => sincronizadorExportar.CaixaSangria(transferencia, caixaID), marcar);
                EnviarPendentes(context, transferenciaContaRepository.ObterTodasSuprimentoPorCaixaFaltandoSincronizar(caixa.ID, caixa.EmpresaID), "Suprimento",
                    transferencia => sincronizadorExportar.CaixaSuprimento(transferencia, caixaID), marcar);
                // Receipts carry the session's GUID as a string instead of the server id. Their
                // mark keeps a nonzero reply id, the same way MarcaVenda does.
                EnviarPendentes(context, caixaRepository.GetLancamentoPorCaixaSemEstaSincronizado(caixa.ID, usuarioLogado), "Lançamento",
                    conta => sincronizadorExportar.CaixaLancamentoRecebimentoConta(conta, caixa.GUID.ToString(), usuarioLogado.Id), (conta, retorno) =>
                    {
                        if (retorno.id != 0)
                            conta.SincronizacaoID = retorno.id;
                        conta.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
                    });
            }
        }

        /// <summary>
        /// Sends every quote not yet synced for the logged user's company. The server id is kept
        /// only when the reply's id is nonzero, and the status is set either way.
        /// </summary>
        internal void ExportarOrcamentos(EntitiesContext context, SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            EnviarPendentes(context, new OrcamentoRepository(context).ObterTodosNaoSincronizado(usuarioLogado.EmpresaID), "Orçamento",
                orcamento => sincronizadorExportar.Orcamento(orcamento, usuarioLogado.Id), (orcamento, retorno) =>
                {
                    if (retorno.id != 0)
                        orcamento.SincronizacaoID = retorno.id;
                    orcamento.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
                });
        }

        /// <summary>
        /// The document numbers an establishment or a till moved on (SalvarEstabelecimentoConfiguracao
        /// and SalvarFrenteCaixaConfiguracao flag them Sincronizar); the flag is cleared once sent.
        /// </summary>
        internal void ExportarNumeracoes(EntitiesContext context, SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado)
        {
            // The flagged configurations are loaded with ToList before sending, so the list is
            // fixed for this pass. Only the GUID and Numero are sent. Clearing Sincronizar is what
            // keeps the row out of the next pass.
            EnviarPendentes(context, context.EstabelecimentoConfiguracao.Where(x => x.Sincronizar && x.Estabelecimento.EmpresaID == usuarioLogado.EmpresaID).ToList(), "Numeração do estabelecimento",
                configuracao => sincronizadorExportar.EstabelecimentoConfiguracao(configuracao.GUID.ToString(), configuracao.Numero, usuarioLogado.Id),
                (configuracao, retorno) => configuracao.Sincronizar = false);
            EnviarPendentes(context, context.FrenteCaixaConfiguracao.Where(x => x.Sincronizar && x.FrenteCaixa.EmpresaID == usuarioLogado.EmpresaID).ToList(), "Numeração da frente de caixa",
                configuracao => sincronizadorExportar.FrenteCaixaConfiguracao(configuracao.GUID.ToString(), configuracao.Numero, usuarioLogado.Id),
                (configuracao, retorno) => configuracao.Sincronizar = false);
        }

        /// <summary>
        /// Logs one line per id, each prefixed by mensagem, and only when Program.ShowLog is set.
        /// An empty list logs nothing.
        /// </summary>
        private void IdentificaErros(string mensagem, List<long> dados)
        {
            if (Program.ShowLog)
            {
                foreach (var dado in dados)
                {
                    criaLog($"{mensagem} {dado}", true);
                }
            }
        }
        /// <summary>
        /// Sends up to 20 participants flagged Sincronizar for the logged user's company, one every
        /// two seconds. syncActiveParticipante makes a call that overlaps a running one return at
        /// once.
        /// </summary>
        internal void ExportarParticipantes(SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado, bool exportarComErro)
        {
            try
            {
                // Returns before touching the flag, so the run in progress keeps ownership of it.
                if (syncActiveParticipante)
                    return;
                // This context comes from the EntitiesContext constructor rather than
                // ServiceContext.GetContext.
                using (var context = new EntitiesContext())
                {
                    syncActiveParticipante = true;
                    // No ordering is applied; flagged participants beyond the 20 taken are left
                    // for later calls.
                    var participantes = context.Pessoa.Where(x=> x.EmpresaID == usuarioLogado.EmpresaID && x.Sincronizar == true).Take(20).ToList();
                    if (participantes.Any())
                    {
                        criaLog($"Exportando {participantes.Count} participantes", Enumerador.Pdv.SincronizadorLogSituacao.Inicio);
                        int i = 0;
                        foreach (var participante in participantes.ToList())
                        {
                            notification.BalloonTipText = "Atualizando Participantes...";
                            if (logExterno)
                                Program.logger.Info("Exportação: Participante => " + participante.Nome);
                            if (!apiTeste)
                            {
                                // Blocks the calling thread for two seconds before each send. A
                                // full batch of 20 waits at least 40 seconds.
                                Thread.Sleep(2000);
                                var retorno = sincronizadorExportar.Participante(participante, usuarioLogado.Id);
                                if (retorno.retorno)
                                {
                                    participante.Sincronizar = false;
                                    // The counter is shown before it is incremented. With 20
                                    // fetched, the first success reads "Participante 0 de 19" and
                                    // the last reads "Participante 19 de 19".
                                    notification.Text = $"Participante {i} de {participantes.Count-1}";
                                    i++;
                                }
                                else
                                {
                                    // A refused participant keeps Sincronizar, so it is retried
                                    // next time, and is also marked SincronizacaoExportar.
                                    participante.SincronizacaoExportar = true;
                                    criaLog($"Participante: {retorno.mensagem}", true);
                                }

                                // Saved after every send, whether it was accepted or refused.
                                context.SaveChanges();
                            }
                        }

                        criaLog("Exportado participantes", Enumerador.Pdv.SincronizadorLogSituacao.Inicio);
                        notification.Text = $"Exportado participantes {DateTime.Now.ToLongDateString()}";
                        // The flag is cleared on both branches and in the catch block, so a
                        // finished or failed run never blocks later calls.
                        syncActiveParticipante = false;
                    }
                    else
                    {
                        syncActiveParticipante = false;
                        notification.Text = $"0 participantes {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception's own message is logged here, not its inner exceptions.
                criaLog($"Ocorreu problemas na exportacao de participantes, erro: {ex.Message}", true);
                syncActiveParticipante = false;
            }
        }
    }
}
