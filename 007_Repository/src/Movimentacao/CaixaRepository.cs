/*
 * Reads and updates cash register sessions (Caixa) through one Entity Framework context, with a
 * session counted as open while its Conclusao is null. Query methods filter by company, front
 * (FrenteCaixa), person, establishment or date range, and some return detached copies. AbrirCaixa
 * validates the front and payment forms and passes the prepared session to Novo. FecharCaixa finds
 * the session by GUID or as the user's open session, works out expected and counted amounts per
 * payment form, stamps the conclusion and saves. Helper repositories are built on the same
 * context, so everything they load is tracked and saved together.
 */
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Financeiro;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Financeiro;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// The context passed to the base is the one every query here and every helper repository
        /// created below work on.
        /// </summary>
        public CaixaRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Obtém um Caixa já com os CaixaValor
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Caixa ObterCaixaComInclude(long id)
        {
            // Include loads the CaixaValor collection in the same query. The result is null when
            // no id matches, and unlike ObterPorIdDetachado there is no company filter.
            return context.Caixa.Include(i => i.CaixaValor).FirstOrDefault(f => f.ID == id);
        }

        public Caixa GetPorFrenteCaixa(int frenteCaixaId, int empresaId)
        {
            // There is no Conclusao filter, so an open or a closed session can be returned, and
            // FirstOrDefault without ordering does not fix which of several matches comes back.
            return context.Caixa.FirstOrDefault(x => x.FrenteCaixaID == frenteCaixaId && x.EmpresaID == empresaId);
        }

        public Caixa GetCaixaAbertoPorPessoa(long pessoaId, int empresaId, byte tipo)
        {
            // The tipo is matched on the linked FrenteCaixa, not on the Caixa itself.
            return context.Caixa.FirstOrDefault(x => x.PessoaID == pessoaId &&
            x.EmpresaID == empresaId &&
            x.Conclusao == null &&
            x.FrenteCaixa.Tipo == tipo);
        }

        public Caixa GetCaixaAbertoPorPessoa(long pessoaId, int empresaId, long estabelecimentoId, byte tipo)
        {
            // Sessions with no establishment are dropped by the null check before Value is
            // compared.
            return context.Caixa.FirstOrDefault(w => w.PessoaID == pessoaId &&
            w.EmpresaID == empresaId &&
            w.Conclusao == null &&
            w.EstabelecimentoID != null && w.EstabelecimentoID.Value == estabelecimentoId &&
            w.FrenteCaixa.Tipo == tipo);
        }

        public Caixa GetCaixaAbertoPorFrenteCaixaPorPessoa(int frenteCaixaId, long pessoaId, int empresaId, byte tipo)
        {
            // Same filter as GetCaixaAbertoPorPessoaPorFrenteCaixa below, with the parameters in a
            // different order.
            return context.Caixa.FirstOrDefault(x => x.FrenteCaixaID == frenteCaixaId && x.PessoaID == pessoaId &&
            x.EmpresaID == empresaId &&
            x.Conclusao == null &&
            x.FrenteCaixa.Tipo == tipo);
        }

        public Caixa GetCaixaAbertoPorPessoaPorFrenteCaixa(long pessoaId, int empresaId, byte tipo, int frenteCaixaId)
        {
            // FecharCaixa uses this as its fallback when no session matches the model's GUID.
            return context.Caixa.FirstOrDefault(x => x.PessoaID == pessoaId && x.EmpresaID == empresaId &&
            x.Conclusao == null &&
            x.FrenteCaixa.Tipo == tipo && x.FrenteCaixaID == frenteCaixaId);
        }

        /// <summary>
        /// Obtém todos os Caixas que estão aberto da empresa
        /// </summary>
        /// <param name="empresaId"></param>
        /// <returns></returns>
        public List<Caixa> GetCaixasAbertos(int empresaId)
        {
            return context.Caixa.Where(x => x.Conclusao == null && x.EmpresaID == empresaId).ToList();
        }

        public List<Caixa> GetCaixasPorPeriodo(DateTime inicio, DateTime fim, int empresaId, IEnumerable<long> estabelecimentosId)
        {
            // Only closed sessions are returned, including those concluded at any time on the
            // final day.
            DateTime fimExclusivo = fim.Date.AddDays(1);
            // With fim at any hour of day D, fimExclusivo is midnight at the start of D+1, so a
            // conclusion at 23:59 on D passes and one at midnight of D+1 does not. inicio.Date
            // drops the start time, and the newest start comes first.
            return context.Caixa.Where(w => w.Conclusao != null &&
            w.Inicio >= inicio.Date && w.Conclusao.Value < fimExclusivo &&
            w.EmpresaID == empresaId && w.EstabelecimentoID != null && estabelecimentosId.Contains(w.EstabelecimentoID.Value)).OrderByDescending(x => x.Inicio).ToList();
        }

        public List<Caixa> GetCaixasPorPeriodoPendentes(DateTime inicio, DateTime fim, int empresaId, IEnumerable<long> estabelecimentosId)
        {
            DateTime fimExclusivo = fim.Date.AddDays(1);
            // Same range as GetCaixasPorPeriodo, narrowed to sessions whose Situacao is 0.
            return context.Caixa.Where(w => w.Conclusao != null &&
            w.Inicio >= inicio.Date && w.Conclusao.Value < fimExclusivo && w.EmpresaID == empresaId && w.Situacao == 0 && w.EstabelecimentoID != null && estabelecimentosId.Contains(w.EstabelecimentoID.Value)).OrderByDescending(x => x.Inicio).ToList();
        }

        public List<Caixa> GetTodosCaixasPorPeriodoInicio(DateTime inicio, DateTime fim, int empresaId)
        {
            // The dates are rebuilt from their year, month and day to cover the whole of the first
            // and last day.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // The upper bound is compared with <=, so a session started at 23:59:59.997 on the
            // last day still matches.
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Only Inicio is filtered, so open and closed sessions are both returned, unordered.
            return context.Caixa.Where(x => x.EmpresaID == empresaId && x.Inicio.CompareTo(dataInicio) >= 0 && x.Inicio.CompareTo(datafim) <= 0).ToList();
        }

        public List<Caixa> GetTodosCaixasPorPeriodoInicioPorEstabelecimento(DateTime inicio, DateTime fim, int empresaId, IEnumerable<long> estabelecimentosId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Same start-date window as GetTodosCaixasPorPeriodoInicio, narrowed to the given
            // establishments.
            return context.Caixa.Where(w => w.EmpresaID == empresaId && w.Inicio.CompareTo(dataInicio) >= 0 && w.Inicio.CompareTo(datafim) <= 0 && estabelecimentosId.Contains(w.EstabelecimentoID.Value)).ToList();
        }

        public List<Caixa> GetTodosCaixasPorPeriodoConclusao(DateTime inicio, DateTime fim, int empresaId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            // Filtering on the Conclusao window returns closed sessions only.
            return context.Caixa.Where(x => x.EmpresaID == empresaId && x.Conclusao != null
            && x.Conclusao.Value.CompareTo(dataInicio) >= 0 && x.Conclusao.Value.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Obtém um caixa que não pertence ao DBContext
        /// </summary>
        /// <param name="id"></param>
        /// <param name="empresaId"></param>
        /// <returns></returns>
        public Caixa ObterPorIdDetachado(Int64 id, int empresaId)
        {
            // AsNoTracking leaves the entity unattached, so changes made to it are not written by
            // a later SaveChanges unless it is attached first.
            return context.Caixa.AsNoTracking().FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Obtém um caixa pelo Guid que não pertence ao DBContext
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="empresaId"></param>
        /// <returns></returns>
        public Caixa ObterPorGuidDetachado(Guid guid, int empresaId)
        {
            // Same as ObterPorIdDetachado but matched by GUID within the company.
            return context.Caixa.AsNoTracking().FirstOrDefault(x => x.GUID == guid && x.EmpresaID == empresaId);
        }

        public List<Caixa> GetCaixasSemSincronizarTotalmente(int empresaId)
        {
            // The filter uses SincronizacaoFecharStatus and empresaId.
            return context.Caixa.Where(x => x.SincronizacaoFecharStatus == 0 && x.EmpresaID == empresaId).ToList();
        }

        /// <summary>
        /// Verifica se o caixa está aberto pelo usuario id
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public bool VerificaCaixaAberto(Usuario usuario, byte tipo = 0)
        {
            // PessoaID.Value throws when the user has no PessoaID. With the default tipo of 0,
            // only fronts of that type are checked, and any open session of that type counts,
            // whatever its front.
            var caixa = context.Caixa.FirstOrDefault(x => x.Conclusao == null && x.EmpresaID == usuario.EmpresaID && x.PessoaID == usuario.PessoaID.Value && x.FrenteCaixa.Tipo == tipo);
            if (caixa == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Abre o Caixa caso ele não esteja aberto
        /// </summary>
        /// <param name="caixa"></param>
        /// <param name="usuario"></param>
        /// <param name="verificaCaixaAberto"></param>
        /// <exception cref="Exception"></exception>
        public bool AbrirCaixa(Caixa caixa, Usuario usuario, bool verificaCaixaAberto = true)
        {
            // The checks run in order: front chosen, front in the user's company, front active,
            // then optionally no open session of the same type. Any failure throws before Novo,
            // and success always returns true.
            try
            {
                if (caixa.FrenteCaixaID == 0)
                {
                    throw new Exception("Selecione o Frente de Caixa");
                }

                FrenteCaixaRepository repFrenteCaixa = new FrenteCaixaRepository(context);
                FrenteCaixa frenteCaixa = repFrenteCaixa.ObterPorId(caixa.FrenteCaixaID);
                if (frenteCaixa == null || frenteCaixa.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Frente de Caixa não encontrado");

                }

                if (!frenteCaixa.Ativo)
                {
                    throw new Exception("Frente de Caixa não se encontra ativo: "+ frenteCaixa.Nome);
                }

                // Passing false skips the one-open-session-per-front-type check.
                if (verificaCaixaAberto)
                {
                    if (VerificaCaixaAberto(usuario, frenteCaixa.Tipo))
                    {
                        throw new Exception("Caixa já se encontra aberto");
                    }
                }

                caixa.FrenteCaixa = frenteCaixa;
                // The session's account is taken from the front, and FecharCaixa later rejects a
                // destination equal to it.
                caixa.ContaFinanceiraID = frenteCaixa.ContaFinanceiraID;
                caixa.PessoaID = usuario.PessoaID.Value;

                // An Inicio left at its default is read as unset and replaced with now. InicioHora
                // keeps seconds, for example 14:05:33.
                if (caixa.Inicio == DateTime.MinValue)
                {
                    caixa.Inicio = DateTime.Now;
                    caixa.InicioHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                }
                // Clearing Conclusao is what makes the session count as open in every query above.
                caixa.Conclusao = null;
                caixa.ConclusaoHora = null;

                FormaPagamentoRepository repFormaPagamento = new FormaPagamentoRepository(context);

                // Each opening line must reference a payment form of the user's company, and the
                // loaded entity is attached to the line.
                foreach (var item in caixa.CaixaValor)
                {
                    var formaPagamento = repFormaPagamento.ObterPorId(item.FormaPagamentoID);

                    if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Forma de Pagamento não encontrado");
                    }
                    item.FormaPagamento = formaPagamento;
                }

                // Novo from the base repository receives the session only after every check has
                // passed.
                Novo(caixa, usuario);

                return true;
            }
            catch (Exception e)
            {
                // Any exception, including the validation messages above, is rethrown as a plain
                // Exception whose message comes from the InnerException helper.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        public bool CaixaEstaAberto(Caixa caixa, Usuario usuario)
        {
            try
            {
                // Runs the same front checks as AbrirCaixa.
                if (caixa.FrenteCaixaID == 0)
                {
                    throw new Exception("Selecione o Frente de Caixa");
                }

                FrenteCaixaRepository repFrenteCaixa = new FrenteCaixaRepository(context);
                FrenteCaixa frenteCaixa = repFrenteCaixa.ObterPorId(caixa.FrenteCaixaID);
                if (frenteCaixa == null || frenteCaixa.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Frente de Caixa não encontrado");

                }

                if (!frenteCaixa.Ativo)
                {
                    throw new Exception("Frente de Caixa não se encontra ativo: " + frenteCaixa.Nome);
                }

                // The answer is whether the user has any open session of this front's type, not
                // whether this particular caixa is open.
                return VerificaCaixaAberto(usuario, frenteCaixa.Tipo);

            }
            catch (Exception e)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        private void EscreveCaixaHistorico(Usuario usuario, Caixa caixa, string mensagem)
        {
            // CaixaID is copied from caixa, so the entry is linked to whatever ID the session
            // holds at the time.
            CaixaHistorico caixaHistorico = new CaixaHistorico()
            {
                Inclusao = DateTime.Now,
                Edicao = DateTime.Now,
                GUID = Guid.NewGuid(),
                CaixaID = caixa.ID,
                Descricao = mensagem,
                UsuarioID = usuario.Id,
            };

            // The entry only joins the navigation collection, and it is written when the context
            // is saved, as in FecharCaixa.
            caixa.CaixaHistorico.Add(caixaHistorico);
        }

        /// <summary>
        /// Obtém o caixa que está aberto passando como parâmetro Caixa.ID
        /// </summary>
        /// <param name="caixa"></param>
        /// <returns></returns>
        public Caixa CaixaAberto(Caixa caixa)
        {
            // Only caixa.ID is used, and the result is null when that session is closed or does
            // not exist.
            return context.Caixa.FirstOrDefault(f => f.ID == caixa.ID && f.Conclusao == null);
        }

        /// <summary>
        /// Realiza o fechamento do Caixa
        /// </summary>
        /// <param name="model"></param>
        /// <param name="usuario"></param>
        /// <param name="tipo"></param>
        public bool FecharCaixa(Caixa model, Usuario usuario, byte tipo = 0)
        {
            // Steps: check the destination account, resolve the front, locate the session, rebuild
            // the per-payment-form values, stamp the conclusion, and save once at the end.
            try
            {

                ContaFinanceiraRepository repContaFinanceira = new ContaFinanceiraRepository(context);
                ContaFinanceira contaFinanceira = repContaFinanceira.ObterPorId(model.ContaFinanceiroDestinoID);
                // The destination account must exist and belong to the user's company.
                if (contaFinanceira == null || contaFinanceira.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Conta Financeira não encontrado");

                }

                Caixa caixa;

                // When the model arrives without FrenteCaixa, the front is loaded, validated and
                // checked for an open session here. When it arrives with one, only its ID is
                // copied and that open check is skipped.
                if (model.FrenteCaixa == null)
                {
                    FrenteCaixaRepository repFrenteCaixa = new FrenteCaixaRepository(context);
                    FrenteCaixa frenteCaixa = repFrenteCaixa.ObterPorId(model.FrenteCaixaID);
                    if (frenteCaixa == null || frenteCaixa.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Frente de Caixa não encontrado");

                    }

                    model.FrenteCaixaID = frenteCaixa.ID;
                    model.FrenteCaixa = frenteCaixa;

                    if (!VerificaCaixaAberto(usuario, frenteCaixa.Tipo))
                    {
                        throw new Exception("Caixa não se encontra aberto");
                    }

                }
                else
                {
                    model.FrenteCaixaID = model.FrenteCaixa.ID;
                }


                // The GUID lookup has no Conclusao or company filter. It can therefore find an
                // already closed session.
                caixa = context.Caixa.FirstOrDefault(f => f.GUID == model.GUID);

                if (caixa == null)
                {
                    var pessoaId = usuario.PessoaID;
                    // pessoaId.Value throws when the user has no PessoaID.
                    caixa = GetCaixaAbertoPorPessoaPorFrenteCaixa(pessoaId.Value, usuario.EmpresaID, model.FrenteCaixa.Tipo, model.FrenteCaixaID);
                    if (caixa == null)
                    {
                        throw new Exception("Não existe caixa aberto para este usuário");
                    }
                }

                // The model only receives ID and Observacao from the found session, and all values
                // that get saved are written to caixa.
                model.ID = caixa.ID;
                model.Observacao = caixa.Observacao;

                // ContaFinanceiraID was set from the front when the session was opened.
                if (model.ContaFinanceiroDestinoID == caixa.ContaFinanceiraID)
                {
                    throw new Exception("Conta Financeira Destino não pode ser a mesma do Caixa");
                }

                #region Validar ValorConclusao conforme o model

                // Sangria and suprimento totals cover the whole session and are applied only to
                // payment forms of Tipo 0.
                decimal valorTotalSangria = GetSangrias(caixa).Sum(x => x.Valor);
                decimal valorTotalSuprimento = GetSuprimentos(caixa).Sum(x => x.Valor);

                FormaPagamentoRepository repFormaPagamento = new FormaPagamentoRepository(context);

                // This list can hold several rows per payment form, which are summed below.
                List<FormaPagamentoViewModel> contaPorCaixaPorFormaPagamento = GetContasPorCaixaPorFormaPagamento(caixa.ID, usuario);

                foreach (var item in model.CaixaValor)
                {
                    var formaPagamento = repFormaPagamento.ObterPorId(item.FormaPagamentoID);

                    if (formaPagamento == null || formaPagamento.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Forma de Pagamento não encontrado");
                    }

                    // Rows for one form of 100 and 50 give 150, and a form with no rows gives 0.
                    decimal valorConclusao = contaPorCaixaPorFormaPagamento.Any() ? contaPorCaixaPorFormaPagamento.Where(y => y.ID == item.FormaPagamentoID).Sum(y => y.Valor) : 0;

                    if (formaPagamento.Tipo == 0)
                    {
                        // For example, 150 counted plus 20 suprimento minus 30 sangria gives 140.
                        valorConclusao = (valorConclusao + valorTotalSuprimento) - valorTotalSangria;
                    }
                    else if (formaPagamento.Tipo == 6)
                    {
                        // For Tipo 6 the expected value is taken from the model instead of the
                        // computed one, and every other type keeps the computed sum.
                        valorConclusao = item.ValorConclusao;
                    }

                    if (caixa.CaixaAutomatico && item.ValorInformado == 0)
                    {
                        // On an automatic session, a zero informed amount is replaced by the
                        // expected one, so a new line's difference becomes 0.
                        item.ValorInformado = valorConclusao;
                    }

                    decimal valorDifenreca = item.ValorInformado - valorConclusao;

                    CaixaValor cv = caixa.CaixaValor.FirstOrDefault(x => x.FormaPagamentoID == item.FormaPagamentoID);

                    if (cv == null)
                    {
                        // For a new line the difference is informed minus expected, so 130
                        // informed against 140 expected gives -10.
                        cv = new CaixaValor();
                        cv.FormaPagamentoID = item.FormaPagamentoID;
                        cv.ValorConclusao = valorConclusao;
                        cv.ValorInformado = item.ValorInformado;
                        cv.ValorDiferenca = valorDifenreca;

                        caixa.CaixaValor.Add(cv);
                    }
                    else
                    {
                        // For an existing line the difference is measured against the opening
                        // amount plus the expected one, so ValorInicio 50, expected 140 and
                        // informed 200 give 10. ValorConclusao is still stored without
                        // ValorInicio.
                        decimal valorInicio = cv.ValorInicio + valorConclusao;
                        valorDifenreca = item.ValorInformado - valorInicio;

                        cv.ValorConclusao = valorConclusao;
                        cv.ValorInformado = item.ValorInformado;
                        cv.ValorDiferenca = valorDifenreca;
                    }

                    // Because this sits inside the loop, one history entry is added for each item
                    // in model.CaixaValor.
                    if (caixa.CaixaAutomatico)
                    {
                        EscreveCaixaHistorico(usuario, caixa, "Caixa Automático às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Nome);
                    }
                    else if (caixa.CaixaFechamentoManual)
                    {
                        EscreveCaixaHistorico(usuario, caixa, "Caixa Fechado Manualmente às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Nome);
                    }

                    cv.FormaPagamento = formaPagamento;
                }

                #endregion

                caixa.ContaFinanceiroDestinoID = model.ContaFinanceiroDestinoID;

                // The GUID lookup can only yield a different GUID through the fallback, so a model
                // with a non-empty GUID that matched no row fails here. This runs before
                // SaveChanges, so nothing from this call is saved.
                if (model.GUID != Guid.Empty && caixa.GUID != model.GUID)
                {
                    throw new Exception("Caixa diferentes, caixa encontrado " + caixa.GUID.ToString() + " caixa recebido " + model.GUID.ToString());
                }

                // Conclusion values sent in the model take priority, and otherwise the current
                // time is used.
                if (model.Conclusao != null)
                {
                    caixa.Conclusao = model.Conclusao;
                }
                if (model.ConclusaoHora != null)
                {
                    caixa.ConclusaoHora = model.ConclusaoHora.Value;
                }
                if (caixa.Conclusao == null || caixa.Conclusao == DateTime.MinValue)
                {
                    caixa.Conclusao = DateTime.Now;
                    // The "HH:mm" format drops seconds, so 14:05:33 is stored as 14:05:00.
                    caixa.ConclusaoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                }
                // This covers a model that sent Conclusao but no ConclusaoHora.
                if (caixa.ConclusaoHora == null)
                {
                    caixa.ConclusaoHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                }

                // One SaveChanges call writes the session, its CaixaValor lines and the history
                // entries tracked by the shared context.
                context.SaveChanges(usuario);

                return true;

            }
            catch (Exception e)
            {
                // Errors are wrapped the same way as in AbrirCaixa.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }

        }
    }
}
