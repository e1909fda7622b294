/*
 * Builds, saves and cancels commission closings, and computes what each collaborator is owed for a
 * period. Calcular reads sales, service orders tied to CRM tasks, or receivable accounts, and
 * returns one view model per person with their items, amounts and base totals. Salvar stores a
 * closing from that data inside a database transaction. When payables are requested, it also
 * creates one payable account per person and marks the source commissions as closed. Cancelar
 * undoes a closing by cancelling those payables and reopening the source commissions. Both write
 * methods check the user's company on every looked-up record and check route permissions through
 * the authorization repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Infra.Resource;
using Repository.Configuracao;
using Model = Models.Financeiro.ComissaoFechamentoPessoa;
using Repository.Financeiro;
using Models.Financeiro;
using ViewModels.Financeiro;
using Repository.Seguranca;
using Models.Seguranca;
using Models.Movimentacao;
using Repository.Movimentacao;
using Models.dbo;
using ViewModels.Cadastro;
using Models;
using Models.Crm;
using Repository.Crm;
using Models.Configuracao;
using Enumerador.Financeiro;
using Enumerador.Financeiro.Comissao;
using Enumerador.Movimentacao;

namespace Repository.Financeiro
{
    /// <summary>
    /// Every method works through the shared context inherited from the generic repository. The
    /// helper repositories created inside the methods are given that same context, so all their
    /// reads and writes join the transaction opened by Salvar or Cancelar.
    /// </summary>
    public class ComissaoFechamentoRepository : GenericRepository<Models.Financeiro.ComissaoFechamento>
    {
        public ComissaoFechamentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Saves a closing, new or existing, and its per-person and per-item children. With
        /// GerarFinanceiro set, it also creates the payables and closes the source commissions. The
        /// steps run in one transaction, and the intermediate SaveChanges calls stay uncommitted
        /// until the Commit at the end. Any exception from validation, authorization or saving is
        /// rethrown as a new Exception before Commit is reached. Disposing an uncommitted
        /// transaction then rolls back everything written so far, including payables already saved
        /// for earlier people.
        /// </summary>
        public void Salvar(Models.Financeiro.ComissaoFechamento comissao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // An empty person list is rejected before anything else is touched.
                    if (!comissao.ComissaoFechamentoPessoa.Any())
                    {
                        throw new Exception("É obrigatório no minimo um colaborador");
                    }

                    // Without payables, each person's total is the sum of their item totals. Every
                    // commission on each referenced sale is set to EmFechamento so it reads as
                    // part of a closing that is still in progress. A sale outside the user's
                    // company is not found and is skipped.
                    if (!comissao.GerarFinanceiro)
                    {
                        foreach (var item in comissao.ComissaoFechamentoPessoa)
                        {
                            item.Total = item.ComissaoFechamentoPessoaItem.Sum(s => s.Total);
                            foreach (var comissaoItem in item.ComissaoFechamentoPessoaItem)
                            {
                                if (comissaoItem.MovimentoID != null)
                                {
                                    var movimento = context.Movimento.Where(f => f.ID == comissaoItem.MovimentoID.Value && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                    if (movimento != null)
                                    {
                                        foreach (var movimentoComissao in movimento.MovimentoComissao)
                                        {
                                            movimentoComissao.Situacao = (byte)MovimentoComissaoSituacao.EmFechamento;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // This branch creates payables. The plan of accounts is required, and a
                    // PlanoContaID of 0 counts as not chosen.
                    if (comissao.GerarFinanceiro == true)
                    {

                        if (comissao.PlanoContaID == 0)
                        {
                            throw new Exception("Plano de Conta Obrigatório");
                        }

                        PlanoContaRepository planoContaRepository = new PlanoContaRepository(context);
                        PlanoConta planoConta = planoContaRepository.ObterPorId(comissao.PlanoContaID);

                        if (planoConta == null || planoConta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Plano de Conta não encontrado");
                        }

                        // The cost center name is resolved once, outside the loop, and then copied
                        // onto each payable. It stays empty when no cost center is chosen.
                        string nomeCentroResultado = "";

                        if (comissao.CentroResultadoID != null)
                        {
                            CentroResultadoRepository centroResultadoRepository = new CentroResultadoRepository(context);
                            CentroResultado centroResultado = centroResultadoRepository.ObterPorId(comissao.CentroResultadoID.Value);

                            if (centroResultado == null || centroResultado.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Centro de Resultado não encontrado");
                            }
                            nomeCentroResultado = centroResultado.Nome;
                        }

                        Repository.dbo.PessoaRepository pessoaRepository = new Repository.dbo.PessoaRepository(context);
                        // Each person gets exactly one payable for their whole Valor. Each lookup
                        // is checked against the user's company, and any mismatch aborts the whole
                        // save.
                        foreach (var item in comissao.ComissaoFechamentoPessoa)
                        {

                            Models.dbo.Pessoa pessoa = pessoaRepository.ObterPorId(item.PessoaID);
                            if (pessoa == null || pessoa.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Colaborador não encontrado");
                            }

                            Models.Financeiro.Conta conta = new Models.Financeiro.Conta();
                            conta.EmpresaID = usuario.EmpresaID;
                            conta.EstabelecimentoID = usuario.EstabelecimentoID;
                            conta.Tipo = (byte)ContaTipo.ContaPagar;
                            conta.PessoaID = item.PessoaID;
                            conta.PessoaNome = pessoa.Nome;
                            conta.PlanoContaID = planoConta.ID;
                            conta.PlanoContaNome = planoConta.Nome;
                            if (comissao.CentroResultadoID != null)
                            {
                                conta.CentroResultadoID = comissao.CentroResultadoID.Value;
                                conta.CentroResultadoNome = nomeCentroResultado;
                            }
                            // The issue date is the earlier of now and the due date. For example,
                            // a due date three days ago gives an issue date equal to that due
                            // date, and a due date next month gives today.
                            conta.Emissao = DateTime.Now > comissao.Vencimento ? comissao.Vencimento : DateTime.Now;
                            conta.Vencimento = comissao.Vencimento;
                            conta.Valor = item.Valor;
                            conta.Total = item.Valor;
                            conta.TotalConta = item.Valor;
                            conta.Situacao = (byte)ContaSituacao.Aberto;
                            conta.Parcela = 1;
                            conta.Parcelas = 1;

                            // A single allocation line carries the full payable total to the plan
                            // of accounts, and to the cost center when one is set.
                            ContaRateio rateioPlanoContaNovo = new ContaRateio();
                            rateioPlanoContaNovo.EstabelecimentoID = conta.EstabelecimentoID;
                            rateioPlanoContaNovo.PlanoContaID = conta.PlanoContaID.Value;
                            rateioPlanoContaNovo.Valor = conta.Total;
                            if (conta.CentroResultadoID != null)
                            {
                                rateioPlanoContaNovo.CentroResultadoID = conta.CentroResultadoID.Value;
                            }
                            conta.ContaRateio.Add(rateioPlanoContaNovo);


                            ContaRepository contaRepository = new ContaRepository(context);

                            // Account-based items point at the receivable that earned the
                            // commission. Its commission rows are marked Fechada so a later
                            // Calcular in Conta mode no longer picks them up, because that mode
                            // reads only rows still EmAberto.
                            foreach (var comissaoItem in item.ComissaoFechamentoPessoaItem.Where(x => x.ContaID != null))
                            {
                                Models.Financeiro.Conta contaAPagar = contaRepository.ObterPorId(comissaoItem.ContaID.Value);
                                if (contaAPagar != null && contaAPagar.EmpresaID == usuario.EmpresaID)
                                {
                                    foreach (var contaComissao in contaAPagar.ContaComissao)
                                    {
                                        contaComissao.Situacao = (byte)ContaComissaoSituacao.Fechada;
                                    }
                                }
                            }

                            context.Conta.Add(conta);
                            // The save happens per person because the new payable's ID is needed
                            // right away. That ID is stored on the person row, which is what
                            // Cancelar later uses to find the payable.
                            context.SaveChanges(usuario);

                            item.ContaID = conta.ID;
                        }
                    }

                    // Totals are recomputed for every person, so the payables branch, which
                    // skipped the earlier summing, also stores item sums.
                    foreach (var item in comissao.ComissaoFechamentoPessoa)
                    {
                        item.Total = item.ComissaoFechamentoPessoaItem.Sum(s => s.Total);
                    }

                    // An ID of 0 means a new closing and needs the Novo permission. Any other ID
                    // is an edit and needs the Editar permission.
                    if (comissao.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ComissaoFechamento/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // With payables, the closing is stored as Pagas. Otherwise the incoming
                        // Situacao is kept.
                        if (comissao.GerarFinanceiro)
                        {
                            comissao.Situacao = (byte)ComissaoFechamentoSituacaoFinanceiro.Pagas;
                        }
                        comissao.EmpresaID = usuario.EmpresaID;
                        comissao.EstabelecimentoID = usuario.EstabelecimentoID;
                        // Company and establishment come from the user rather than from the input,
                        // and the insert is handed to the inherited Novo.
                        Novo(comissao, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ComissaoFechamento/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The stored closing must exist and belong to the user's company. Only
                        // Tipo, Situacao, Por, Inicio and Fim are copied onto it; other header
                        // fields on the incoming object are not written to the stored entity.
                        var entity = ObterPorId(comissao.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Fechamento de comissão não encontrado");
                        }
                        entity.Tipo = comissao.Tipo;
                        entity.Situacao = comissao.GerarFinanceiro ? (byte)ComissaoFechamentoSituacaoFinanceiro.Pagas : comissao.Situacao;

                        entity.Por = comissao.Por;
                        entity.Inicio = comissao.Inicio;
                        entity.Fim = comissao.Fim;

                        // Stored person rows whose ID is missing from the incoming list are
                        // deleted. The loop walks from the end so that, if a removal also drops
                        // the row from the navigation collection, the positions still to be
                        // visited do not shift.
                        for (int i = entity.ComissaoFechamentoPessoa.Count - 1; i >= 0; i--)
                        {
                            if (comissao.ComissaoFechamentoPessoa.All(x => x.ID != entity.ComissaoFechamentoPessoa.ElementAt(i).ID))
                            {
                                context.ComissaoFechamentoPessoa.Remove(entity.ComissaoFechamentoPessoa.ElementAt(i));
                            }
                        }

                        foreach (var item in comissao.ComissaoFechamentoPessoa)
                        {
                            // An incoming ID of 0 creates a new person row. A nonzero ID that
                            // matches no stored child yields null, and that entry is skipped
                            // without error.
                            var comissaoPessoa = item.ID == 0 ? new Model() : entity.ComissaoFechamentoPessoa.FirstOrDefault(x => x.ID == item.ID);

                            if (comissaoPessoa != null)
                            {
                                comissaoPessoa.ComissaoFechamentoID = entity.ID;
                                comissaoPessoa.PessoaID = item.PessoaID;
                                comissaoPessoa.ContaID = item.ContaID;
                                comissaoPessoa.Valor = item.Valor;
                                comissaoPessoa.Total = item.Total;


                                // The same rule is applied one level down: stored items not
                                // present in the incoming person's item list are deleted, then
                                // matching items are updated and items with ID 0 are created.
                                for (int i = comissaoPessoa.ComissaoFechamentoPessoaItem.Count - 1; i >= 0; i--)
                                {
                                    if (item.ComissaoFechamentoPessoaItem.All(x => x.ID != comissaoPessoa.ComissaoFechamentoPessoaItem.ElementAt(i).ID))
                                    {
                                        context.ComissaoFechamentoPessoaItem.Remove(comissaoPessoa.ComissaoFechamentoPessoaItem.ElementAt(i));
                                    }
                                }
                                foreach (var itemChildren in item.ComissaoFechamentoPessoaItem)
                                {
                                    ComissaoFechamentoPessoaItem comissaoPessoaItem = itemChildren.ID == 0 ? new ComissaoFechamentoPessoaItem() : comissaoPessoa.ComissaoFechamentoPessoaItem.FirstOrDefault(x => x.ID == itemChildren.ID);

                                    if (comissaoPessoaItem != null)
                                    {
                                        // For a person row created in this call, comissaoPessoa.ID
                                        // is still 0 here. The actual link comes from adding the
                                        // item to that person's collection and the person to the
                                        // entity.
                                        comissaoPessoaItem.ComissaoFechamentoPessoaID = comissaoPessoa.ID;

                                        comissaoPessoaItem.ProcessoID = itemChildren.ProcessoID;
                                        comissaoPessoaItem.ContaID = itemChildren.ContaID;
                                        comissaoPessoaItem.MovimentoID = itemChildren.MovimentoID;

                                        comissaoPessoaItem.Valor = itemChildren.Valor;
                                        comissaoPessoaItem.Total = itemChildren.Total;
                                        comissaoPessoaItem.Quantidade = itemChildren.Quantidade;
                                        if (itemChildren.ID == 0)
                                        {
                                            comissaoPessoa.ComissaoFechamentoPessoaItem.Add(comissaoPessoaItem);
                                        }
                                    }
                                }

                                // New rows are attached only after their fields and children are
                                // filled, so the single SaveChanges below inserts the whole new
                                // subtree.
                                if (item.ID == 0)
                                {
                                    entity.ComissaoFechamentoPessoa.Add(comissaoPessoa);
                                }
                            }
                        }
                        context.SaveChanges(usuario);
                    }


                    // After the closing is stored, each sale commission it references moves to
                    // Fechada. If any is already Fechada, the exception rolls back the whole save,
                    // including the payables created above, which keeps a sale from being paid
                    // twice. Receivable commission rows are set to Fechada here too.
                    if (comissao.GerarFinanceiro == true)
                    {
                        foreach (var item in comissao.ComissaoFechamentoPessoa)
                        {
                            foreach (var comissaoItem in item.ComissaoFechamentoPessoaItem)
                            {
                                if (comissaoItem.MovimentoID != null)
                                {
                                    var movimento = context.Movimento.Where(f => f.ID == comissaoItem.MovimentoID.Value && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                    if (movimento != null)
                                    {
                                        foreach (var movimentoComissao in movimento.MovimentoComissao)
                                        {
                                            if (movimentoComissao.Situacao == (byte)MovimentoComissaoSituacao.Fechada)
                                            {
                                                throw new Exception("Atenção: Fechamento de Comissão já realizado");
                                            }
                                            movimentoComissao.Situacao = (byte)MovimentoComissaoSituacao.Fechada;
                                        }
                                    }
                                }
                                if (comissaoItem.ContaID != null)
                                {
                                    var conta = context.Conta.Where(f => f.ID == comissaoItem.ContaID.Value && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                                    if (conta != null)
                                    {
                                        foreach (var contaComissao in conta.ContaComissao)
                                        {
                                            contaComissao.Situacao = (byte)ContaComissaoSituacao.Fechada;
                                        }
                                    }
                                }
                            }
                        }
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();

                }
                catch (Exception ex)
                {
                    // The original exception is replaced by a new Exception whose message is built
                    // from it by InnerException.Exception. Callers therefore receive a plain
                    // Exception, not the original type.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Reverses a closing that produced payables. Every person row must reference a payable
        /// that belongs to the user's company and has no payment and no authorized payment. The
        /// first person that fails aborts the whole cancellation, and the transaction rolls back.
        /// All status changes are made on the passed-in closing and its navigation properties, then
        /// persisted by a single SaveChanges.
        /// </summary>
        public void Cancelar(Models.Financeiro.ComissaoFechamento comissao, Usuario usuario)
        {

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ComissaoFechamento/Cancelar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    ContaRepository contaRepository = new ContaRepository(context);
                    foreach (var compensacaoPessoa in comissao.ComissaoFechamentoPessoa)
                    {
                        // A person row without ContaID means no payable was generated for it, so a
                        // closing saved without GerarFinanceiro cannot be cancelled here.
                        if (compensacaoPessoa.ContaID == null)
                        {
                            throw new Exception("Nenhuma conta a pagar foi encontrado");
                        }

                        Models.Financeiro.Conta conta = contaRepository.ObterPorId(compensacaoPessoa.ContaID.Value);
                        if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Conta a pagar não encontrado");
                        }

                        // Both a fully paid payable and one with any authorized payment block the
                        // cancellation. For example, PagamentosAutorizados of 1 on an open payable
                        // still throws.
                        if (conta.Situacao == (byte)ContaSituacao.Pago)
                        {
                            throw new Exception("Conta a pagar já se encontra paga, por isso não é permitido cancelar");
                        }

                        if (conta.PagamentosAutorizados > 0)
                        {
                            throw new Exception("Conta a pagar já se encontra pago parcialmente");
                        }

                        conta.Situacao = (byte)ContaSituacao.Cancelado;
                        conta.CanceladoMotivo = "Cancelado pelo o fechamento da comissão";

                        // The source commissions are reopened: receivable rows go back to EmAberto
                        // and sale rows go back to Liberado. These are the states Calcular filters
                        // on, so the same amounts become selectable again.
                        foreach (var item in compensacaoPessoa.ComissaoFechamentoPessoaItem)
                        {
                            if (item.Conta != null)
                            {
                                foreach (var contaComissao in item.Conta.ContaComissao)
                                {
                                    contaComissao.Situacao = (byte)ContaComissaoSituacao.EmAberto;
                                }
                            }
                            if (item.Movimento != null)
                            {
                                foreach (var movimentoComissao in item.Movimento.MovimentoComissao)
                                {
                                    movimentoComissao.Situacao = (byte)MovimentoComissaoSituacao.Liberado;
                                }
                            }
                        }
                    }
                    // The closing's own status is set only after every person has passed the
                    // checks above.
                    comissao.Situacao = (byte)ComissaoFechamentoSituacao.Cancelado;

                    context.SaveChanges(usuario);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public List<PessoaViewModel> Calcular(DateTime inicio, DateTime fim, byte tipo, byte situacao, byte por, Usuario usuario)
        {
            List<PessoaViewModel> pessoaViewModels = new List<PessoaViewModel>();
            MovimentoRepository movimentoRepository = new MovimentoRepository(context);

            if (tipo == (byte)ComissaoFechamentoTipo.Venda || tipo == (byte)ComissaoFechamentoTipo.Todos)
            {

                // The service-order path needs the control panel to have CRM integration turned
                // on, a commission configured for service orders, and a workflow. Each missing
                // setting stops the calculation with its own message.
                if (tipo == (byte)ComissaoFechamentoTipo.Todos && por == (byte)ComissaoFechamentoPor.ServicosProdutivos)
                {
                    PainelControleRepository painelControleRepository = new PainelControleRepository(context);
                    PainelControle painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);

                    if (painelControle == null || painelControle.PainelControleMovimentacao == null)
                    {
                        throw new Exception("Primeiro configure no painel de controle as configurações");
                    }

                    if (!painelControle.PainelControleMovimentacao.OrdemServicoIntegrarCRM)
                    {
                        throw new Exception("A Ordem de Serviço não está integrado com CRM, por gentileza configure no painel de controle");
                    }

                    if (painelControle.PainelControleMovimentacao.OrdemServicoComissaoID == null)
                    {
                        throw new Exception("Configure a comissão no painel de controle, referente a ordem de serviço");
                    }

                    Comissao comissao = context.Comissao.Where(x => x.EmpresaID == usuario.EmpresaID && x.ID == painelControle.PainelControleMovimentacao.OrdemServicoComissaoID.Value).FirstOrDefault();

                    if (comissao == null)
                    {
                        throw new Exception("Configure a comissão no painel de controle, referente a ordem de serviço");
                    }

                    List<Movimento> movimentos = new List<Movimento>();

                    if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.Aberto)
                    {
                        movimentos = movimentoRepository.GetOrdemServicoPeriodoPorEmissao(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID);
                    }
                    else if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.BaixasParciais)
                    {
                        movimentos = movimentoRepository.GetOrdemServicoPeriodoPorEmissaoEncerrado(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID);
                    }

                    // An OrdemServicoKanbanProcesso of 1 means tasks are matched to individual
                    // service lines, so each service line's ID and value are collected. Any other
                    // value means tasks are matched to whole orders.
                    bool ordemServicoKanbanProcesso = painelControle.PainelControleMovimentacao.OrdemServicoKanbanProcesso == 1;

                    List<IntegracaoIds> integracaoIds = new List<IntegracaoIds>();
                    foreach (var movimento in movimentos)
                    {
                        if (ordemServicoKanbanProcesso)
                        {
                            foreach (var movimentoItem in movimento.MovimentoItem.Where(x => x.Item.Tipo == (byte)ItemTipo.Servico))
                            {
                                integracaoIds.Add(new IntegracaoIds() { ID = movimentoItem.ID, Valor = movimentoItem.ValorTotal });
                            }
                        }
                        else
                        {
                            // Without per-item Kanban, the base is the sum of the order's
                            // service lines. For example, an order of 500 with 200 in services
                            // gives a base of 200.
                            integracaoIds.Add(new IntegracaoIds() { ID = movimento.ID, Valor = movimento.MovimentoItem.Where(x => x.Item.Tipo == (byte)ItemTipo.Servico).Sum(x => x.ValorTotal) });
                        }
                    }

                    TarefaRepository tarefaRepository = new TarefaRepository(context);
                    List<long> movimentoIds = integracaoIds.Select(x => x.ID).ToList();
                    // Tasks are loaded by those IDs as their integration ID, so the IDs must be of
                    // the same kind the tasks were created with, either line IDs or order IDs.
                    List<Tarefa> tarefas = tarefaRepository.ObterPorIntegracaoIDs(movimentoIds, usuario.EmpresaID);

                    if (!tarefas.Any())
                    {
                        throw new Exception("Nenhuma tarefa encontrada na integração da Ordem de Serviço com o módulo CRM");
                    }

                    FluxoTrabalho fluxoTrabalho = context.FluxoTrabalho.Where(x => x.EmpresaID == usuario.EmpresaID && x.ID == painelControle.PainelControleMovimentacao.OrdemServicoFluxoTrabalhoID).FirstOrDefault();

                    if (fluxoTrabalho == null)
                    {
                        throw new Exception("A Ordem de Serviço não está integrado com CRM, por gentileza configure no painel de controle o fluxo de trabalho");
                    }

                    // Because indice starts at 0 and increases once per pass, processoProximo is
                    // the element at the same position as processo in the workflow's process list.
                    int indice = 0;
                    foreach (var processo in fluxoTrabalho.FluxoTrabalhoProcesso)
                    {
                        FluxoTrabalhoProcesso processoProximo = fluxoTrabalho.FluxoTrabalhoProcesso.ToList()[indice];

                        // Only processes whose integration type is FINALIZARPROCESSO produce
                        // commission.
                        if (processo.Processo.IntegracaoTipo == (byte)EIntegracaoTipo.FINALIZARPROCESSO)
                        {
                            List<IntegracaoIds> valorProcessos = new List<IntegracaoIds>();
                            foreach (Tarefa tarefa in tarefas)
                            {
                                // Concluded tasks always count. An open task counts only if its
                                // history includes the process at this position and it is no
                                // longer sitting in that process, which means it has moved past
                                // it.
                                if (!tarefa.Concluido)
                                {
                                    if (processoProximo == null)
                                    {
                                        continue;
                                    }

                                    if (!tarefa.TarefaHistorico.Any(x => x.ProcessoID == processoProximo.ProcessoID) || processoProximo.ProcessoID == tarefa.ProcessoID)
                                    {
                                        continue;
                                    }
                                }

                                // A task counts only when its integration ID matches a collected
                                // line or order, and it contributes that line's or order's service
                                // value.
                                IntegracaoIds integracaoId = integracaoIds.FirstOrDefault(x => tarefa.IntegracaoID.HasValue && x.ID == tarefa.IntegracaoID.Value);

                                if (integracaoId != null)
                                {
                                    valorProcessos.Add(new IntegracaoIds() { ID = processo.ProcessoID, Valor = integracaoId.Valor });
                                }
                            }

                            decimal valorBaseCalculo = 0;
                            // A Calculo of 1 makes the base the number of counted tasks. For
                            // example, three tasks give a base of 3, and the table brackets are
                            // then read as counts. Any other value makes the base the sum of their
                            // values.
                            if (comissao.Calculo == 1)
                            {
                                valorBaseCalculo = valorProcessos.Count;
                            }
                            else
                            {
                                valorBaseCalculo = valorProcessos.Sum(x => x.Valor);
                            }

                            decimal valorPorcentagemParcela = 0;
                            // A fixed-value bracket for this process whose De to Ate range
                            // contains the base is tried first. Only if none exists is a
                            // percentage bracket used. For example, a base of 1000 with a 5
                            // percent bracket gives 1000 * 5 / 100 = 50.
                            ComissaoTabela comissaoTabela = comissao.ComissaoTabela.FirstOrDefault(x =>
                                x.Tipo == (byte)Enumerador.Financeiro.TipoValor.Valor &&
                                x.ProcessoID.HasValue &&
                                x.ProcessoID.Value == processo.ProcessoID &&
                                x.De <= valorBaseCalculo &&
                                x.Ate >= valorBaseCalculo &&
                                x.Tipo == (byte)Enumerador.Financeiro.TipoValor.Valor
                            );
                            if (comissaoTabela != null)
                            {
                                valorPorcentagemParcela = comissaoTabela.Valor;
                            }
                            else
                            {
                                comissaoTabela = comissao.ComissaoTabela.FirstOrDefault(x =>
                                    x.ProcessoID.HasValue &&
                                    x.ProcessoID.Value == processo.ProcessoID &&
                                    x.De <= valorBaseCalculo &&
                                    x.Ate >= valorBaseCalculo &&
                                    x.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem
                                );
                                if (comissaoTabela != null)
                                {
                                    valorPorcentagemParcela = valorBaseCalculo * comissaoTabela.Valor / 100;
                                }
                            }

                            // A zero result, from no matching bracket or a zero base, adds no one
                            // for this process.
                            if (valorPorcentagemParcela > 0)
                            {
                                // In COLABORADORFINALIZADOR mode, the whole amount goes to the
                                // single person configured on the process.
                                if (processo.Processo.IntegracaoOrdemServicoTipo == (byte)EIntegracaoOrdemServicoTipo.COLABORADORFINALIZADOR)
                                {
                                    if (processo.Processo.IntegracaoPessoaID == null)
                                    {
                                        throw new Exception("Colaborador não configurado na integração no processo :" + processo.Processo.Nome);
                                    }

                                    pessoaViewModels.Add(new PessoaViewModel()
                                    {
                                        PessoaID = processo.Processo.IntegracaoPessoaID.Value,
                                        Nome = processo.Processo.IntegracaoPessoa.ApelidoOuNome,
                                        Valor = valorPorcentagemParcela
                                    });
                                }
                                else
                                {
                                    if (processo.Processo.IntegracaoEquipe == null)
                                    {
                                        throw new Exception("Equipe não configurado na integração no processo :" + processo.Processo.Nome);
                                    }

                                    // In team mode, the team must have a principal member. The
                                    // principal is only checked for and gets no different share.
                                    if (processo.Processo.IntegracaoEquipe.EquipePessoa.FirstOrDefault(x => x.Principal) == null)
                                    {
                                        throw new Exception("Equipe " + processo.Processo.IntegracaoEquipe.Nome + " sem nenhum principal");
                                    }

                                    // With DividirEntreEquipe, the amount is split evenly. For
                                    // example, 90 across three members gives 30 each. Otherwise
                                    // every member receives the full amount.
                                    if (comissao.Ratear == (byte)Enumerador.Financeiro.Comissao.ComissaoRatear.DividirEntreEquipe)
                                    {
                                        valorPorcentagemParcela = valorPorcentagemParcela / processo.Processo.IntegracaoEquipe.EquipePessoa.Count;
                                    }

                                    foreach (EquipePessoa equipePessoa in processo.Processo.IntegracaoEquipe.EquipePessoa)
                                    {
                                        // These entries are added without merging, so the same
                                        // person can appear once per process, and they carry no
                                        // items.
                                        pessoaViewModels.Add(new PessoaViewModel()
                                        {
                                            PessoaID = equipePessoa.PessoaID,
                                            Nome = equipePessoa.Pessoa.ApelidoOuNome,
                                            Valor = valorPorcentagemParcela
                                        });
                                    }

                                }

                            }
                        }

                        indice++;
                    }
                }
                else if (tipo == (byte)ComissaoFechamentoTipo.Venda)
                {
                    List<Movimento> movimentos = new List<Movimento>();

                    if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.Aberto)
                    {
                        movimentos = movimentoRepository.GetVendaPeriodoPorEmissaoAberto(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID);
                    }
                    else if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.BaixasParciais)
                    {
                        movimentos = movimentoRepository.GetVendaPeriodoPorEmissaoEncerradaComHora(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID);
                    }

                    foreach (var movimento in movimentos)
                    {
                        if (movimento.MovimentoComissao.Any())
                        {
                            // Only commissions that are Liberado, with a positive value and a
                            // positive percentage, are read. Saves and cancels move commissions
                            // out of and back into Liberado, so that status decides what is
                            // selectable.
                            foreach (var comissao in movimento.MovimentoComissao.Where(w => w.Valor > 0 && w.Percentual > 0 && w.Situacao == (byte)MovimentoComissaoSituacao.Liberado))
                            {
                                if (comissao.PessoaID != null)
                                {
                                    // Results are grouped by person: an existing view model is
                                    // reused, or a new one is created and registered below.
                                    PessoaViewModel pessoaViewModel = pessoaViewModels.FirstOrDefault(x => x.PessoaID == comissao.PessoaID.Value);
                                    if (pessoaViewModel == null)
                                    {
                                        pessoaViewModel = new PessoaViewModel();
                                    }

                                    PessoaItemViewModel pessoaItemViewModel = new PessoaItemViewModel();
                                    pessoaItemViewModel.MovimentoID = movimento.ID;

                                    if (comissao.Percentual == 0)
                                    {
                                        comissao.Percentual = (comissao.Valor / movimento.Total) * 100;
                                    }

                                    // The base is rebuilt from value and percentage. For example,
                                    // Valor 15 at Percentual 5 gives 15 * 100 / 5 = 300.
                                    pessoaItemViewModel.Total = comissao.Valor * 100 / comissao.Percentual;
                                    pessoaItemViewModel.Valor = comissao.Valor;
                                    pessoaItemViewModel.Mensagem = ExtratoMovimento(movimento);
                                    pessoaViewModel.PessoaItem.Add(pessoaItemViewModel);
                                    pessoaViewModel.Valor = pessoaViewModel.Valor + comissao.Valor;

                                    // A PessoaID of 0 marks a view model created just now. It is
                                    // filled in and added to the list once, and later commissions
                                    // for the same person reuse it.
                                    if (pessoaViewModel.PessoaID == 0)
                                    {
                                        pessoaViewModel.PessoaID = comissao.PessoaID.Value;
                                        pessoaViewModel.Nome = comissao.Pessoa.Nome;
                                        pessoaViewModels.Add(pessoaViewModel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (tipo == (byte)ComissaoFechamentoTipo.Conta)
            {
                ContaRepository contaRepository = new ContaRepository(context);

                List<Conta> contas = new List<Conta>();

                // Receivables are chosen by due date in the period. Aberto, BaixasParciais and
                // Pagas each select a different payment state, and only this mode accepts Pagas.
                if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.Aberto)
                {
                    contas = contaRepository.GetContaReceberPorPeriodoVencimentoEmAbertoComissionado(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID).ToList();
                }
                else if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.BaixasParciais)
                {
                    contas = contaRepository.GetContaReceberPorPeriodoVencimentoParcialComissionado(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID).ToList();
                }
                else if (situacao == (byte)ComissaoFechamentoSituacaoFinanceiro.Pagas)
                {
                    contas = contaRepository.GetContaReceberPorPeriodoVencimentoPagoComissionado(inicio, fim, usuario.EmpresaID, usuario.EstabelecimentoID).ToList();
                }

                foreach (var conta in contas)
                {
                    // Only commission rows still EmAberto are read. Rows that Salvar set to
                    // Fechada are left out.
                    foreach (var comissao in conta.ContaComissao.Where(x => x.Situacao == (byte)ContaComissaoSituacao.EmAberto))
                    {
                        PessoaViewModel pessoaViewModel = pessoaViewModels.FirstOrDefault(x => x.PessoaID == comissao.ComissionadoID);
                        if (pessoaViewModel == null)
                        {
                            pessoaViewModel = new PessoaViewModel();
                        }

                        PessoaItemViewModel pessoaItemViewModel = new PessoaItemViewModel();
                        pessoaItemViewModel.ContaID = conta.ID;

                        // A Valor-type commission is a fixed amount. Any other type is a
                        // percentage of the receivable's total, so a total of 400 at 10 gives 40.
                        if (comissao.Tipo == (byte)Enumerador.Financeiro.TipoValor.Valor)
                        {
                            pessoaItemViewModel.Valor = comissao.Valor;
                        }
                        else
                        {
                            pessoaItemViewModel.Valor = (conta.Total * comissao.Valor) / 100;
                        }

                        // The item total is the receivable's full amount, used later as the
                        // person's base.
                        pessoaItemViewModel.Total = conta.Total;
                        pessoaItemViewModel.Mensagem = ExtratoConta(conta);
                        pessoaViewModel.PessoaItem.Add(pessoaItemViewModel);
                        pessoaViewModel.Valor = pessoaViewModel.Valor + pessoaItemViewModel.Valor;

                        if (pessoaViewModel.PessoaID == 0)
                        {
                            pessoaViewModel.PessoaID = comissao.ComissionadoID;
                            pessoaViewModel.Nome = comissao.Comissionado.ApelidoOuNome;
                            pessoaViewModels.Add(pessoaViewModel);
                        }
                    }
                }
            }

            // A person's Total is the sum of their items' base amounts, while Valor holds the
            // commission itself. Entries from the service-order path have no items, so their Total
            // comes out as 0.
            foreach (var pessoaViewModel in pessoaViewModels)
            {
                pessoaViewModel.Total = pessoaViewModel.PessoaItem.Sum(s => s.Total);
            }
            return pessoaViewModels.OrderBy(x => x.Nome).ToList();
        }

        /// <summary>
        /// Builds a one-line description of a receivable with its due date, the participant and its
        /// total. Both the date and the number follow the current culture's formats.
        /// </summary>
        public string ExtratoConta(Models.Financeiro.Conta conta)
        {
            return "  Vencimento: " + conta.Vencimento.ToShortDateString() + "   Participante: " + conta.Pessoa.ApelidoOuNome + "   Valor Total: " + conta.Total.ToString("N");
        }

        /// <summary>
        /// Builds a one-line description of a sale with its code, issue date and time in
        /// day/month/year form, the participant, the modality and the total. The total uses the
        /// current culture's number format.
        /// </summary>
        public string ExtratoMovimento(Models.Movimentacao.Movimento movimento)
        {
            return "  Código: " + movimento.Codigo + "  Emissão: " + movimento.Emissao.ToString("dd/MM/yyyy HH:mm") + "   Participante: " + movimento.Pessoa.ApelidoOuNome + "   Modalidade: " + movimento.ModalidadeNome + "   Valor Total: " + movimento.Total.ToString("N");
        }
    }
}
