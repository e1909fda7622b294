/*
 * Cancels an open sale or service order inside a single database transaction. It first runs guard
 * checks, which are state, permission, linked service request and authorized fiscal document, and
 * any failure throws before any change is made. It then deletes the order's budget links, marks
 * the order and its stock entries cancelled, and appends a log entry. Depending on company
 * settings, it also removes the linked CRM tasks and adds a PDV audit record. Everything is saved
 * with one SaveChangesBasic call and committed, and any failure is rethrown with a message built
 * from the original exception.
 */
using ViewModels.dbo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq;
using Models.Seguranca;
using Models.Fiscal;
using ViewModels.Fiscal;
using System.Transactions;
using Models.dbo;
using Repository.Seguranca;

namespace Repository.Movimentacao
{
    public partial class MovimentoRepository : GenericRepository<Models.Movimentacao.Movimento>
    {
        public void VendaCancelar(Models.Movimentacao.Movimento movimento, Models.Seguranca.Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            // All edits below are only staged in the context until the final save, so the commit
            // happens only after every check and change succeeds; an exception skips Commit and
            // the transaction is disposed uncommitted.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Shares the same context so its permission lookup runs inside this
                    // transaction.
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // Verificar se a movimentação é venda ou ordem de serviço
                    if (movimento.Modalidade == 1)
                    {
                        // Only Situacao 0 may be cancelled; any other value throws for service
                        // orders (Modalidade 1).
                        if (movimento.Situacao != 0)
                            throw new Exception("Só pode cancelar uma ordem de serviço, caso esteja aberta");

                        // When configuracoes.Sincronizador is true the permission check is skipped
                        // entirely; otherwise the user's permission group must be authorized for
                        // the service-order cancel route.
                        if (!configuracoes.Sincronizador && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/OrdemServico/Cancelar", ""))
                            throw new Exception("Usuário sem permissão para cancelar a ordem de serviço");
                    }
                    else
                    {
                        // Every Modalidade other than 1 is treated as a sale and gets the same
                        // Situacao 0 rule.
                        if (movimento.Situacao != 0)
                            throw new Exception("Só pode cancelar uma venda, caso esteja aberta");

                        // Same bypass as above, but checked against the sale cancel route.
                        if (!configuracoes.Sincronizador && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Venda/Cancelar", ""))
                            throw new Exception("Usuário sem permissão para cancelar a venda");
                    }

                    // Orders created from a service request (PedidoID set) are rejected regardless
                    // of the earlier checks.
                    if (movimento.PedidoID != null)
                        throw new Exception("Esse movimento se refere a um atendimento, por isso não é permitido cancelar por aqui!");

                    ItemRepository itemRepository = new ItemRepository(context);
                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);

                    // Counts down from the last index so that, if a removal shrinks the navigation
                    // collection, entries not yet visited keep their positions.
                    for (int i = movimento.MovimentoOrcamento.Count - 1; i >= 0; i--)
                        context.MovimentoOrcamento.Remove(movimento.MovimentoOrcamento.ElementAt(i));

                    // The fiscal-document guard, like the permission guard, runs only when not
                    // synchronizing.
                    if (!configuracoes.Sincronizador)
                    {
                        // Only the first DocumentoMovimento found for this order is inspected.
                        DocumentoMovimento documentoMovimento = context.DocumentoMovimento.FirstOrDefault(f => f.MovimentoID == movimento.ID);

                        // A linked document blocks cancellation only when its Situacao is
                        // Autorizado; documents in other states let cancellation proceed.
                        if (documentoMovimento != null && documentoMovimento.Documento.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Autorizado)
                            throw new Exception("Esse movimento esta relacionado a um documento fiscal autorizado, por isso não é permitido cancelar!");
                    }

                    // Status is set to Cancelado alongside Situacao so both fields mark the order
                    // as cancelled.
                    movimento.Situacao = (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada;
                    movimento.Status = (byte)Enumerador.Movimentacao.EncomendaStatus.Cancelado;
                    // The cancellation date comes from configuracoes.Data, while the log
                    // timestamps below use the machine clock.
                    movimento.Cancelamento = configuracoes.Data;

                    Models.Movimentacao.MovimentoLog movimentoLog = new Models.Movimentacao.MovimentoLog();
                    movimentoLog.GUID = Guid.NewGuid();
                    movimentoLog.Inclusao = DateTime.Now;
                    movimentoLog.Edicao = DateTime.Now;
                    movimentoLog.MovimentoID = movimento.ID;
                    // PessoaID is nullable; a user without it makes .Value throw, which aborts the
                    // whole cancellation.
                    movimentoLog.PessoaID = usuario.PessoaID.Value;
                    movimentoLog.Descricao = "Cancelado";
                    movimento.MovimentoLog.Add(movimentoLog);

                    // Every stock entry of this order gets Situacao Cancelado, so the stock it moved
                    // stops counting once the changes are saved.
                    foreach (Models.Movimentacao.Estoque estoque in context.Estoque.Where(x => x.MovimentoID == movimento.ID))
                    {
                        estoque.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Cancelado;
                    }

                    Configuracao.PainelControleRepository painelControleRepository = new Configuracao.PainelControleRepository(context);
                    // Settings are per company; a missing panel or movement panel skips the CRM
                    // cleanup.
                    Models.Configuracao.PainelControle painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);
                    if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.OrdemServicoIntegrarCRM)
                    {
                        // In per-order mode, a single CRM task is keyed by the order ID; in the
                        // other mode, one task per service item is keyed by that item's ID.
                        if (painelControle.PainelControleMovimentacao.OrdemServicoKanbanProcesso == (byte)Enumerador.Configuracao.OrdemServicoKanbanProcesso.PorOrdemServico)
                        {
                            // Matches on company, configured workflow and IntegracaoID; if no task
                            // is found, nothing happens.
                            Models.Crm.Tarefa tarefa = context.Tarefa.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.FluxoTrabalhoID == painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID && x.IntegracaoID == movimento.ID);
                            if (tarefa != null)
                                context.Tarefa.Remove(tarefa);
                        }
                        else
                        {
                            // Only items whose Item.Tipo is Servico can have tasks, so products
                            // are skipped.
                            foreach (Models.Movimentacao.MovimentoItem servico in movimento.MovimentoItem.Where(x => x.Item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Servico))
                            {
                                Models.Crm.Tarefa tarefa = context.Tarefa.FirstOrDefault(x => x.EmpresaID == usuario.EmpresaID && x.FluxoTrabalhoID == painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID && x.IntegracaoID == servico.ID);
                                if (tarefa != null)
                                    context.Tarefa.Remove(tarefa);
                            }
                        }
                    }

                    if (configuracoes.CriarAuditoriaPDV)
                    {
                        AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                        // Audit type 4 with a JSON-like payload using single quotes; every field
                        // has an empty "anterior" and the current value as "atual".
                        var Auditoria = auditoriaRepository.CriarAuditoriaPDV((byte)4,
                                                                                    "Movimento", "Movimentacao/Movimento", "Movimentacao/Movimento", movimento.ID.ToString(),
                                                                                    "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + movimento.Emissao.ToString("dd/MM/yyyy HH:mm:ss") + "'}," +
                                                                                    "{'campo': 'Total', 'anterior': '', 'atual': '" + movimento.Total.ToString("N") + "'}," +
                                                                                    "{'campo': 'Modalidade', 'anterior': '', 'atual': '" + movimento.ModalidadeNome + "'}," +
                                                                                    "{'campo': 'Motivo', 'anterior': '', 'atual': '" + movimento.Motivo + "'}," +
                                                                                    "{'campo': 'Participante', 'anterior': '', 'atual': '" + movimento.Pessoa.Nome + "'}]",
                                                                                    usuario, configuracoes);
                        // Added to the same context so the audit record is saved and committed
                        // together with the cancellation.
                        context.Auditoria.Add(Auditoria);
                    }

                    // One save persists the removals, status changes, log entry and audit at once,
                    // before the commit.
                    context.SaveChangesBasic();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure, including the guard exceptions above, is rethrown as a plain
                    // Exception whose message is produced by
                    // Infra.Resource.InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
