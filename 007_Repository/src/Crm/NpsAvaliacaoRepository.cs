/*
 * Reads and saves NpsAvaliacao records and their NpsAvaliacaoPergunta children, limited to the
 * user's company. Salvar validates the model and checks a permission path that differs for insert
 * and edit. It then either adds a new graph or copies fields onto the stored entity and reconciles
 * its children by ID, and finally saves once. Validation problems and caught exceptions both come
 * back as a GenericSimpleResult message instead of being thrown to the caller.
 */
using Models;
using System;
using System.Data;
using System.Linq;
using Models.Crm;
using System.Collections.Generic;
using Infra.Resource;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class NpsAvaliacaoRepository : GenericRepository<NpsAvaliacao>
    {
        public NpsAvaliacaoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns only the active records of the given company as id/name pairs sorted by name;
        /// the query is deferred and runs when the caller enumerates it.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivoComboBox(int empresaId)
        {
            return context.NpsAvaliacao.Where(w => w.EmpresaID == empresaId && w.Ativo).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public GenericSimpleResult Salvar(NpsAvaliacao model, Models.Seguranca.Usuario usuario)
        {
            // Success stays false unless the save at the end is reached, so every early return and
            // every caught exception reports failure through Message.
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // Validation failures return at once with a message instead of throwing; a Nome of
                // exactly 80 characters passes and 81 does not.
                if (String.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Atenção: Campo Nome Obrigatório";
                    return result;
                }
                if (model.Nome.Length > 80)
                {
                    result.Message = "Limite do campo Nome é 80 caracteres";
                    return result;
                }

                // A conclusion date is required only when TemFim is set; without TemFim, Fim is
                // cleared on edit.
                if (model.TemFim)
                    if (model.Fim == null) { result.Message = "Campo Conclusão Obrigatório"; return result; }

                var rpsAutorizacao = new Seguranca.AutorizacaoRepository(context);
                if (model.ID == 0)
                {
                    // Insert and edit are authorized against different paths; a denial throws and
                    // the catch below turns it into the result message.
                    if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/NpsAvaliacao/Novo"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();
                    // The company comes from the user and not from the posted model, so a new
                    // record always belongs to the caller's company.
                    model.EmpresaID = usuario.EmpresaID;

                    // Each new child question gets the same stamps as the parent before the whole
                    // graph is added.
                    foreach (var item in model.NpsAvaliacaoPergunta)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                    }
                    context.NpsAvaliacao.Add(model);
                }
                else
                {
                    if (!rpsAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/NpsAvaliacao/Editar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var entity = ObterPorId(model.ID);
                    // A record from another company gets the same unauthorized message as a
                    // missing one.
                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    entity.Nome = model.Nome;
                    entity.Edicao = DateTime.Now;
                    entity.Ativo = model.Ativo;
                    entity.Inicio = model.Inicio;
                    if (model.TemFim) entity.Fim = model.Fim.Value;
                    else entity.Fim = null;

                    // Stored questions whose ID is absent from the posted list are deleted;
                    // walking backwards keeps the remaining indexes valid if removal also drops
                    // the item from the collection. Example: stored IDs 5 and 7, posted 7 plus one
                    // with ID 0, gives 5 removed, 7 updated and one added.
                    for (int i = entity.NpsAvaliacaoPergunta.Count - 1; i >= 0; i--)
                        if (model.NpsAvaliacaoPergunta.All(x => x.ID != entity.NpsAvaliacaoPergunta.ElementAt(i).ID))
                            context.NpsAvaliacaoPergunta.Remove(entity.NpsAvaliacaoPergunta.ElementAt(i));

                    foreach (var item in model.NpsAvaliacaoPergunta)
                    {
                        NpsAvaliacaoPergunta npa = item.ID == 0 ? new NpsAvaliacaoPergunta() :
                            entity.NpsAvaliacaoPergunta.FirstOrDefault(x => x.ID == item.ID);
                        // A posted nonzero ID that is not among the stored children yields null
                        // and is skipped rather than created.
                        if (npa != null)
                        {
                            npa.Edicao = DateTime.Now;
                            npa.PerguntaID = item.PerguntaID;

                            if (item.ID == 0)
                            {
                                npa.Inclusao = DateTime.Now;
                                npa.GUID = Guid.NewGuid();
                                entity.NpsAvaliacaoPergunta.Add(npa);
                            }
                        }
                    }
                }
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception e)
            {
                // Any exception, including the authorization ones, is converted to a message by
                // InnerException.Exception.
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }
    }
}
