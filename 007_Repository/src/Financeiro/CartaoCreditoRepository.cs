/*
 * Lists and saves a company's credit cards and builds summary rows per card for a given month.
 * ObterDadosCartoes calls CartaoCreditoFaturaRepository for the month's bill and the previous one,
 * and ContaRepository for payables, all on this repository's context, then turns the results into
 * view models. Salvar checks the days and the linked cash account, then inserts or updates inside
 * a transaction depending on whether the ID is zero.
 */
using System;
using System.Linq;
using System.Transactions;
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;
using ViewModels.Financeiro;
using System.Collections.Generic;
using System.Data.Entity;

namespace Repository.Financeiro
{
    public class CartaoCreditoRepository : GenericRepository<Models.Financeiro.CartaoCredito>
    {
        public CartaoCreditoRepository(EntitiesContext context) : base(context) { }
        /// <summary>
        /// Returns a deferred query holding only active cards of the company, sorted by name; it
        /// runs when enumerated, so the context must still be alive at that point.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivosComboBox(int empresaId)
        {
            return context.CartaoCredito
                .Where(w => w.EmpresaID == empresaId && w.Ativo)
                .Select(s => new ComboBoxGrandeID()
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }
        public IEnumerable<Models.Financeiro.CartaoCredito> ObterTodos(int empresaId, List<long> estabelecimentoIds)
        {
            // estabelecimentoIds limits the result to those establishments, so an empty list
            // returns no cards.
            return context.CartaoCredito.Where(w => w.EmpresaID == empresaId && estabelecimentoIds.Contains(w.EstabelecimentoID) && w.Ativo).OrderBy(o => o.Nome);
        }
        /// <summary>
        /// Runs four queries for each card, so the cost grows with the number of cards passed in.
        /// </summary>
        public IEnumerable<CartaoCreditoViewModel> ObterDadosCartoes(List<Models.Financeiro.CartaoCredito> cartoes, DateTime data, int empresaId)
        {
            var lista = new List<CartaoCreditoViewModel>();

            var repCartaoCreditoFatura = new CartaoCreditoFaturaRepository(context);
            var repConta = new ContaRepository(context);
            foreach (var cartao in cartoes)
            {
                var texto = new CartaoCreditoViewModel();
                texto.ID = cartao.ID;
                texto.Nome = cartao.Nome;
                texto.Inclusao = cartao.Inclusao;
                texto.Limite = cartao.Limite;
                texto.DiaFechamento = cartao.DiaFechamento;
                texto.DiaPagamento = cartao.DiaPagamento;
                texto.Bandeira = cartao.Bandeira;
                texto.BandeiraNome = cartao.BandeiraNome;

                // Any non-cancelled bill for the month of data counts here, whether it is open or
                // closed.
                var faturaAberto = repCartaoCreditoFatura.GetFaturaCompetenciaCartaoCredito(data, cartao.ID, empresaId);
                // This query uses the month before data, so it returns the previous bill.
                // ValorFaturaAnterior therefore reflects the previous month.
                var faturaAnterior = repCartaoCreditoFatura.GetFaturaCompetenciaCartaoCredito(data.AddMonths(-1), cartao.ID, empresaId);
                var contasCompetencia = repConta.GetContaPagarPorPeriodoVencimentoCartaoCredito(data, empresaId, cartao.ID);
                var contas = repConta.GetContaPagarCartaoCredito(empresaId, cartao.ID);

                if (faturaAnterior != null)
                {
                    // A previous bill of 500 with 450 paid shows 50; when that bill is fully paid
                    // or absent, ValorFaturaAnterior keeps its default.
                    if (faturaAnterior.ValorPago < faturaAnterior.Valor) //Somente se o valor pago for menor que o valor fatura sera mostrado a fatura anterior aberta
                        texto.ValorFaturaAnterior = faturaAnterior.Valor - faturaAnterior.ValorPago;
                }

                // Once a bill exists for the month its Valor is shown; before that, the total is
                // the remaining balance of the month's payables.
                texto.ValorTotal = faturaAberto == null ? contasCompetencia.Sum(x => x.Saldo()) : faturaAberto.Valor;
                // The card query takes no date, so ValorTotalContas sums the balances of the
                // payables it returns regardless of month.
                texto.ValorTotalContas = contas.Sum(x => x.Saldo());
                texto.FaturaFechado = faturaAberto != null;
                // This is the share of the limit in use, rounded by Convert.ToInt32: 2500 against
                // a limit of 10000 gives 25, and a zero limit or zero balance gives 0.
                texto.Percentual = texto.ValorTotalContas > 0 && texto.Limite > 0 ? Convert.ToInt32((texto.ValorTotalContas / texto.Limite) * 100) : 0;

                lista.Add(texto);
            }

            return lista;
        }
        /// <summary>
        /// Returns the same kind of deferred combo query as above, narrowed to one establishment
        /// and typed as Object.
        /// </summary>
        public Object ObterTodosAtivosComboBoxPorEstabelecimento(int empresaID, long estabelecimentoID)
        {
            return context.CartaoCredito
                .Where(w => w.EmpresaID == empresaID && w.EstabelecimentoID == estabelecimentoID && w.Ativo)
                .Select(s => new ComboBoxGrandeID()
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }
        /// <summary>
        /// Inserts when cartao.ID is 0 and otherwise updates the stored card; each path checks its
        /// own permission route.
        /// </summary>
        public void Salvar(Models.Financeiro.CartaoCredito cartao, Usuario usuario, bool contrato = false)
        {
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Both days must be non-zero, and these checks run before any authorization.
                    if (cartao.DiaFechamento == 0)
                        throw new Exception("Dia Fechamento não pode ser igual a azero");

                    if (cartao.DiaPagamento == 0)
                        throw new Exception("Dia Pagamento não pode ser igual a azero");

                    var repContaFinanceira = new ContaFinanceiraRepository(context);
                    var contaFinanceira = repContaFinanceira.ObterPorId(cartao.ContaFinanceiraID);

                    if (contaFinanceira == null || contaFinanceira.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Conta Financeira não encontrado");

                    // An account flagged for PDV cash registers cannot back a card.
                    if (contaFinanceira.ContaCaixaPDV)
                        throw new Exception("Essa Conta Financeira não é permitida por ser conta para Caixa PDV");

                    var repAutorizacao = new AutorizacaoRepository(context);



                    if (cartao.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CartaoCredito/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(cartao, usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CartaoCredito/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Only the fields listed below are copied onto the loaded card, so stored
                        // fields such as the company and inclusion date stay as they were.
                        var obj = ObterPorId(cartao.ID);

                        if (obj == null || obj.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Cartão de Crédito não encontrado");

                        obj.Ativo = cartao.Ativo;
                        obj.Nome = cartao.Nome;
                        obj.Limite = cartao.Limite;
                        obj.DiaFechamento = cartao.DiaFechamento;
                        obj.DiaPagamento = cartao.DiaPagamento;
                        obj.Bandeira = cartao.Bandeira;
                        // A ContaFinanceiraID of 0 is stored as null.
                        obj.ContaFinanceiraID = cartao.ContaFinanceiraID == 0 ? (int?)null : cartao.ContaFinanceiraID;

                        context.SaveChanges(usuario);

                    }


                    dbContextTransaction.Commit();


                }
                catch (Exception e)
                {
                    // Failures are rethrown as a plain Exception, and the transaction is disposed
                    // without Commit.
                    throw new Exception(InnerException.Exception(e, false));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }
        }
    }
}
