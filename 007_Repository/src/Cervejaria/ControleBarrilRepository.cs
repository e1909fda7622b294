/*
 * Records barrel status changes. For each item ID in a comma-separated list, it adds a
 * ControleBarril entry, updates the matching Item's situation, dates and location, and writes an
 * audit entry, all inside one database transaction. A permission check runs first, and failing it
 * returns before anything is added. Changes are saved once and committed after the loop, and an
 * exception becomes a message on the result instead of propagating.
 */
using Infra.Resource;
using Models;
using Repository.Seguranca;
using System;
using Models.Cervejaria;
using Enumerador.Cervejaria;
using Models.Seguranca;
using Models.Movimentacao;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Cervejaria
{
    public class ControleBarrilRepository : GenericRepository<Models.Cervejaria.ControleBarril>
    {
        public ControleBarrilRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// The query is deferred: it filters by item and company and sorts by Data descending, so
        /// the latest movement comes first.
        /// </summary>
        public IEnumerable<Models.Cervejaria.ControleBarril> ObterTodosPorBem(long id, int empresaId)
        {
            return context.ControleBarril.Where(w => w.ItemID == id && w.EmpresaID == empresaId).OrderByDescending(o => o.Data);
        }

        public GenericSimpleResult Salvar(Models.Cervejaria.ControleBarril model, Usuario usuario)
        {
            GenericSimpleResult generic = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    // The check uses the barrel-control view path; returning here leaves the
                    // transaction uncommitted, so nothing is written.
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cervejaria/ControleBarril/Visualizar"))
                    {
                        generic.Message = "Atenção: Você não tem autorização para esta ação";
                        return generic;
                    }
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    var caminho = "/Movimentacao/Produto";
                    // Each comma-separated token becomes one barrel record. A token that is not a
                    // number makes Convert.ToInt64 throw, which ends in the catch with nothing
                    // committed.
                    foreach(var id in model.IDs.Split(','))
                    {
                        ControleBarril item = new ControleBarril();
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                        item.EmpresaID = usuario.EmpresaID;
                        // Joins the date part of Data with the time text in DataHora, so day d
                        // plus "14:30" parses to d at 14:30 in the current culture.
                        item.Data = Convert.ToDateTime(model.Data.ToShortDateString() + " " + model.DataHora);
                        item.ItemID = Convert.ToInt64(id);
                        item.Observacao = model.Observacao;
                        item.Lote = model.Lote;
                        item.Situacao = model.Situacao;
                        item.SituacaoDestino = model.SituacaoDestino;
                        item.PatrimonioAmbienteID = model.PatrimonioAmbienteID;
                        item.PessoaID = model.PessoaID;
                        item.ProdutoID = model.ProdutoID;

                        // Loads the item scoped to the user's company; the change text reads its
                        // old situation name before the next line overwrites it.
                        var produto = context.Item.FirstOrDefault(f => f.ID == item.ItemID && f.EmpresaID == usuario.EmpresaID);
                        var campo = "Alterado situação de " + produto.SituacaoBarrilNome + " para " + item.SituacaoNome + " em " + item.Data.ToString("dd/MM/yyyy HH:mm");
                        produto.Situacao = item.Situacao;
                        if (item.PatrimonioAmbienteID != null)
                            produto.BemAmbienteID = item.PatrimonioAmbienteID;
                        // For Envasado, the validity date goes onto the item, and ItemOrigemID
                        // links the item to the chosen product.
                        if (model.Situacao == (byte)BarrilSituacao.Envasado)
                        {
                            if (model.DataValidade != null)
                                item.DataValidade = Convert.ToDateTime(model.DataValidade.Value.ToShortDateString() + " " + model.DataValidadeHora);
                            produto.BemData = item.DataValidade.Value;
                            produto.ItemOrigemID = item.ProdutoID.Value;
                        }
                        else if (model.Situacao == (byte)BarrilSituacao.Destilacao || model.Situacao == (byte)BarrilSituacao.Batimento)
                        {

                        }
                        else if (model.Situacao == (byte)BarrilSituacao.Devolucao)
                        {
                            // For Devolucao, the pickup date becomes the item's date and its
                            // location returns to Casa.
                            if (model.DataRecolhido != null)
                                item.DataRecolhido = Convert.ToDateTime(model.DataRecolhido.Value.ToShortDateString() + " " + model.DataRecolhidoHora);
                            produto.BemData = item.DataRecolhido.Value;
                            produto.Localizacao = (byte)BarrilLocalizacao.Casa;
                        }
                        else if (model.Situacao == (byte)BarrilSituacao.Retornado)
                        {
                            if (model.DataRetorno != null)
                                item.DataRetorno = Convert.ToDateTime(model.DataRetorno.Value.ToShortDateString() + " " + model.DataRetornoHora);
                            produto.BemData = item.DataRetorno.Value;
                            // For Retornado, at Casa the item is tied to an environment with the
                            // person cleared; elsewhere it is the reverse, so only one of
                            // BemAmbienteID and BemPessoaID stays set.
                            if (model.Localizacao == (byte)BarrilLocalizacao.Casa)
                            {
                                produto.BemAmbienteID = item.PatrimonioAmbienteID.Value;
                                produto.BemPessoaID = null;
                            }
                            else
                            {
                                produto.BemAmbienteID = null;
                                produto.BemPessoaID = item.PessoaID.Value;
                            }
                            produto.Localizacao = model.Localizacao;
                        }

                        context.ControleBarril.Add(item);
                        // Logged as an edit of the item, with a single-field change list whose
                        // current value is the situation text built above.
                        var auditoria = auditoriaRepository.CriarAuditoria
                                         ((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao,
                                           "Produtos",
                                           caminho,
                                           caminho,
                                           produto.ID.ToString(),
                                           "[{'campo': 'Nome', 'anterior': '', 'atual': '" + campo + "'}]", usuario, null);
                        auditoriaRepository.Salvar(auditoria, usuario);
                    }
                    // A single save after the loop, then the commit, so a failure on any ID stores
                    // none of them.
                    context.SaveChangesBasic();
                    transaction.Commit();
                    generic.Success = true;
                }
                catch (Exception ex)
                {
                    // Disposing the uncommitted transaction rolls it back; the result's message is
                    // built from the exception.
                    transaction.Dispose();
                    generic.Message = InnerException.Exception(ex);
                }
            }
            return generic;
        }
    }
}
