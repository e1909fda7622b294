/*
 * Keeps templates for production-order batches and turns a template line into a production order.
 * The combo query lists the templates of one company and establishment. Salvar stamps the user's
 * company and establishment onto the model, validates through ModeloLoteOrdemProducaoBusiness,
 * checks one permission, and then inserts or synchronizes the stored template and its item lines
 * inside a transaction. ModeloParaOrdemProducao reads the catalogue item and its composition to
 * build a new, unsaved OrdemProducao with one finished-item line and one raw-material line per
 * component.
 */
using Dapper;
using Feature.Business;
using Feature.Business.Manufatura;
using Infra.Resource;
using Models;
using Models.Manufatura;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Transactions;
using ViewModels.Componente;
using Repository.Seguranca;

namespace Repository.Manufatura
{
    /// <summary>
    /// Relies on GenericRepository for context, Novo and ObterPorId.
    /// </summary>
    public class ModeloLoteOrdemProducaoRepository : GenericRepository<ModeloLoteOrdemProducao>
    {
        public ModeloLoteOrdemProducaoRepository(EntitiesContext context) : base(context) { }


        /// <summary>
        /// Unlike areas, templates must match the establishment exactly; there is no fallback for a
        /// null establishment.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            return context.ModeloLoteOrdemProducao.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns Success true only after commit; validation, permission and company failures
        /// return a message.
        /// </summary>
        public GenericSimpleResult Salvar(ModeloLoteOrdemProducao model, Usuario usuario)
        {
            var simpleResult = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Company and establishment come from the user and overwrite whatever the
                    // caller sent, before validation runs.
                    model.EmpresaID = usuario.EmpresaID;
                    model.EstabelecimentoID = usuario.EstabelecimentoID;

                    //  Validar os campos
                    var validarCamposResult = ModeloLoteOrdemProducaoBusiness.ValidaDadosParaSalvar(model);
                    // The business validation's message is passed through unchanged.
                    if (!validarCamposResult.Success)
                    {
                        simpleResult.Message = validarCamposResult.Message;
                        return simpleResult;
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // Insert and edit are both authorized under the AgendaProducao view path.
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/AgendaProducao/Visualizar", ""))
                    {
                        simpleResult.Message = "Atenção: Você não tem autorização para esta ação";
                        return simpleResult;
                    }

                    if (model.ID == 0)
                    {
                        // For a new template, Novo persists the model along with whatever item
                        // lines it carries.
                        this.Novo(model, usuario);

                    }
                    else
                    {
                        // Loads the tracked template with its lines, so removals and edits below
                        // are picked up by SaveChanges.
                        var entity = ObterPorId(model.ID);

                        if (entity != null && entity.EmpresaID != usuario.EmpresaID)
                        {
                            simpleResult.Message = "Atenção: Você não tem autorização para esta ação";
                            return simpleResult;
                        }

                        // The establishment comes from the user stamp above, not from the client.
                        entity.Nome = model.Nome;
                        entity.EstabelecimentoID = model.EstabelecimentoID;

                        #region Itens

                        //  Deletar Itens
                        for (int i = entity.ModeloLoteOrdemProducaoItem.Count - 1; i >= 0; i--)
                        {
                            // Walks from the end so indices still point at the intended elements
                            // as removals shrink the collection; a stored line is deleted when no
                            // incoming line has its ID.
                            if (model.ModeloLoteOrdemProducaoItem.All(x => x.ID != entity.ModeloLoteOrdemProducaoItem.ElementAt(i).ID))
                            {
                                // Removal marks the line deleted in the context; the delete
                                // happens at SaveChanges.
                                context.ModeloLoteOrdemProducaoItem.Remove(entity.ModeloLoteOrdemProducaoItem.ElementAt(i));

                            }
                        }

                        // Inserir/Editar
                        foreach (var modeloPlanilhaItem in model.ModeloLoteOrdemProducaoItem)
                        {
                            // ID 0 creates a new line; otherwise the stored line with that ID is
                            // reused, and an ID not found on this template gives null and is
                            // skipped.
                            ModeloLoteOrdemProducaoItem modeloOPItem = modeloPlanilhaItem.ID == 0 ? new ModeloLoteOrdemProducaoItem() : entity.ModeloLoteOrdemProducaoItem.FirstOrDefault(x => x.ID == modeloPlanilhaItem.ID);
                            if (modeloOPItem != null)
                            {
                                // Every field of the line is overwritten from the incoming data,
                                // and the line is re-linked to this template.
                                modeloOPItem.ModeloLoteOrdemProducaoID = entity.ID;
                                modeloOPItem.ItemID = modeloPlanilhaItem.ItemID;
                                modeloOPItem.SetorEntradaID = modeloPlanilhaItem.SetorEntradaID;
                                modeloOPItem.SetorSaidaID = modeloPlanilhaItem.SetorSaidaID;
                                modeloOPItem.PessoaID = modeloPlanilhaItem.PessoaID;
                                modeloOPItem.ManufaturaAreaID = modeloPlanilhaItem.ManufaturaAreaID;
                                modeloOPItem.ManufaturaPrioridadeID = modeloPlanilhaItem.ManufaturaPrioridadeID;
                                modeloOPItem.Qde = modeloPlanilhaItem.Qde;

                                // Only new lines need adding, since existing ones are already
                                // tracked in the collection.
                                if (modeloPlanilhaItem.ID == 0)
                                    entity.ModeloLoteOrdemProducaoItem.Add(modeloOPItem);
                            }

                        }

                        #endregion

                        // Writes the header rename, the deleted lines, the edited lines and the
                        // new lines in one call.
                        context.SaveChanges(usuario);

                    }

                    // Commits both branches; an early return before this point rolls back on
                    // dispose.
                    transaction.Commit();
                    simpleResult.Success = true;
                    return simpleResult;
                }
                catch (Exception e)
                {
                    // Any exception becomes the returned message, and nothing is committed.
                    simpleResult.Message = Infra.Resource.InnerException.Exception(e, false);

                    return simpleResult;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Builds an OrdemProducao in memory only; the order is not added to the context, and
        /// saving it is left to the caller.
        /// </summary>
        public OrdemProducao ModeloParaOrdemProducao(ModeloLoteOrdemProducaoItem item, Usuario usuario)
        {
            // DateTime.Now is read separately for each emission field, and the date strings follow
            // the current culture's short date format.
            var OP = new OrdemProducao();

            OP.ID = 0; //  Gerar novo id
            OP.EmpresaID = usuario.EmpresaID;
            OP.EstabelecimentoID = usuario.EstabelecimentoID;
            OP.Emissao = DateTime.Now;
            OP.EmissaoData = DateTime.Now.ToShortDateString();
            OP.EmissaoHora = DateTime.Now.ToString("HH:mm");

            // Start and expected completion dates are formatted the same way, and their times are
            // copied as they are.
            OP.InicioData = item.Inicio.ToShortDateString();
            OP.InicioHora = item.InicioHora;
            OP.PrevisaoConclusaoData = item.PrevisaoConclusao.ToShortDateString();
            OP.PrevisaoConclusaoHora = item.PrevisaoConclusaoHora;
            OP.ColaboradorID = item.PessoaID;
            OP.ManufaturaAreaID = item.ManufaturaAreaID;
            OP.ManufaturaPrioridadeID = item.ManufaturaPrioridadeID;

            // The item is searched only within the user's company.
            var itemDoOP = context.Item.FirstOrDefault(f => f.ID == item.ItemID && f.EmpresaID == usuario.EmpresaID);

            // The finished item enters the template line's SetorEntradaID, with its cost and
            // principal unit of measure taken from the catalogue item.
            var opItemTroca = new OrdemProducaoItem();
            opItemTroca.ItemID = item.ItemID;
            opItemTroca.QdePlanejada = item.Qde;
            opItemTroca.SetorID = item.SetorEntradaID;
            opItemTroca.Custo = itemDoOP.CustoTotal;
            var imPrinc = itemDoOP.ItemMedida.FirstOrDefault(f => f.Principal == true);
            opItemTroca.MedidaID = imPrinc.MedidaID;

            OP.OrdemProducaoItem.Add(opItemTroca);

            // Each composition entry becomes a raw material; for example, a component Qtde of 2.5
            // and a line Qde of 4 give a QdePlanejada of 10.
            foreach (var comp in itemDoOP.ItemComposicao)
            {
                var opMatPrima = new OrdemProducaoMateriaPrima();

                opMatPrima.ItemID = comp.ProdutoID;
                // Raw materials are drawn from the line's SetorSaidaID, while the finished item
                // goes to SetorEntradaID.
                opMatPrima.SetorID = item.SetorSaidaID;
                // The composition quantity is multiplied by the line quantity Qde.
                opMatPrima.QdePlanejada = comp.Qtde * item.Qde;
                // Cost and unit come from the component item's CustoTotal and its principal
                // ItemMedida.
                opMatPrima.Custo = comp.Item.CustoTotal;
                var imPrincMat = comp.Item.ItemMedida.FirstOrDefault(f => f.Principal == true);
                opMatPrima.MedidaID = imPrincMat.MedidaID;

                OP.OrdemProducaoMateriaPrima.Add(opMatPrima);
            }

            // The order keeps ID 0, which marks it as a new record.
            return OP;

        }
    }
}
