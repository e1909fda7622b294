/*
 * Stores and reads payment conditions (CondicaoPagamento) and their instalment rows, filtered by
 * company and active status. Salvar runs inside one database transaction. It validates the
 * instalment rules and the linked discount/charge, checks the user's permission for the create or
 * edit route, and writes the entity. It then builds a JSON audit trail from old and new values and
 * saves an audit record before committing. Excluir refuses while a payment form of the user's
 * company uses the condition; otherwise it marks the condition deleted and audits it. GetParcelas
 * turns a condition's instalment rules into due dates and amounts for a given total and start
 * date.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Fiscal;
using Models.Seguranca;
using NFe.Classes;
using Repository.dbo;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ViewModels.Componente;
using ViewModels.Financeiro;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public class CondicaoPagamentoRepository : GenericRepository<CondicaoPagamento>
    {
        public CondicaoPagamentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Feeds a combo box with active conditions of one company, sorted by name. The LINQ query
        /// is deferred and runs only when enumerated, so the context must still be alive at that
        /// point.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return context.CondicaoPagamento
                .Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal)
                .Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome })
                .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Same filter as the combo list, but returns whole entities ordered by Nome, also as a
        /// deferred query.
        /// </summary>
        public IEnumerable<CondicaoPagamento> ObterTodos(int empresaId)
        {
            return context.CondicaoPagamento
                .Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal)
                .OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Validates, authorizes, persists and audits a condition in one transaction. ID 0 takes
        /// the insert path and any other ID takes the update path. Any exception propagates before
        /// Commit, so the transaction is disposed uncommitted and the entity and audit changes are
        /// rolled back together.
        /// </summary>
        public void Salvar(CondicaoPagamento condicaoPagamento, Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (condicaoPagamento.Tipo == (byte)CondicaoPagamentoParcelaTipo.ValorAcordoComParcelas)
                    {
                        // For the agreed-value-with-instalments type, a count of zero is rejected
                        // before anything is written.
                        if (condicaoPagamento.ParcelasQtde == 0)
                            throw new Exception("Qtde Parcelas não pode ser menor que 1");
                    }
                    // The 100% check applies only when no row is Saldo or ValorFixo. For example,
                    // rows of 50% and 40% sum to 90 and throw, while 50% plus a Saldo row skips
                    // the check. Only totals below 100 are rejected.
                    var parcelaIsRestante = condicaoPagamento.CondicaoPagamentoParcela.Any(a => a.Tipo == (byte)ParcelaTipo.Saldo);
                    var parcelaIsValor = condicaoPagamento.CondicaoPagamentoParcela.Any(a => a.Tipo == (byte)ParcelaTipo.ValorFixo);
                    if (!parcelaIsRestante && !parcelaIsValor)
                    {
                        // Soma de parcelas % só é executado quando nenhuma parcela for do tipo valor ou do tipo valor restante
                        if (condicaoPagamento.CondicaoPagamentoParcela.Sum(s => s.Parametro) < 100)
                            throw new Exception("Percentuais das parcelas não pode ser menor que 100%");
                    }

                    // A DescontoEncargoID of 0 is treated the same as null, meaning no
                    // discount/charge. A linked record must exist and belong to the user's
                    // company. Its name is then copied onto the condition so it is stored with it.
                    if (condicaoPagamento.DescontoEncargoID != null && condicaoPagamento.DescontoEncargoID != 0)
                    {
                        // Pegando os dados de desconto e encargo e salvando no model condicaoPagamento
                        var descontoEncargoRepository = new DescontoEncargoRepository(context);
                        var descontoEncargo = descontoEncargoRepository.ObterPorId(condicaoPagamento.DescontoEncargoID.Value);
                        if (descontoEncargo is null || descontoEncargo.EmpresaID != usuario.EmpresaID) throw new Exception("Desconto e Encargo não encontrado");
                        condicaoPagamento.DescontoEncargoNome = descontoEncargo.Nome;
                    }

                    // Preparando para action da autorização e auditoria
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);
                    var auditoriaJson = new StringBuilder();
                    var actionJson = "Financeiro/CondicaoPagamento";

                    if (condicaoPagamento.ID == 0) // Novo
                    {
                        // Creation needs the "Novo" route permission for the user's group; without
                        // it nothing is written.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CondicaoPagamento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Normalizes 0 to null before insert, so "none" is stored as null rather
                        // than 0.
                        if (condicaoPagamento.DescontoEncargoID != null)
                            if (condicaoPagamento.DescontoEncargoID == 0)
                                condicaoPagamento.DescontoEncargoID = null;

                        // The audit record below takes its key from condicaoPagamento.ID after
                        // this call, so it records whatever ID Novo leaves on the model.
                        this.Novo(condicaoPagamento, usuario);

                        auditoriaJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(condicaoPagamento, null, true));

                        // Every instalment of a new condition is logged as "Adicionado" after the
                        // condition's own fields.
                        var qtdeParcelas = condicaoPagamento.CondicaoPagamentoParcela.Count();
                        for (ushort i = 0; i < qtdeParcelas; i++)
                            auditoriaJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(condicaoPagamento.CondicaoPagamentoParcela.ElementAt(i), "Adicionado"));

                        string jsonFormatado = auditoriaJson.ToString();
                        if (jsonFormatado != string.Empty)
                        {
                            // The audit fragments are comma-separated. Trim(',') drops the stray
                            // leading and trailing commas, and the brackets turn the fragments
                            // into a JSON array, e.g. "{a},{b}," becomes "[{a},{b}]". An empty
                            // string means nothing to audit, so no audit record is created.
                            jsonFormatado = "[" + jsonFormatado.Trim(',') + "]";
                            // Auditoria
                            var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Condições de Pagamentos", actionJson, actionJson, condicaoPagamento.ID.ToString(), jsonFormatado, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    else // Alterar
                    {
                        // Editing needs the separate "Editar" route permission.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/CondicaoPagamento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The stored row must belong to the user's company; an ID from another
                        // company is reported as not found.
                        var condicaoPagamentoEntity = this.ObterPorId(condicaoPagamento.ID);
                        if (condicaoPagamentoEntity is null || condicaoPagamentoEntity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Condição de Pagamento não encontrada");

                        // Clearing the name when the ID is null lets the comparison below record
                        // the link as removed.
                        if (condicaoPagamento.DescontoEncargoID is null)
                            condicaoPagamento.DescontoEncargoNome = string.Empty;

                        // Compares the stored entity with the incoming model before any field is
                        // copied over. Running it after the copy further down would show no
                        // differences.
                        auditoriaJson.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(condicaoPagamentoEntity, condicaoPagamento));

                        var qtdeParcelasEntity = condicaoPagamentoEntity.CondicaoPagamentoParcela.Count();
                        var qtdeParcelasModel = condicaoPagamento.CondicaoPagamentoParcela.Count();
                        // Instalments are paired by position, not by ID. The first min(stored,
                        // incoming) pairs are compared, and the extra rows are logged as
                        // "Adicionado" (from the model) or "Removido" (from the entity). For
                        // example, 3 stored and 5 incoming give 3 comparisons plus 2 additions.
                        if (qtdeParcelasEntity < qtdeParcelasModel)
                        {
                            for (ushort i = 0; i < qtdeParcelasEntity; i++)
                            {
                                var parcelaAntiga = condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i);
                                var parcelaNova = condicaoPagamento.CondicaoPagamentoParcela.ElementAt(i);
                                auditoriaJson.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(parcelaAntiga, parcelaNova));
                            }
                            for (int i = qtdeParcelasEntity; i < qtdeParcelasModel; i++)
                            {
                                var parcela = condicaoPagamento.CondicaoPagamentoParcela.ElementAt(i);
                                auditoriaJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(parcela, "Adicionado"));
                            }
                        }

                        else if (qtdeParcelasEntity > qtdeParcelasModel)
                        {
                            for (ushort i = 0; i < qtdeParcelasModel; i++)
                            {
                                var parcelaAntiga = condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i);
                                var parcelaNova = condicaoPagamento.CondicaoPagamentoParcela.ElementAt(i);
                                auditoriaJson.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(parcelaAntiga, parcelaNova));
                            }
                            for (int i = qtdeParcelasModel; i < qtdeParcelasEntity; i++)
                            {
                                var parcela = condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i);
                                auditoriaJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(parcela, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < qtdeParcelasModel; i++)
                            {
                                var parcelaAntiga = condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i);
                                var parcelaNova = condicaoPagamento.CondicaoPagamentoParcela.ElementAt(i);
                                auditoriaJson.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(parcelaAntiga, parcelaNova));
                            }
                        }

                        auditoriaJson.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(condicaoPagamento.CondicaoPagamentoParcela));

                        // Atualizando models para SaveChanges executar o update no banco
                        condicaoPagamentoEntity.Nome = condicaoPagamento.Nome;
                        condicaoPagamentoEntity.Tipo = condicaoPagamento.Tipo;
                        condicaoPagamentoEntity.CustoAoMes = condicaoPagamento.CustoAoMes;
                        condicaoPagamentoEntity.GerarCustoComoPagoDespesa = condicaoPagamento.GerarCustoComoPagoDespesa;
                        condicaoPagamentoEntity.ParcelasQtde = condicaoPagamento.ParcelasQtde;

                        // Desconto e Encargo
                        condicaoPagamentoEntity.DescontoEncargoNome = condicaoPagamento.DescontoEncargoNome;
                        // Same rule as for insert: null or 0 clears both the link and the stored
                        // name.
                        if (condicaoPagamento.DescontoEncargoID != null && condicaoPagamento.DescontoEncargoID != 0)
                        {
                            condicaoPagamentoEntity.DescontoEncargoID = condicaoPagamento.DescontoEncargoID;
                            condicaoPagamentoEntity.DescontoEncargoNome = condicaoPagamento.DescontoEncargoNome;
                        }
                        else
                        {
                            condicaoPagamentoEntity.DescontoEncargoID = null;
                            condicaoPagamentoEntity.DescontoEncargoNome = "";
                        }

                        // Deletes every stored instalment whose ID is missing from the incoming
                        // list. The loop walks from the last index down, so indices not yet
                        // visited stay valid if the removal shrinks the collection.
                        for (int i = condicaoPagamentoEntity.CondicaoPagamentoParcela.Count - 1; i >= 0; i--)
                        {
                            if (condicaoPagamento.CondicaoPagamentoParcela.All(x => x.ID != condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i).ID))
                            {
                                context.CondicaoPagamentoParcela.Remove(condicaoPagamentoEntity.CondicaoPagamentoParcela.ElementAt(i));
                            }
                        }

                        foreach (var item in condicaoPagamento.CondicaoPagamentoParcela)
                        {
                            // Rows with ID 0 become new instalments attached to the entity. Rows
                            // with another ID update the stored row with that ID. An ID that is
                            // not among the stored rows yields null, so the assignments below
                            // throw and the transaction is not committed.
                            CondicaoPagamentoParcela condicaoPagamentoParcela = item.ID == 0 ? new CondicaoPagamentoParcela() : condicaoPagamentoEntity.CondicaoPagamentoParcela.FirstOrDefault(x => x.ID == item.ID);
                            condicaoPagamentoParcela.CondicaoPagamentoID = item.CondicaoPagamentoID;
                            condicaoPagamentoParcela.NumeroDias = item.NumeroDias;
                            condicaoPagamentoParcela.Parametro = item.Parametro;
                            condicaoPagamentoParcela.Tipo = item.Tipo;
                            if (item.ID == 0)
                                condicaoPagamentoEntity.CondicaoPagamentoParcela.Add(condicaoPagamentoParcela);
                        }

                        // Entity changes are saved first, and the audit record is written
                        // afterwards in the same transaction. Commit then makes both permanent at
                        // once.
                        context.SaveChanges(usuario);
                        string jsonFormatado = auditoriaJson.ToString();
                        if (jsonFormatado != string.Empty)
                        {
                            jsonFormatado = "[" + jsonFormatado.Trim(',') + "]";

                            // Auditoria
                            var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Condições de Pagamentos", actionJson, actionJson, condicaoPagamento.ID.ToString(), jsonFormatado, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception) { throw; }
                finally { transaction.Dispose(); }
            }
        }

        /// <summary>
        /// Soft delete: the row is kept with Status set to Excluido. The work runs without an
        /// explicit transaction. Any exception is rethrown as a new Exception whose message comes
        /// from the InnerException helper, so the original exception type is lost.
        /// </summary>
        public override void Excluir(CondicaoPagamento model, Usuario usuario)
        {
            try
            {
                // Verificando se condição de pagamento está informada na forma de pagamento
                var condicaoPagamentoFormaPagamento = context.FormaPagamentoCondicaoPagamento.Include(i => i.FormaPagamento).FirstOrDefault(f => f.FormaPagamento.EmpresaID == usuario.EmpresaID && f.CondicaoPagamentoID == model.ID);
                if (condicaoPagamentoFormaPagamento != null)
                {
                    throw new Exception("Essa condição de pagamento está informada na forma de pagamento: " + condicaoPagamentoFormaPagamento.FormaPagamento.Nome);
                }

                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                var actionJson = "Financeiro/CondicaoPagamento";
                // Auditoria
                var auditoriaCampoJson = "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]";
                var auditoriaRepository = new AuditoriaRepository(context);
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Condição Pagamento", actionJson, actionJson, model.ID.ToString(), auditoriaCampoJson, usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // Saves the status change together with the audit record added through the shared
                // context.
                context.SaveChangesBasic();
            }
            catch (Exception ex) { throw new Exception(Infra.Resource.InnerException.Exception(ex)); }
        }

        /// <summary>
        /// Projects conditions into anonymous objects for serialization. The discount/charge
        /// appears only as its GUID string, or "" when none is linked. Instalments expose their
        /// GUID but not their numeric ID. The navigation properties must be loaded or lazily
        /// loadable when the result is enumerated.
        /// </summary>
        public object GetJson(List<CondicaoPagamento> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Tipo,
                i.ParcelasQtde,
                i.CustoAoMes,
                i.GerarCustoComoPagoDespesa,
                i.Status,
                DescontoEncargo = i.DescontoEncargo != null ? i.DescontoEncargo.GUID.ToString() : "",
                CondicaoPagamentoParcela = i.CondicaoPagamentoParcela.Select(x => new
                {
                    x.GUID,
                    x.NumeroDias,
                    x.Parametro,
                    x.Tipo,
                })
            });
        }

        /// <summary>
        /// Walks the condition's instalment rows in collection order. Each row's due date is data
        /// plus NumeroDias. A running remainder starts at valorTotal. Example with a total of 1000:
        /// 30% gives 300, leaving 700; a fixed 200 leaves 500; then Saldo takes the last 500. Row
        /// types other than the three handled ones yield an amount of 0.
        /// </summary>
        public GenericResult<List<CondicaoPagamentoParcelasViewModel>> GetParcelas(DateTime data, decimal valorTotal, FormaPagamento formaPagamento, int condicaoPagamentoId)
        {
            var result = new GenericResult<List<CondicaoPagamentoParcelasViewModel>>();
            result.Result = new List<CondicaoPagamentoParcelasViewModel>();

            // Only links between this payment form and the requested condition count. When none
            // exists, the result returns with its message set and Success not set.
            var formaPagamentoCondicaoPagamento = formaPagamento.FormaPagamentoCondicaoPagamento.FirstOrDefault(f => f.CondicaoPagamentoID == condicaoPagamentoId);
            if (formaPagamentoCondicaoPagamento is null)
            {
                result.Message = "FormaPagamentoCondicaoPagamento não encontrado";
                return result;
            }

            byte parcela = 1;
            decimal valorRestante = valorTotal;
            foreach (var item in formaPagamentoCondicaoPagamento.CondicaoPagamento.CondicaoPagamentoParcela)
            {
                var valor = 0M;

                var objeto = new CondicaoPagamentoParcelasViewModel();
                objeto.Vencimento = data.AddDays(item.NumeroDias);
                if (item.Tipo == (byte)ParcelaTipo.ValorFixo)
                {
                    // A fixed value is checked against what remains after the earlier
                    // instalments.
                    if (valorRestante < item.Parametro)
                    {
                        // Returns early with the instalments built so far still in Result and
                        // Success not set.
                        result.Message = "Valor colocado no parametro da parcelas da condição de pagamento é maior que o valor da parcela";
                        return result;
                    }
                    valor = item.Parametro;
                }
                else if (item.Tipo == (byte)ParcelaTipo.Percentual)
                {
                    // Percentages apply to the full total, not to the remainder. For example, 30%
                    // of 1000 is 300 no matter what earlier rows took.
                    valor = (decimal)(valorTotal * item.Parametro) / 100;
                }
                else if (item.Tipo == (byte)ParcelaTipo.Saldo)
                {
                    valor = valorRestante;
                }

                valorRestante = valorRestante - valor;
                objeto.Valor = valor;
                objeto.Parcela = parcela;
                result.Result.Add(objeto);
                parcela++;
            }
            result.Success = true;

            return result;
        }
    }

   
}
