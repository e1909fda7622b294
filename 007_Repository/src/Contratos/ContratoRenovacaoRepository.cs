/*
 * Renews a batch of contracts in one database transaction. For each listed contract it checks
 * ownership by the user's company, copies the contract's header onto a scratch Contrato, picks a
 * first due date and builds one monthly instalment per requested parcel at the new monthly value.
 * It then hands these to DadosSecundariosRenovacao, which appends them to the existing contract
 * and creates a receivable account for the unbilled ones. The contract then moves to the company's
 * renewal situation, its history and totals are updated, and changes are saved. After the loop the
 * renewal record and its items are stored and the transaction committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Models.Contratos;
using Models.Financeiro;
using Models;
using Models.Seguranca;
using Repository.Financeiro;
using Repository.Seguranca;
using Library;

namespace Repository.Contratos
{
    public class ContratoRenovacaoRepository : GenericRepository<Models.Contratos.ContratoRenovacao>
    {
        public ContratoRenovacaoRepository(Models.EntitiesContext context) : base(context)
        {
        }

        public void Salvar(ContratoRenovacao contratos, Usuario usuario)
        {

            // SaveChanges runs once per contract inside this transaction; since Commit comes only
            // after the renewal record is stored, any failure rolls back every contract renewed so
            // far.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    ContratoRepository contratoRepository = new ContratoRepository(context);
                    ContratoRenovacaoRepository contratosRepository = new ContratoRenovacaoRepository(context);
                    ContaRepository contaRepository = new ContaRepository(context);

                    AutorizacaoRepository autorizao = new AutorizacaoRepository(context);
                    if (!autorizao.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoRenovacao/Editar"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }// Fim da validação de autorização

                    // The renewal situation is the company's ContratoSituacao with Tipo 2; without
                    // it no contract can be moved, so the whole batch is refused before any
                    // change.
                    ContratoSituacao situac = context.ContratoSituacao.FirstOrDefault(p => p.Tipo == 2 && p.EmpresaID == usuario.EmpresaID);
                    if (situac == null)
                    {
                        throw new Exception("Não existe uma situação de renovação configurado no sistema, conrrija esta informação e depois tente novamente.");
                    }
                    foreach (var item in contratos.Contratos)
                    {
                        Contrato entity = contratoRepository.ObterPorId(item.ContratoID);
                        // A contract belonging to another company is reported as missing, so a
                        // batch can only renew the user's own contracts.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Contrato não encontrado.");
                        }

                        // The new Contrato is a scratch object: CabecalhoContrato copies the
                        // existing contract's header into it, and it then carries the due dates
                        // and new instalments into DadosSecundariosRenovacao.
                        Contrato contrato = new Contrato();
                        contrato = CabecalhoContrato(contrato, entity);
                        // The last instalment supplies the payment type for every new instalment;
                        // a contract without instalments takes the contract's payment type.
                        ContratoFinanceiroParcela parcelascontrato = entity.ContratoFinanceiroParcela.LastOrDefault();
                        // The person's receivable account that comes last in the returned
                        // sequence, if any, sets the default starting due date below.
                        Conta conta = contaRepository.ObterTodos(x => x.PessoaID == entity.PessoaID).LastOrDefault();
                        // Only an explicit false in Sequenciar uses the chosen day; null or true
                        // continue from the last account, then the last instalment, then today.
                        // Example: a last account due 10 March gives a first due date of 10 April.
                        if (contratos.Sequenciar.HasValue && !contratos.Sequenciar.Value)
                        {
                            contrato.VencimentoInicial = contratos.Dia;
                        }
                        else if (conta != null)
                        {
                            contrato.VencimentoInicial = conta.Vencimento.AddMonths(1);
                        }

                        else if (parcelascontrato != null)
                        {
                            contrato.VencimentoInicial = parcelascontrato.Vencimento.AddMonths(1);
                        }
                        else
                        {
                            contrato.VencimentoInicial = DateTime.Now;
                        }
                        // CabecalhoContrato set Parcelas to the existing instalment count (1 when
                        // that collection is null), so this adds the renewal count: 12 existing
                        // plus 12 requested gives 24.
                        contrato.Parcelas += (byte)contratos.Parcelas;
                        contrato.UltimoReajuste = DateTime.Now;
                        // When the existing contract has no next adjustment date, today is used;
                        // otherwise the next adjustment is one year after its last adjustment.
                        contrato.ProximoReajuste = entity.ProximoReajuste == null ? DateTime.Now : entity.UltimoReajuste.Value.AddYears(1);
                        contrato.GerarFinanceiro = true;
                        List<ContratoFinanceiroParcela> listContratoParcela = new List<ContratoFinanceiroParcela>();
                        // Each instalment falls one month after the previous, starting at
                        // VencimentoInicial: a start of 10 April with 3 parcels gives dues on 10
                        // April, 10 May and 10 June, each at the item's new monthly value.
                        for (int i = 0; i < contratos.Parcelas; i++)
                        {
                            // ContaID is left null so DadosSecundariosRenovacao picks the
                            // instalment up for billing and later links it to the created account.
                            ContratoFinanceiroParcela newContratoParcela = new ContratoFinanceiroParcela
                            {
                                ContratoID = entity.ID,
                                ContaID = null,
                                Parcela = (byte)(i + 1),
                                Parcelas = (byte)contratos.Parcelas,
                                TipoPagamento = parcelascontrato != null ? parcelascontrato.TipoPagamento : entity.TipoFormaPagamento.Value,
                                Valor = item.ValorMensalNovo,
                                Total = item.ValorMensalNovo,
                                Vencimento = contrato.VencimentoInicial.Value.AddMonths(i),
                                Desconto = 0,
                                Acrescimo = 0
                            };
                            listContratoParcela.Add(newContratoParcela);
                        }
                        contrato.ContratoFinanceiroParcela = listContratoParcela;
                        // This must run before the totals and the instalment count below, because
                        // it is what appends the new instalments to the existing contract's
                        // collection.
                        DadosSecundariosRenovacao(entity, contrato, usuario);
                        entity.ContratoSituacaoID = situac.ID;
                        entity.Tipo = 2;
                        entity.Parcelas = (byte)entity.ContratoFinanceiroParcela.Count();
                        contratoRepository.AdicionarHistorico(situac.ID, entity.ID, usuario.EmpresaID);
                        // TotalizaContrato reads only the existing contract, whose collection
                        // already holds the new instalments.
                        TotalizaContrato(contrato, entity);
                        context.SaveChanges(usuario);
                    }

                    // The renewal record and its items are stamped and stored only after every
                    // contract has been processed, still inside the same transaction.
                    contratos.Inclusao = DateTime.Now;
                    contratos.Edicao = DateTime.Now;
                    contratos.GUID = Guid.NewGuid();
                    foreach (var item in contratos.Contratos)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                        item.ContratoID = item.ContratoID;
                        item.ContratoRenovacaoID = contratos.ID;
                    }
                    contratosRepository.Novo(contratos, usuario);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }

            }
        }
        /// <summary>
        /// With no instalments, TotalContrato sums services with TipoOcorrencia 1 and TotalAdesao
        /// those with 0, then stops. Otherwise TotalContrato is instalment values plus additives of
        /// Tipo 0 minus those of Tipo 1: 12 instalments of 100 with 50 and 20 give 1230.
        /// </summary>
        private static void TotalizaContrato(Contrato contrato, Contrato entity)
        {
            if (entity.ContratoFinanceiroParcela == null || entity.ContratoFinanceiroParcela.Any() == false)
            {
                entity.TotalContrato = entity.ContratoServico.Where(p => p.TipoOcorrencia == 1).Sum(p => p.Valor);
                entity.TotalAdesao = entity.ContratoServico.Where(p => p.TipoOcorrencia == 0).Sum(p => p.Valor);
                return;
            }
            else
            {
                entity.TotalAdesao = entity.ContratoServico.Where(p => p.TipoOcorrencia == 0)
                .Sum(p => p.Valor);
            }

            entity.TotalAditivosProventos = entity.ContratoAditivos.Where(p => p.Tipo == 0).Sum(p => p.Valor);
            entity.TotalAditivosDescontos = entity.ContratoAditivos.Where(p => p.Tipo == 1).Sum(p => p.Valor);
            entity.TotalContrato = entity.ContratoFinanceiroParcela.Sum(p => p.Valor) + entity.TotalAditivosProventos.Value - entity.TotalAditivosDescontos.Value;
        }
        /// <summary>
        /// Appends the new instalments to the existing contract and, when GerarFinanceiro is set,
        /// bundles the unbilled ones into a single receivable account whose parcels mirror them,
        /// then links the created ids back to the instalments. A null new collection does nothing.
        /// </summary>
        public void DadosSecundariosRenovacao(Contrato atual, Contrato novo, Usuario usuario)
        {
            if (novo.ContratoFinanceiroParcela != null)
            {
                foreach (var item in novo.ContratoFinanceiroParcela)
                {
                    atual.ContratoFinanceiroParcela.Add(item);
                }

                if (novo.GerarFinanceiro.Value)
                {
                    List<ViewModels.Financeiro.ContaParcela> listCnt = new List<ViewModels.Financeiro.ContaParcela>();
                    int count = 0;

                    ContaRepository cntRepositorio = new ContaRepository(context);

                    Conta conta = new Conta();
                    // The first unbilled instalment fills the account header from the existing
                    // contract, and only when its plan of accounts is found; every instalment, the
                    // first included, contributes one ContaParcela.
                    foreach (var item in novo.ContratoFinanceiroParcela.Where(p => p.ContaID == null))
                    {
                        var planoconta = context.PlanoConta.Find(atual.PlanoContaID);

                        if (planoconta != null && count == 0)
                        {
                            conta = new Conta()
                            {
                                PlanoContaID = atual.PlanoContaID,
                                PlanoContaNome = planoconta.Nome,
                                PessoaID = atual.PessoaID,
                                PessoaNome = atual.Pessoa != null ? atual.Pessoa.Nome : context.Pessoa.Find(atual.PessoaID).Nome,
                                CentroResultadoID = atual.CentroResultadoID,
                                TipoOcorrencia = atual.TipoOcorrencia,
                                DescontoEncargoID = atual.DescontoEncargoID,
                                FormaPagamentoID = (int)atual.TipoFormaPagamento.Value,
                                EstabelecimentoID = atual.EstabelecimentoID,
                                EmpresaID = atual.EmpresaID,
                                Situacao = 0,
                                Tipo = 0,
                                Valor = item.Valor,
                                Total = item.Total,
                                Vencimento = item.Vencimento,
                                Desconto = item.Desconto,
                                Acrescimo = item.Acrescimo,
                                Parcela = item.Parcela,
                                Parcelas = item.Parcelas,
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                Emissao = DateTime.Now.Date,
                                TipoPagamento = (byte)Enumerador.Financeiro.ContaTipoPagamento.Contrato,
                                ContratoID = atual.ID,
                            };

                            ViewModels.Financeiro.ContaParcela contaParcela = new ViewModels.Financeiro.ContaParcela()
                            {
                                DescontoEncargoID = atual.DescontoEncargoID,
                                FormaPagamentoID = (int)atual.TipoFormaPagamento.Value,
                                Vencimento = item.Vencimento,
                                Valor = item.Valor,
                                Total = item.Total,
                                Desconto = item.Desconto
                            };
                            listCnt.Add(contaParcela);

                            // A first due date already in the past backdates the account's
                            // inclusion, edit and emission dates to that due date.
                            if (conta.Vencimento < DateTime.Now.Date)
                            {
                                conta.Inclusao = conta.Vencimento;
                                conta.Edicao = conta.Vencimento;
                                conta.Emissao = conta.Vencimento;
                            }
                        }
                        else
                        {
                            ViewModels.Financeiro.ContaParcela contaParcela = new ViewModels.Financeiro.ContaParcela()
                            {
                                DescontoEncargoID = atual.DescontoEncargoID,
                                FormaPagamentoID = (int)atual.TipoFormaPagamento.Value,
                                Vencimento = item.Vencimento,
                                Valor = item.Valor,
                                Total = item.Total,
                                Desconto = item.Desconto
                            };
                            listCnt.Add(contaParcela);
                        }
                        count++;
                    }
                    // With no unbilled instalments there is nothing to bill, so the method returns
                    // without saving an account.
                    if (listCnt.Any())
                    {
                        conta.ContaParcela = listCnt;
                        conta.FormaPagamentoID = listCnt.FirstOrDefault().FormaPagamentoID;
                    }
                    else
                    {
                        return;
                    }

                    // SalvarContaReceber returns ids that are matched to instalments purely by
                    // position below.
                    List<long> inserInContaID = cntRepositorio.SalvarContaReceber(conta, usuario);

                    int cntIndex = 0;
                    // Only unbilled instalments due on or after the first new parcel's date
                    // receive an id, in collection order: with new instalments due April, May and
                    // June, the first id goes to April's, the second to May's.
                    foreach (var item in atual.ContratoFinanceiroParcela.Where(p => p.ContaID == null && p.Vencimento.Date >= listCnt[0].Vencimento.Date))
                    {
                        item.ContaID = inserInContaID[cntIndex];
                        cntIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the header of the contract passed second into the one passed first and returns
        /// the first; Parcelas becomes the source's instalment count, or 1 when null, and
        /// TotalContrato adds additive proventos and subtracts discounts.
        /// </summary>
        Contrato CabecalhoContrato(Contrato entity, Contrato contrato)
        {
            entity.EmpresaID = contrato.EmpresaID;
            entity.EstabelecimentoID = contrato.EstabelecimentoID;
            entity.Inicio = contrato.Inicio;
            entity.Fim = contrato.Fim;
            entity.Responsavel = contrato.Responsavel;
            entity.Tipo = contrato.Tipo;
            entity.ContratoSituacaoID = contrato.ContratoSituacaoID;
            entity.PessoaID = contrato.PessoaID;
            entity.Observacao = contrato.Observacao;
            entity.CentroResultadoID = contrato.CentroResultadoID;
            entity.PlanoContaID = contrato.PlanoContaID;
            entity.DescontoEncargoID = contrato.DescontoEncargoID;
            entity.ContratoGrupoID = contrato.ContratoGrupoID;
            entity.EmpresaSocioID = contrato.EmpresaSocioID;
            entity.TipoOcorrencia = contrato.TipoOcorrencia;
            entity.TipoFormaPagamento = contrato.TipoFormaPagamento;
            entity.VencimentoInicial = contrato.VencimentoInicial;
            entity.Parcelas = (byte)(contrato.ContratoFinanceiroParcela != null ? contrato.ContratoFinanceiroParcela.Count() : 1);
            entity.TotalAdesao = contrato.TotalAdesao;
            entity.TotalAditivosDescontos = contrato.TotalAditivosDescontos;
            entity.TotalAditivosProventos = contrato.TotalAditivosProventos;
            entity.TotalContrato = contrato.TotalContrato + contrato.TotalAditivosProventos.Value - contrato.TotalAditivosDescontos.Value;
            entity.UltimoReajuste = contrato.UltimoReajuste;
            entity.ProximoReajuste = contrato.ProximoReajuste;
            entity.GerarFinanceiro = contrato.GerarFinanceiro;
            return entity;
        }
    }
}
