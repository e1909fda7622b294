using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// The constructor and the sale queries the other MovimentoRepository pieces, the cash register
    /// position and the delivery lists call: sales by id, by register and by state, the advances
    /// of a register, the next sale code and the receivables of a closed sale.
    /// </summary>
    public partial class MovimentoRepository : GenericRepository<Movimento>
    {
        public MovimentoRepository(EntitiesContext context) : base(context)
        {
        }

        private IQueryable<Movimento> Vendas(int empresaId)
        {
            return context.Movimento.Where(x => x.EmpresaID == empresaId && x.Natureza == (short)Enumerador.Movimentacao.MovimentoNatureza.Saida);
        }

        /// <summary>
        /// A sale of the company with its lines and payments, or null.
        /// </summary>
        public Movimento ObterVendaPorId(long id, int empresaId)
        {
            return Vendas(empresaId).Include(i => i.MovimentoItem).Include(i => i.MovimentoFormaPagamento).FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Like ObterVendaPorId, for an order (Modalidade Encomenda) only.
        /// </summary>
        public Movimento ObterEncomendaPorId(long id, int empresaId)
        {
            var modalidade = (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda;
            return Vendas(empresaId).Include(i => i.MovimentoItem).Include(i => i.MovimentoFormaPagamento).FirstOrDefault(f => f.ID == id && f.Modalidade == modalidade);
        }

        /// <summary>
        /// The movement a tab or table order (Aeb Pedido) became, or null.
        /// </summary>
        public Movimento ObterMovimentoPorPedidoId(long pedidoId, int empresaId)
        {
            return context.Movimento.FirstOrDefault(f => f.PedidoID == pedidoId && f.EmpresaID == empresaId);
        }

        /// <summary>
        /// Closed and reversed sales of the user's establishment on one register; the position
        /// subtracts the reversed ones (GetVendasEstornadaPorUsuarioCaixa) from their sum.
        /// </summary>
        public List<Movimento> GetVendasPorUsuarioCaixa(Usuario usuario, long caixaId)
        {
            var encerrada = (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada;
            var estornada = (byte)Enumerador.Movimentacao.VendaSituacao.Estornada;
            return Vendas(usuario.EmpresaID).Include(i => i.Vendedor).Include(i => i.Pessoa)
                .Where(x => x.EstabelecimentoID == usuario.EstabelecimentoID && x.CaixaID == caixaId && (x.Situacao == encerrada || x.Situacao == estornada)).ToList();
        }

        /// <summary>
        /// Every sale of one register in the establishment, whatever its state.
        /// </summary>
        public List<Movimento> GetVendasPorCaixa(long caixaId, int empresaId, long estabelecimentoId)
        {
            return Vendas(empresaId).Include(i => i.Vendedor).Include(i => i.Pessoa)
                .Where(x => x.EstabelecimentoID == estabelecimentoId && x.CaixaID == caixaId).ToList();
        }

        /// <summary>
        /// The lines, with their items, of the closed sales of one register.
        /// </summary>
        public List<MovimentoItem> GetVendasItensPorUsuarioCaixa(long caixaId, int empresaId, long estabelecimentoId)
        {
            var encerrada = (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada;
            var saida = (short)Enumerador.Movimentacao.MovimentoNatureza.Saida;
            return context.MovimentoItem.Include(i => i.Item)
                .Where(x => x.Movimento.EmpresaID == empresaId && x.Movimento.EstabelecimentoID == estabelecimentoId && x.Movimento.CaixaID == caixaId
                    && x.Movimento.Natureza == saida && x.Movimento.Situacao == encerrada).ToList();
        }

        public List<Movimento> GetVendasAbertas(int empresaId, long estabelecimentoId)
        {
            return GetVendasPorSituacao(empresaId, estabelecimentoId, (byte)Enumerador.Movimentacao.VendaSituacao.Aberta);
        }

        public List<Movimento> GetVendasCanceladas(int empresaId, long estabelecimentoId)
        {
            return GetVendasPorSituacao(empresaId, estabelecimentoId, (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada);
        }

        private List<Movimento> GetVendasPorSituacao(int empresaId, long estabelecimentoId, byte situacao)
        {
            return Vendas(empresaId).Include(i => i.Vendedor).Include(i => i.Pessoa)
                .Where(x => x.EstabelecimentoID == estabelecimentoId && x.Situacao == situacao).ToList();
        }

        /// <summary>
        /// Advance payments received on this register (the payment line's CaixaAdiantamentoGUID):
        /// RECEBIDO once their sale is closed, GERADO while it is still open.
        /// </summary>
        public List<PosicaoCaixaAdiantamentoViewModel> GetAdiantamentosCaixas(Guid caixaGuid, int empresaId)
        {
            return Adiantamentos(context.MovimentoFormaPagamento.Where(x => x.CaixaAdiantamentoGUID == caixaGuid && x.Movimento.EmpresaID == empresaId));
        }

        /// <summary>
        /// Advance payments received on other registers for sales closed on this one.
        /// </summary>
        public List<PosicaoCaixaAdiantamentoViewModel> GetAdiantamentosOutrosCaixas(Guid caixaGuid, long caixaId, int empresaId)
        {
            return Adiantamentos(context.MovimentoFormaPagamento.Where(x => x.CaixaAdiantamentoGUID != null && x.CaixaAdiantamentoGUID != caixaGuid
                && x.Movimento.EmpresaID == empresaId && x.Movimento.CaixaID == caixaId));
        }

        private List<PosicaoCaixaAdiantamentoViewModel> Adiantamentos(IQueryable<MovimentoFormaPagamento> pagamentos)
        {
            var encerrada = (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada;
            var lista = pagamentos.Where(x => x.Movimento.Adiantamento).Include(i => i.Movimento.Vendedor).Include(i => i.Movimento.Pessoa).Include(i => i.FormaPagamento).ToList();
            var caixas = lista.Select(s => s.CaixaAdiantamentoGUID.Value).Distinct().ToList();
            var outros = context.Caixa.Include(i => i.Pessoa).Where(w => caixas.Contains(w.GUID)).ToList();

            return lista.Select(x =>
            {
                var caixa = outros.FirstOrDefault(f => f.GUID == x.CaixaAdiantamentoGUID.Value);
                return new PosicaoCaixaAdiantamentoViewModel
                {
                    ID = x.ID,
                    Inclusao = x.Movimento.Inclusao,
                    Emissao = x.Movimento.Emissao,
                    Codigo = x.Movimento.Codigo,
                    VendedorNome = x.Movimento.Vendedor != null ? x.Movimento.Vendedor.Nome : string.Empty,
                    PessoaNome = x.Movimento.Pessoa != null ? x.Movimento.Pessoa.Nome : string.Empty,
                    FormaPagamentoID = x.FormaPagamentoID,
                    FormaPagamento = x.FormaPagamento != null ? x.FormaPagamento.Nome : string.Empty,
                    Total = x.Movimento.Total,
                    TotalRecebido = x.Valor,
                    Situacao = x.Movimento.Situacao,
                    Modalidade = x.Movimento.Modalidade,
                    CaixaID = caixa != null ? caixa.ID : (long?)null,
                    CaixaGUID = x.CaixaAdiantamentoGUID.Value,
                    UsuarioOutroCaixa = caixa != null && caixa.Pessoa != null ? caixa.Pessoa.Nome : string.Empty,
                    Gerado = (byte)(x.Movimento.Situacao == encerrada ? Movimento.AdiantamentoGerado.RECEBIDO : Movimento.AdiantamentoGerado.GERADO)
                };
            }).ToList();
        }

        /// <summary>
        /// Commission per person on the sales of one register.
        /// </summary>
        public List<ComissaoViewModel> GetComissoesSQL(int empresaId, long caixaId)
        {
            const string sql = @"SELECT P.Nome, SUM(MC.Valor) Valor, SUM(M.SubTotal) SubTotal, SUM(M.Total) Total, MAX(MC.Percentual) Percentual
                                 FROM Movimentacao.MovimentoComissao MC
                                 INNER JOIN Movimentacao.Movimento M ON MC.MovimentoID = M.ID
                                 INNER JOIN Pessoa P ON MC.PessoaID = P.ID
                                 WHERE M.EmpresaID = @empresaId AND M.CaixaID = @caixaId
                                 GROUP BY P.Nome
                                 ORDER BY P.Nome";

            return context.Database.SqlQuery<ComissaoViewModel>(sql, new SqlParameter("@empresaId", empresaId), new SqlParameter("@caixaId", caixaId)).ToList();
        }

        /// <summary>
        /// Next numeric code for a new movement of the establishment and modality: the highest
        /// numeric Codigo plus one, 1 when there is none.
        /// </summary>
        public long GetProximoCodigoMovimentoSQL(int empresaId, long estabelecimentoId, byte modalidade)
        {
            const string sql = @"SELECT MAX(CAST(Codigo AS BIGINT)) FROM Movimentacao.Movimento
                                 WHERE EmpresaID = @empresaId AND EstabelecimentoID = @estabelecimentoId AND Modalidade = @modalidade
                                 AND Codigo NOT LIKE '%[^0-9]%' AND Codigo <> ''";

            var ultimo = context.Database.SqlQuery<long?>(sql, new SqlParameter("@empresaId", empresaId), new SqlParameter("@estabelecimentoId", estabelecimentoId), new SqlParameter("@modalidade", modalidade)).FirstOrDefault();
            return (ultimo ?? 0) + 1;
        }

        /// <summary>
        /// The item's line in the establishment's latest purchase, or null.
        /// </summary>
        public MovimentoItem ObterCompraUltimoItem(long itemId, int empresaId, long estabelecimentoId)
        {
            var entrada = (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
            return context.MovimentoItem.AsNoTracking()
                .Where(x => x.ItemID == itemId && x.Movimento.EmpresaID == empresaId && x.Movimento.EstabelecimentoID == estabelecimentoId && x.Movimento.Natureza == entrada)
                .OrderByDescending(o => o.Movimento.Emissao).ThenByDescending(o => o.ID).FirstOrDefault();
        }

        /// <summary>
        /// Receivables of a closed sale: one Conta per instalment of each payment line that
        /// generates accounts (NaoGerarConta off), against the sale's customer, plan of accounts
        /// and result centre. Lines already paid (Pago) and cash are recorded as paid. With
        /// validarInformacoes, a sale without payment lines or whose lines do not add up to its
        /// total is refused.
        /// </summary>
        public void GeraContasVendas(Movimento movimento, PlanoConta planoConta, CentroResultado centroResultado, Usuario usuario, bool validarInformacoes, bool sincronizacao, bool recalculaCaixa)
        {
            var pagamentos = movimento.MovimentoFormaPagamento.Where(w => !w.NaoGerarConta).ToList();

            if (validarInformacoes)
            {
                if (!movimento.MovimentoFormaPagamento.Any())
                    throw new Exception("Venda sem forma de pagamento");

                if (movimento.MovimentoFormaPagamento.Sum(s => s.Valor) < movimento.Total)
                    throw new Exception("Total das formas de pagamento menor que o total da venda");
            }

            var agora = DateTime.Now;
            foreach (var pagamento in pagamentos)
            {
                var formaPagamento = pagamento.FormaPagamento ?? context.FormaPagamento.FirstOrDefault(f => f.ID == pagamento.FormaPagamentoID);
                var pago = pagamento.Pago || (formaPagamento != null && formaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro);

                var parcelas = pagamento.MovimentoFormaPagamentoParcela.OrderBy(o => o.Sequencia).Select(s => new { s.Valor, s.Vencimento }).ToList();
                if (!parcelas.Any())
                {
                    var vencimento = pagamento.Vencimento ?? movimento.Emissao.AddDays(formaPagamento != null && formaPagamento.Dias.HasValue ? formaPagamento.Dias.Value : 0);
                    parcelas.Add(new { pagamento.Valor, Vencimento = vencimento });
                }

                for (int i = 0; i < parcelas.Count; i++)
                {
                    var conta = new Conta
                    {
                        GUID = Guid.NewGuid(),
                        Inclusao = agora,
                        Edicao = agora,
                        EmpresaID = movimento.EmpresaID,
                        EstabelecimentoID = movimento.EstabelecimentoID,
                        CaixaID = movimento.CaixaID,
                        MovimentoID = movimento.ID,
                        MovimentoFormaPagamentoGUID = pagamento.GUID,
                        FormaPagamentoID = pagamento.FormaPagamentoID,
                        PessoaID = movimento.PessoaID,
                        PlanoContaID = planoConta != null && planoConta.ID != 0 ? planoConta.ID : (long?)null,
                        CentroResultadoID = centroResultado != null && centroResultado.ID != 0 ? centroResultado.ID : (long?)null,
                        Documento = movimento.Codigo,
                        Historico = "Venda " + movimento.Codigo,
                        Emissao = movimento.Emissao,
                        Vencimento = parcelas[i].Vencimento,
                        Parcela = (byte)(i + 1),
                        Parcelas = (byte)parcelas.Count,
                        Tipo = (byte)Enumerador.Financeiro.ContaTipo.ContaReceber,
                        Valor = parcelas[i].Valor,
                        Total = parcelas[i].Valor,
                        TotalConta = parcelas[i].Valor,
                        Situacao = (byte)(pago ? Enumerador.Financeiro.ContaSituacao.Pago : Enumerador.Financeiro.ContaSituacao.Aberto),
                        Pagamento = pago ? movimento.Emissao : (DateTime?)null
                    };
                    context.Conta.Add(conta);
                }
            }
        }

        /// <summary>
        /// Service orders (Modalidade OrdemServico) of the establishment issued in the day range,
        /// cancelled and reversed ones left out, with their lines, items and commissions.
        /// </summary>
        public List<Movimento> GetOrdemServicoPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var cancelada = (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada;
            var estornada = (byte)Enumerador.Movimentacao.VendaSituacao.Estornada;
            return PorEmissao(OrdensServico(empresaId, estabelecimentoId), inicio.Date, DiaInteiro(fim)).Where(x => x.Situacao != cancelada && x.Situacao != estornada).ToList();
        }

        /// <summary>
        /// Like GetOrdemServicoPeriodoPorEmissao, closed (Encerrada) orders only.
        /// </summary>
        public List<Movimento> GetOrdemServicoPeriodoPorEmissaoEncerrado(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var encerrada = (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada;
            return PorEmissao(OrdensServico(empresaId, estabelecimentoId), inicio.Date, DiaInteiro(fim)).Where(x => x.Situacao == encerrada).ToList();
        }

        /// <summary>
        /// Open sales of the establishment issued in the day range, with lines, items and commissions.
        /// </summary>
        public List<Movimento> GetVendaPeriodoPorEmissaoAberto(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var aberta = (byte)Enumerador.Movimentacao.VendaSituacao.Aberta;
            return PorEmissao(VendasComItens(empresaId, estabelecimentoId), inicio.Date, DiaInteiro(fim)).Where(x => x.Situacao == aberta).ToList();
        }

        /// <summary>
        /// Closed sales of the establishment issued between the two instants, times included.
        /// </summary>
        public List<Movimento> GetVendaPeriodoPorEmissaoEncerradaComHora(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var encerrada = (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada;
            return PorEmissao(VendasComItens(empresaId, estabelecimentoId), inicio, fim).Where(x => x.Situacao == encerrada).ToList();
        }

        private static DateTime DiaInteiro(DateTime fim)
        {
            return fim.Date.AddDays(1).AddMilliseconds(-3);
        }

        private static IQueryable<Movimento> PorEmissao(IQueryable<Movimento> movimentos, DateTime inicio, DateTime fim)
        {
            return movimentos.Where(x => x.Emissao >= inicio && x.Emissao <= fim);
        }

        private IQueryable<Movimento> VendasComItens(int empresaId, long estabelecimentoId)
        {
            return Vendas(empresaId).Include(i => i.MovimentoItem.Select(s => s.Item)).Include(i => i.MovimentoComissao)
                .Where(x => x.EstabelecimentoID == estabelecimentoId);
        }

        private IQueryable<Movimento> OrdensServico(int empresaId, long estabelecimentoId)
        {
            var ordemServico = (byte)Enumerador.Movimentacao.VendaModalidade.OrdemServico;
            return VendasComItens(empresaId, estabelecimentoId).Where(x => x.Modalidade == ordemServico);
        }

        /// <summary>
        /// Records a new sale as open: stamps it and its lines and payments, takes the next code
        /// when it has none, and adds it to the context. With validarPagamento, payments below the
        /// total are refused; with atualizarEstoque, each product line takes its quantity out of
        /// stock (a shortage throws unless venderSemEstoque); outside synchronization an empty
        /// emission date becomes now. With salvar the context is saved.
        /// </summary>
        public void SalvarVenda(Movimento movimento, Usuario usuario, bool validarPagamento, bool atualizarEstoque, bool venderSemEstoque, bool sincronizacao, bool salvar, ViewModels.dbo.ConfiguracoesParametrosViewModel configuracoes)
        {
            var agora = DateTime.Now;
            if (movimento.EmpresaID == 0)
                movimento.EmpresaID = usuario.EmpresaID;
            if (movimento.EstabelecimentoID == 0)
                movimento.EstabelecimentoID = usuario.EstabelecimentoID;
            if (movimento.GUID == Guid.Empty)
                movimento.GUID = Guid.NewGuid();
            movimento.Inclusao = agora;
            movimento.Edicao = agora;
            if (!sincronizacao && movimento.Emissao == DateTime.MinValue)
                movimento.Emissao = agora;
            if (string.IsNullOrEmpty(movimento.Codigo))
                movimento.Codigo = GetProximoCodigo(movimento.EmpresaID).ToString();
            movimento.Situacao = (byte)Enumerador.Movimentacao.VendaSituacao.Aberta;

            if (validarPagamento && movimento.MovimentoFormaPagamento.Sum(s => s.Valor) < movimento.Total)
                throw new Exception("Total das formas de pagamento menor que o total da venda");

            short sequencial = 0;
            foreach (var item in movimento.MovimentoItem)
            {
                if (item.GUID == Guid.Empty)
                    item.GUID = Guid.NewGuid();
                item.Inclusao = agora;
                item.Edicao = agora;
                sequencial++;
                if (item.Sequencial == 0)
                    item.Sequencial = sequencial;

                if (atualizarEstoque)
                {
                    var produto = item.Item ?? context.Item.FirstOrDefault(f => f.ID == item.ItemID);
                    AtualizaEstoqueDesativar(true, item.Qde, movimento, produto, item, null, usuario, venderSemEstoque);
                }
            }

            foreach (var pagamento in movimento.MovimentoFormaPagamento)
            {
                if (pagamento.GUID == Guid.Empty)
                    pagamento.GUID = Guid.NewGuid();
                pagamento.Inclusao = agora;
                pagamento.Edicao = agora;
                if (pagamento.Total == 0)
                    pagamento.Total = pagamento.Valor;
            }

            if (movimento.ID == 0)
                context.Movimento.Add(movimento);

            if (salvar)
                context.SaveChanges(usuario);
        }
    }
}
