using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Enumerador.Financeiro;
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using ViewModels.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Receivables and payables (Conta): instalments saved from a header with its parcel list,
    /// the listings the commission, card and contract screens read, and one payment or its
    /// reversal inside the caller's transaction.
    /// </summary>
    public class ContaRepository : GenericRepository<Conta>
    {
        public ContaRepository(EntitiesContext context) : base(context) { }

        public IQueryable<Conta> GetContaReceber(int empresaId, long estabelecimentoId)
        {
            return context.Conta.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Tipo == (byte)ContaTipo.ContaReceber);
        }

        /// <summary>Open or part-paid payables charged to the credit card.</summary>
        public List<Conta> GetContaPagarCartaoCredito(int empresaId, long cartaoCreditoId)
        {
            return context.Conta.Include(i => i.ContaPagamento)
                .Where(x => x.EmpresaID == empresaId && x.Tipo == (byte)ContaTipo.ContaPagar && x.CartaoCreditoID == cartaoCreditoId
                         && (x.Situacao == (byte)ContaSituacao.Aberto || x.Situacao == (byte)ContaSituacao.Amortizado || x.Situacao == (byte)ContaSituacao.APagarCartao)).ToList();
        }

        /// <summary>The card's payables of the month of competencia (by due date), cancelled ones left out.</summary>
        public List<Conta> GetContaPagarPorPeriodoVencimentoCartaoCredito(DateTime competencia, int empresaId, long cartaoCreditoId)
        {
            var inicio = new DateTime(competencia.Year, competencia.Month, 1);
            var fim = inicio.AddMonths(1);
            return context.Conta.Include(i => i.ContaPagamento)
                .Where(x => x.EmpresaID == empresaId && x.Tipo == (byte)ContaTipo.ContaPagar && x.CartaoCreditoID == cartaoCreditoId
                         && x.Vencimento >= inicio && x.Vencimento < fim && x.Situacao != (byte)ContaSituacao.Cancelado).ToList();
        }

        public IQueryable<Conta> GetContaReceberPorPeriodoVencimentoEmAbertoComissionado(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            return ComissionadasPorVencimento(inicio, fim, empresaId, estabelecimentoId, (byte)ContaSituacao.Aberto);
        }

        public IQueryable<Conta> GetContaReceberPorPeriodoVencimentoParcialComissionado(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            return ComissionadasPorVencimento(inicio, fim, empresaId, estabelecimentoId, (byte)ContaSituacao.Amortizado);
        }

        public IQueryable<Conta> GetContaReceberPorPeriodoVencimentoPagoComissionado(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            return ComissionadasPorVencimento(inicio, fim, empresaId, estabelecimentoId, (byte)ContaSituacao.Pago);
        }

        /// <summary>Receivables with commissions, due from the first day to the end of the last one, in one situation.</summary>
        private IQueryable<Conta> ComissionadasPorVencimento(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId, byte situacao)
        {
            var dataInicio = inicio.Date;
            var dataFim = fim.Date.AddDays(1);
            return context.Conta.Include(i => i.ContaComissao)
                .Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Tipo == (byte)ContaTipo.ContaReceber
                         && x.Situacao == situacao && x.Vencimento >= dataInicio && x.Vencimento < dataFim && x.ContaComissao.Any());
        }

        public List<long> SalvarContaReceber(Conta conta, Usuario usuario)
        {
            return SalvarContaReceber(conta, usuario, false);
        }

        /// <summary>
        /// Saves one receivable per parcel of conta.ContaParcela (the header's other fields are
        /// copied to each), numbered 1..n of n, and returns their IDs in parcel order. Opens its
        /// own transaction unless semTransacao or the caller already holds one.
        /// </summary>
        public List<long> SalvarContaReceber(Conta conta, Usuario usuario, bool semTransacao)
        {
            if (conta.ContaParcela == null || conta.ContaParcela.Count == 0)
                throw new Exception("Informe ao menos uma parcela");

            if (conta.PessoaID == 0)
                throw new Exception("Participante não informado");

            var transacao = semTransacao || context.Database.CurrentTransaction != null ? null : context.Database.BeginTransaction();
            try
            {
                var ids = new List<long>();
                var parcelas = conta.ContaParcela.Count;
                var numero = 0;

                foreach (var parcela in conta.ContaParcela)
                {
                    numero++;
                    if (parcela.Total <= 0)
                        throw new Exception(string.Format("Parcela {0}: valor deve ser maior que zero", numero));

                    var nova = new Conta
                    {
                        GUID = Guid.NewGuid(),
                        EmpresaID = conta.EmpresaID != 0 ? conta.EmpresaID : usuario.EmpresaID,
                        EstabelecimentoID = conta.EstabelecimentoID != 0 ? conta.EstabelecimentoID : usuario.EstabelecimentoID,
                        Tipo = (byte)ContaTipo.ContaReceber,
                        Situacao = (byte)ContaSituacao.Aberto,
                        PessoaID = conta.PessoaID,
                        PlanoContaID = conta.PlanoContaID,
                        CentroResultadoID = conta.CentroResultadoID,
                        TipoOcorrencia = conta.TipoOcorrencia,
                        TipoPagamento = conta.TipoPagamento,
                        TipoDocumentoID = conta.TipoDocumentoID,
                        ContratoID = conta.ContratoID,
                        MovimentoID = conta.MovimentoID,
                        Documento = conta.Documento,
                        Historico = conta.Historico,
                        Emissao = conta.Emissao == DateTime.MinValue ? DateTime.Now.Date : conta.Emissao,
                        Inclusao = conta.Inclusao == DateTime.MinValue ? DateTime.Now : conta.Inclusao,
                        Edicao = conta.Edicao == DateTime.MinValue ? DateTime.Now : conta.Edicao,
                        FormaPagamentoID = parcela.FormaPagamentoID,
                        DescontoEncargoID = parcela.DescontoEncargoID ?? conta.DescontoEncargoID,
                        Vencimento = parcela.Vencimento,
                        Valor = parcela.Valor,
                        Desconto = parcela.Desconto,
                        Acrescimo = parcela.Acrescimo,
                        Total = parcela.Total,
                        Parcela = (byte)numero,
                        Parcelas = (byte)parcelas,
                    };

                    context.Conta.Add(nova);
                    context.SaveChanges();
                    ids.Add(nova.ID);
                }

                if (transacao != null) transacao.Commit();
                return ids;
            }
            finally
            {
                if (transacao != null) transacao.Dispose();
            }
        }

        /// <summary>
        /// Records one payment per item of the view model on the bill (the view model's discount
        /// and addition go on the first), enters each in its financial account's ledger and sets
        /// the bill's situation from its balance. Runs in the caller's transaction. Returns the ID
        /// of the last payment.
        /// </summary>
        public long PagarSemTransacao(ContaPagamentoViewModel model, Usuario usuario)
        {
            var conta = context.Conta.Include(i => i.ContaPagamento).FirstOrDefault(f => f.ID == model.ID);

            if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                throw new Exception("Conta não encontrada");

            if (conta.Situacao == (byte)ContaSituacao.Cancelado || conta.Situacao == (byte)ContaSituacao.Negociada || conta.Situacao == (byte)ContaSituacao.Pago)
                throw new Exception("Conta não está em aberto");

            if (model.Items == null || model.Items.Count == 0)
                throw new Exception("Informe ao menos um pagamento");

            if (model.Items.Sum(s => s.Valor) > conta.Saldo())
                throw new Exception("O valor pago é maior que o saldo da conta");

            var conferenciaRepository = new ConferenciaRepository(context);
            ContaPagamento pagamento = null;
            var primeiro = true;

            foreach (var item in model.Items)
            {
                var desconto = primeiro ? model.Desconto : 0;
                var acrescimo = primeiro ? model.Acrescimo : 0;
                primeiro = false;

                pagamento = new ContaPagamento
                {
                    GUID = Guid.NewGuid(),
                    Inclusao = DateTime.Now,
                    Edicao = DateTime.Now,
                    ContaID = conta.ID,
                    Data = item.Pagamento == DateTime.MinValue ? model.Pagamento : item.Pagamento,
                    FormaPagamentoID = item.FormaPagamentoID,
                    ContaFinanceiraID = item.ContaFinanceiraID,
                    Valor = item.Valor,
                    Desconto = desconto,
                    Acrescimo = acrescimo,
                    Total = item.Valor - desconto + acrescimo,
                    Situacao = (byte)ContaPagamentoSituacao.Pago,
                    ComoPagou = (byte)ContaPagamentoComoPagou.Normal,
                    UsuarioPagamentoID = usuario.Id,
                };
                conta.ContaPagamento.Add(pagamento);
                context.SaveChanges();

                var tipoConferencia = conta.Tipo == (byte)ContaTipo.ContaPagar ? ConferenciaTipo.ContaPagar : ConferenciaTipo.ContaReceber;
                context.Conferencia.Add(conferenciaRepository.CarregarDados(item.ContaFinanceiraID, (byte)tipoConferencia, pagamento.Total, pagamento.ID, "Pagamento da conta " + conta.ID, usuario, pagamento.Data));
            }

            conta.Pagamento = model.Pagamento;
            conta.Situacao = conta.Conferir();
            conta.Edicao = DateTime.Now;
            context.SaveChanges();

            return pagamento.ID;
        }

        /// <summary>
        /// Reverses one paid payment: an Estorno is recorded for it (the note as its reason), the
        /// payment is marked reversed with date, user and note and points at it, the reversal is
        /// entered in the ledger of its financial account linked to it, and the bill's situation is
        /// set again from its balance. Runs in the caller's transaction; a payment not found, of
        /// another company or not paid gives Success false with the reason.
        /// </summary>
        public GenericSimpleResult EstornarPagamentoSemTransacao(long contaPagamentoId, Usuario usuario, string observacao, DateTime data)
        {
            var result = new GenericSimpleResult();

            var pagamento = context.ContaPagamento.Include(i => i.Conta).FirstOrDefault(f => f.ID == contaPagamentoId);
            if (pagamento == null || pagamento.Conta == null || pagamento.Conta.EmpresaID != usuario.EmpresaID)
            {
                result.Message = "Pagamento não encontrado";
                return result;
            }

            if (pagamento.Situacao != (byte)ContaPagamentoSituacao.Pago)
            {
                result.Message = "O pagamento não está pago para ser estornado";
                return result;
            }

            var conta = pagamento.Conta;
            var estornoConta = conta.Tipo == (byte)ContaTipo.ContaPagar ? ConferenciaTipo.EstornoContaPagar : ConferenciaTipo.EstornoContaReceber;

            var estorno = new Estorno
            {
                EmpresaID = usuario.EmpresaID,
                EstabelecimentoID = conta.EstabelecimentoID,
                Tipo = conta.Tipo,
                QtdeContas = 1,
                Total = pagamento.Total,
                Motivo = observacao,
                UsuarioAutorizacaoID = usuario.Id,
            };
            context.Estorno.Add(estorno);
            // Saved first so that estorno.ID exists before the payment and the ledger entry refer to it.
            context.SaveChanges();

            pagamento.Situacao = (byte)ContaPagamentoSituacao.Estornada;
            pagamento.EstornoID = estorno.ID;
            pagamento.EstornoData = data;
            pagamento.UsuarioEstornoID = usuario.Id;
            pagamento.Historico = string.IsNullOrEmpty(pagamento.Historico) ? observacao : pagamento.Historico + " - " + observacao;
            pagamento.Edicao = DateTime.Now;

            if (pagamento.ContaFinanceiraID.HasValue)
            {
                var conferenciaRepository = new ConferenciaRepository(context);
                context.Conferencia.Add(conferenciaRepository.CarregarDados(pagamento.ContaFinanceiraID.Value, (byte)estornoConta, pagamento.Total, estorno.ID, observacao, usuario, data));
            }

            conta.Situacao = conta.Conferir();
            conta.Edicao = DateTime.Now;
            context.SaveChanges();

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Deletes the bills of the list with their commissions, apportionments and payments, all or
        /// none: a bill of another company, or one with a payment still paid, stops the deletion with
        /// Success false and the reason. Opens its own transaction only when transacaoPropria.
        /// </summary>
        public GenericSimpleResult ExcluirLote(List<long> ids, Usuario usuario, bool transacaoPropria)
        {
            var result = new GenericSimpleResult();
            var transacao = transacaoPropria && context.Database.CurrentTransaction == null ? context.Database.BeginTransaction() : null;
            try
            {
                var contas = context.Conta.Include(i => i.ContaPagamento).Include(i => i.ContaComissao).Include(i => i.ContaRateio)
                    .Where(w => ids.Contains(w.ID)).ToList();

                foreach (var conta in contas)
                {
                    if (conta.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Conta não encontrada";
                        return result;
                    }

                    if (conta.ContaPagamento.Any(a => a.Situacao == (byte)ContaPagamentoSituacao.Pago))
                    {
                        result.Message = string.Format("A conta {0} tem pagamento; estorne o pagamento antes de excluir", conta.ID);
                        return result;
                    }
                }

                foreach (var conta in contas)
                {
                    context.ContaPagamento.RemoveRange(conta.ContaPagamento.ToList());
                    context.ContaComissao.RemoveRange(conta.ContaComissao.ToList());
                    context.ContaRateio.RemoveRange(conta.ContaRateio.ToList());
                    context.Conta.Remove(conta);
                }

                context.SaveChanges();
                if (transacao != null) transacao.Commit();
                result.Success = true;
                return result;
            }
            finally
            {
                if (transacao != null) transacao.Dispose();
            }
        }
    }
}
