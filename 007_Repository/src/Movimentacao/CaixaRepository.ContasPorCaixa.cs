/*
 * Gathers the payment rows (ContaPagamento) and transfers (TransferenciaConta) linked to a cash
 * register (Caixa) and sums them per payment method for the register's reconciliation. Most query
 * methods match the caixa ID plus the caixa's EmpresaID and EstabelecimentoID. They then narrow by
 * Situacao, Conta.Tipo, Conta.MovimentoID or CaixaGUID, and each runs at once through ToList.
 * GetConferencia and the two FormaPagamento methods group GetContasPorCaixaAbertoOuPago results by
 * FormaPagamentoID, while the Dinheiro totals build on GetContasPorCaixa and its receitas/despesas
 * variants. GetConferencia also writes its sums onto the caixa's CaixaValor objects, so callers
 * see those values changed.
 */
using Models.Financeiro;
using Models.Movimentacao;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Movimentacao;
using ViewModels.Financeiro;
using System.Data.Entity;
using Models.Seguranca;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Sets ValorSistema, ValorReceitas and ValorDespesas on every CaixaValor of the caixa,
        /// then projects each CaixaValor into one view model, keeping the CaixaValor order.
        /// </summary>
        public List<ConferenciaValorViewModel> GetConferencia(Caixa caixa, Usuario usuario)
        {
            // Open or paid rows (Situacao 0 or 1) whose Conta.Status is not 1, loaded untracked
            // with Conta included.
            var contas = GetContasPorCaixaAbertoOuPago(caixa);
            // Paid rows (Situacao 1) whose Conta has no MovimentoID; these feed the receitas and
            // despesas sums below.
            var pixDev = GetContasPorCaixaPagoSemVendas(caixa);

            foreach (var i in caixa.CaixaValor)
            {
                // Example: rows for FormaPagamentoID 3 with totals 10 and 15 give 25; with no
                // matching row, DefaultIfEmpty(0) makes the sum 0.
                i.ValorSistema = contas.Where(x => x.FormaPagamentoID == i.FormaPagamentoID).Select(x => x.Total).DefaultIfEmpty(0).Sum();

                //Para fazer o calculo das aberturas, que não possuem ID de Movimento é preciso fazer 
                //essa subquery com receitas e despesas dos caixas pagos.
                i.ValorReceitas = pixDev.Where(x => x.FormaPagamentoID == i.FormaPagamentoID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber)
                    .Select(x => x.Total).DefaultIfEmpty(0).Sum();
                // Same filter as the receitas sum but for ContaPagar, so one row counts on one
                // side only.
                i.ValorDespesas = pixDev.Where(x => x.FormaPagamentoID == i.FormaPagamentoID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaPagar)
                    .Select(x => x.Total).DefaultIfEmpty(0).Sum();
            }

            // Reads the FormaPagamento navigation of each CaixaValor, so that navigation must be
            // available here or the projection fails.
            return caixa.CaixaValor.Select(i => new ConferenciaValorViewModel()
            {
                ID = i.ID,
                FormaPagamentoID = i.FormaPagamentoID,
                FormaPagamentoTipo = i.FormaPagamento.Tipo,
                FormaPagamento = i.FormaPagamento.Nome,
                ValorConclusao = i.ValorConclusao,
                ValorInformado = i.ValorInformado,
                ValorReInformado = i.ValorReInformado,
                ValorInicio = i.ValorInicio,
                Despesas = i.ValorDespesas,
                Receitas = i.ValorReceitas,
                StatusReInformado = i.StatusReInformado,
            }).ToList();
        }

        /// <summary>
        /// Sangrias are transfers tied to this caixa that leave the register's own account
        /// (FrenteCaixa.ContaFinanceiraID); each is reported with its destination account.
        /// </summary>
        public List<SangriasSuprimentosViewModel>  GetSangrias(Caixa caixa)
        {
            int contaFinanceira = caixa.FrenteCaixa.ContaFinanceiraID;

            // ToList runs the query first, so the destination name and ID come from navigation
            // properties after loading.
            var list = context.TransferenciaConta.Where(x => x.CaixaID != null && x.CaixaID == caixa.ID && x.ContaFinanceiraOrigemID == contaFinanceira).ToList()
                .Select(i => new SangriasSuprimentosViewModel()
                {
                    ID = i.ID,
                    Data = i.Data,
                    Valor = i.Valor,
                    ContaFinanceira = i.ContaFinanceiraDestino.Nome,
                    ContaFinanceiraID = i.ContaFinanceiraDestino.ID
                }).ToList();

            return list;
        }

        /// <summary>
        /// Mirror of GetSangrias: transfers tied to this caixa whose destination is the register's
        /// account, labelled with the origin account's name.
        /// </summary>
        public List<SangriasSuprimentosViewModel> GetSuprimentos(Caixa caixa)
        {
            int contaFinanceira = caixa.FrenteCaixa.ContaFinanceiraID;

            var list = context.TransferenciaConta.Where(x => x.CaixaID != null && x.CaixaID == caixa.ID && x.ContaFinanceiraDestinoID == contaFinanceira)
                .ToList()
                .Select(i => new SangriasSuprimentosViewModel()
                {
                    ID = i.ID,
                    Data = i.Data,
                    Valor = i.Valor,
                    ContaFinanceira = i.ContaFinanceiraOrigem.Nome                                      
                })
                .ToList();

            return list;
       }

        /// <summary>
        /// Returns every row of the caixa in the caixa's company and establishment, whatever its
        /// Situacao; the Dinheiro totals below filter this list in memory.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixa(Caixa caixa)
        {
            List<ContaPagamento> contas = context.ContaPagamento.Where(x => x.CaixaID != null && x.Conta.EmpresaID ==  caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.CaixaID.Value == caixa.ID).ToList();

            return contas;
        }

        /// <summary>
        /// Same as GetContasPorCaixa, restricted to ContaReceber.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaReceitas(Caixa caixa)
        {
            List<ContaPagamento> contas = context.ContaPagamento.Where(x => x.CaixaID != null && x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.CaixaID.Value == caixa.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber).ToList();
            
            return contas;
        }

        /// <summary>
        /// Same as GetContasPorCaixa, restricted to ContaPagar.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaDespesas(Caixa caixa)
        {
            List<ContaPagamento> contas = context.ContaPagamento.Where(x => x.CaixaID != null && x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID && x.CaixaID.Value == caixa.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaPagar).ToList();

            return contas;
        }

        /// <summary>
        /// AsNoTracking plus Include(Conta) lets callers read Conta.Tipo from the returned rows
        /// without further queries and without the context tracking them.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaAbertoOuPago(Caixa caixa)
        {
            List<ContaPagamento> contas = context.ContaPagamento.AsNoTracking().Include(i => i.Conta).Where(x => x.CaixaID == caixa.ID && x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.Conta.Status != 1 && (x.Situacao == 0 || x.Situacao == 1)).ToList();

            return contas;
        }

        /// <summary>
        /// Filters by caixa ID alone, with no company or establishment check, unlike the Caixa
        /// overload.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaAbertoOuPago(long caixaId)
        {
            List<ContaPagamento> contas = context.ContaPagamento.AsNoTracking().Include(i => i.Conta).Where(x => x.CaixaID == caixaId && x.Conta.Status != 1 && (x.Situacao == 0 || x.Situacao == 1)).ToList();

            return contas;
        }

        /// <summary>
        /// Paid rows only (Situacao 1), with Conta included and tracked by the context.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaPago(Caixa caixa)
        {
            List<ContaPagamento> contas = context.ContaPagamento.Include(i => i.Conta).Where(x => x.CaixaID != null && x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID && x.CaixaID.Value == caixa.ID && x.Situacao == 1).ToList();

            return contas;
        }

        public List<ContaPagamento> GetContasPorCaixaPagoSemVendas(Caixa caixa)
        {
            var contas = context.ContaPagamento.Include(i => i.Conta).Where(x => x.CaixaID == caixa.ID && x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.Conta.MovimentoID == null && x.Situacao == 1).ToList();

            return contas;
        }

        public List<ContaPagamento> GetContasPorCaixaRecebimentos(Caixa caixa)
        {
            // Paid rows of the caixa whose CaixaGUID is null.
            var contas = context.ContaPagamento.Include(i => i.Conta).Where(x => x.CaixaID == caixa.ID && x.Conta.EmpresaID == caixa.EmpresaID && x.CaixaGUID == null && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.Situacao == 1).ToList();

            return contas;
        }
 
        /// <summary>
        /// Matches the caixa through Conta.CaixaID rather than the payment row's own CaixaID, so
        /// the payment may carry a different CaixaID.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaPagoSemVendasConferecia(Caixa caixa)
        {
            var contas = context.ContaPagamento.Include(i => i.Conta).Where(x => x.Conta.EmpresaID == caixa.EmpresaID && x.Conta.EstabelecimentoID == caixa.EstabelecimentoID.Value && x.Conta.MovimentoID == null && x.Conta.CaixaID == caixa.ID && x.Situacao == 1).ToList();

            return contas;
        }

        /// <summary>
        /// Same filter as the Caixa overload, but with IDs passed in directly.
        /// </summary>
        public List<ContaPagamento> GetContasPorCaixaPagoSemVendas(long caixaId, int empresaId, long estabelecimentoId)
        {
            var contas = context.ContaPagamento.Include(i => i.Conta).Where(x => x.CaixaID != null && x.Conta.EmpresaID == empresaId && x.Conta.EstabelecimentoID == estabelecimentoId && x.Conta.MovimentoID == null && x.CaixaID.Value == caixaId && x.Situacao == 1).ToList();

            return contas;
        }

        /// <summary>
        /// Yields one entry per active payment method (Ativo and Status 0) of the user's company,
        /// including methods with no rows, which get Receber and Pagar of 0.
        /// </summary>
        public List<FormaPagamentoViewModel> GetContasPorCaixaPorFormaPagamento(long caixaId, Usuario usuario)
        {
            var contas = GetContasPorCaixaAbertoOuPago(caixaId);

            var formas = new List<FormaPagamentoViewModel>();

            foreach (var item in context.FormaPagamento.Where(x => x.EmpresaID == usuario.EmpresaID && x.Ativo && x.Status == 0))
            {
                FormaPagamentoViewModel n = new FormaPagamentoViewModel();
                n.ID = item.ID;
                n.Nome = item.Nome;
                n.Tipo = item.Tipo;
                n.Receber = contas.Where(x => x.FormaPagamentoID == item.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber).Sum(x => x.Total);
                n.Pagar = contas.Where(x => x.FormaPagamentoID == item.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaPagar).Sum(x => x.Total);
                // Example: Receber 100 and Pagar 30 give Valor 70, a negative Valor when payments
                // exceed receipts.
                n.Valor = n.Receber - n.Pagar;
                formas.Add(n);
            }

            return formas;
        }

        /// <summary>
        /// Differs from the method above by dropping the Ativo filter, so inactive methods with
        /// Status 0 are listed too, and by loading rows through the company-scoped Caixa overload.
        /// </summary>
        public List<FormaPagamentoViewModel> GetContasPorCaixaPorFormaPagamentoRecalculaCaixa(Caixa caixa, Usuario usuario)
        {
            var contas = GetContasPorCaixaAbertoOuPago(caixa);

            var formas = new List<FormaPagamentoViewModel>();

            foreach (var item in context.FormaPagamento.Where(x => x.EmpresaID == usuario.EmpresaID && x.Status == 0))
            {
                FormaPagamentoViewModel n = new FormaPagamentoViewModel();
                n.ID = item.ID;
                n.Nome = item.Nome;
                n.Tipo = item.Tipo;
                n.Receber = contas.Where(x => x.FormaPagamentoID == item.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaReceber).Sum(x => x.Total);
                n.Pagar = contas.Where(x => x.FormaPagamentoID == item.ID && x.Conta.Tipo == (byte)Enumerador.Financeiro.ContaTipo.ContaPagar).Sum(x => x.Total);
                n.Valor = n.Receber - n.Pagar;
                formas.Add(n);
            }

            return formas;
        }

        /// <summary>
        /// Sums every row of the caixa, open, paid or otherwise, across all payment methods.
        /// </summary>
        public decimal GetContasPorCaixaTotal(Caixa caixa)
        {
            var total = GetContasPorCaixa(caixa).Sum(x => x.Total);

            return total;
        }

        /// <summary>
        /// Cash total: keeps rows whose payment method type is Dinheiro and drops Situacao 2 and 4.
        /// Example: cash rows of 50 (Situacao 1) and 20 (Situacao 4) give 50.
        /// </summary>
        public decimal GetContasPorCaixaTotalDinheiro(Caixa caixa)
        {
            var contas = GetContasPorCaixa(caixa);
            if (contas == null)
                return 0;

            // Reads FormaPagamento.Tipo from each row in memory, since GetContasPorCaixa does not
            // include that navigation.
            var total = contas.Where(x => x.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro && x.Situacao != 4 && x.Situacao != 2).Sum(x => x.Total);

            return total;
        }
        
        /// <summary>
        /// Same cash filter as GetContasPorCaixaTotalDinheiro, applied only to ContaReceber rows.
        /// </summary>
        public decimal GetContasPorCaixaTotalDinheiroReceitas(Caixa caixa)
        {
            var contas = GetContasPorCaixaReceitas(caixa);
            if (contas == null)
                return 0;

            var total = contas.Where(x => x.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro && x.Situacao != 4 && x.Situacao != 2).Sum(x => x.Total);

            return total;
        }

        /// <summary>
        /// Cash total for ContaPagar rows, filtered on the Dinheiro type only, so rows of every
        /// Situacao are summed.
        /// </summary>
        public decimal GetContasPorCaixaTotalDinheiroDespesas(Caixa caixa)
        {
            var contas = GetContasPorCaixaDespesas(caixa);
            if (contas == null)
                return 0;

            var total = contas.Where(x => x.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro).Sum(x => x.Total);

            return total;
        }
    }
}
