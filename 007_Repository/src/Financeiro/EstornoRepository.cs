/*
 * Records reversals (Estorno) of payable or receivable accounts and lists them by inclusion date.
 * Salvar loads the selected accounts of the user's company, checks the reversal permission, then
 * creates and saves one Estorno header to obtain its ID. For each account it marks the settled
 * payments as reversed, flags the matching payment item, and adds a Conferencia movement built by
 * ConferenciaRepository. Everything runs in one transaction, committed only after every account is
 * processed. Any exception is rethrown as a new Exception with the text from
 * Infra.Resource.InnerException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using ViewModels.Financeiro;
using Models.Seguranca;
using Models.Financeiro;
using Repository.Seguranca;

namespace Repository.Financeiro
{
    public class EstornoRepository : GenericRepository<Estorno>
    {

        public EstornoRepository(EntitiesContext context) : base(context) { }

        public IList<Estorno> GetPorPeriodoInclusao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            // Widens the range to whole days. It starts at midnight and ends at 23:59:59.997, the
            // last SQL Server datetime value before the next day, so a fim of 10:00 still covers
            // the rest of that day.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Both bounds are inclusive, and the establishment must also match.
            return context.Estorno.Where(x => x.EmpresaID == empresaID && (x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0) && x.EstabelecimentoID == estabelecimentoID).ToList();
        }


        public void Salvar(EstornoViewModel model, Usuario usuario)
        {

            using (var dbContextTransaction = context.Database.BeginTransaction())
            {

                try
                {

                    // This stays a deferred query, so each later Any, FirstOrDefault, Count and
                    // the foreach sends it to the database again, always filtered to the user's
                    // company.
                    var contasDebsEstornando = context.Conta.Where(x => model.Ids.Contains(x.ID) && x.EmpresaID == usuario.EmpresaID);
                    if (!contasDebsEstornando.Any())
                    {
                        throw new Exception("Nenhuma Conta encontrada");
                    }


                    // The first account sets the initial permission check; each account's own type
                    // is checked again, with its status code and reason, when it is reversed.
                    var conta = contasDebsEstornando.FirstOrDefault();
                    if (conta == null || conta.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Nenhuma Conta encontrada");
                    }


                    var arep = new AutorizacaoRepository(context);
                    var situacao = (byte)4;

                    var descMotivo = "Estorno de Contas a Pagar";
                    var autorizado = false;
                    // Type 1 is checked against the payable route, and every other type against
                    // the receivable route.
                    if (conta.Tipo == 1)
                    {

                        autorizado = arep.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaPagar/Estornar");
                    }
                    else
                    {
                        autorizado = arep.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ContaReceber/Estornar");
                        situacao = (byte)3;
                        descMotivo = "Estorno de Contas a Receber";
                    }


                    if (!autorizado)
                    {

                        throw new Exception("Você não tem autorização para estornar");
                    }


                    var estorno = new Estorno();

                    estorno.EmpresaID = usuario.EmpresaID;
                    // Establishment and type are copied from the first account only.
                    estorno.EstabelecimentoID = contasDebsEstornando.FirstOrDefault().EstabelecimentoID;
                    estorno.Tipo = contasDebsEstornando.FirstOrDefault().Tipo;
                    // Convert.ToByte throws when there are more than 255 accounts, and the catch
                    // below rewraps that error.
                    estorno.QtdeContas = Convert.ToByte(contasDebsEstornando.Count());
                    estorno.Total = 0;
                    estorno.Motivo = model.Motivo;
                    estorno.UsuarioAutorizacaoID = usuario.Id;
                    context.Estorno.Add(estorno);
                    // Saved now so that estorno.ID exists before payments and Conferencia rows
                    // reference it.
                    context.Save();


                    var conferenciaRepository = new ConferenciaRepository(context);

                    foreach (var conta2 in contasDebsEstornando)
                    {

                        // Only payments with Situacao 1 are reversed. An account with none aborts
                        // the whole reversal.
                        var contasPagamentoAEstornar = conta2.ContaPagamento.Where(x => x.Situacao == 1);

                        var situacaoConta = conta2.Tipo == 1 ? (byte)4 : (byte)3;
                        var descMotivoConta = conta2.Tipo == 1 ? "Estorno de Contas a Pagar" : "Estorno de Contas a Receber";
                        if (!arep.Autorizar(usuario.GrupoPermissaoID, conta2.Tipo == 1 ? "/Financeiro/ContaPagar/Estornar" : "/Financeiro/ContaReceber/Estornar"))
                        {
                            throw new Exception("Você não tem autorização para estornar");
                        }

                        if (contasPagamentoAEstornar == null || !contasPagamentoAEstornar.Any())
                        {
                            throw new Exception("Conta de Participante " + conta2.Pessoa.CodigoNome + " não tem nenhuma conta para estornar");
                        }

                        foreach (var contaPagamento in contasPagamentoAEstornar)
                        {
                            contaPagamento.Situacao = (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Estornada;
                            contaPagamento.EstornoID = estorno.ID;

                            // Takes the payment item of the account that belongs to this
                            // particular payment.
                            var pagamentoItem = context.PagamentoItem.FirstOrDefault(x => x.ContaID == conta2.ID && x.PagamentoID == contaPagamento.PagamentoID);
                            if (pagamentoItem == null)
                            {
                                throw new Exception("Pagamento não encontrado para ser estornado");
                            }

                            pagamentoItem.Situacao = 4;

                            


                            // ContaFinanceiraID.Value throws when the payment has no financial
                            // account. The movement uses the payment total, the current time, and
                            // the status code and reason that belong to this account.
                            var conferenciaSaida = conferenciaRepository.CarregarDados(contaPagamento.ContaFinanceiraID.Value, situacaoConta, contaPagamento.Total, estorno.ID, descMotivoConta, usuario, DateTime.Now);
                            context.Conferencia.Add(conferenciaSaida);

                        }

                        // The total starts at zero and accumulates the payments reversed here.
                        estorno.Total += conta2.ContaPagamento.Where(x => x.EstornoID == estorno.ID).Sum(x => x.Total);

                        // Persists this account's changes inside the open transaction. Nothing
                        // becomes permanent until Commit.
                        context.Save();
                    }




                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {

                    // Replaces any failure, including authorization errors, with a new Exception
                    // whose message comes from the helper. In that case Commit has not run.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }

        }
    }
}
