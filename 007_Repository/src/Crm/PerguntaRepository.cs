/*
 * Reads and saves questions (Pergunta) per company, together with their option items.
 * ObterTodosComboBox and ObterPorIdEmpresaId filter by EmpresaID. Salvar works inside one
 * transaction: it checks the route permission and sends new questions to the inherited Novo. For
 * existing ones it copies the editable fields and synchronises the PerguntaItem collection by ID
 * before saving and committing.
 */
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class PerguntaRepository : GenericRepository<Pergunta>
    {

        public PerguntaRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns the company's questions as id/name pairs ordered by name, as an unexecuted query
        /// that runs when enumerated.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            var result = context.Pergunta.Where(w => w.EmpresaID == empresaId ).Select(s =>

                      new ComboBoxGrandeID()
                      {
                          id = s.ID,
                          nome = s.Nome
                      }).OrderBy(o => o.nome);

            return result;
        }

        /// <summary>
        /// Returns null when the ID does not exist or belongs to another company.
        /// </summary>
        public Pergunta ObterPorIdEmpresaId(long id, int empresaId)
        {
            return context.Pergunta.FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }


        public void Salvar(Pergunta pergunta, Usuario usuario)
        {

            using (System.Data.Entity.DbContextTransaction tran = context.Database.BeginTransaction())
            {

                try
                {

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    //Novo
                    if (pergunta.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Pergunta/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(pergunta, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/Pergunta/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var _pergunta = ObterPorId(pergunta.ID);

                        // An edit of a question owned by another company than the user's is
                        // refused as not found.
                        if (_pergunta == null || _pergunta.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Registro não encontrado");
                        }

                        // Only name, type and the description-required flag are copied from the
                        // input.
                        _pergunta.Nome = pergunta.Nome;
                        _pergunta.Tipo = pergunta.Tipo;
                        _pergunta.ObrigatorioDescricao = pergunta.ObrigatorioDescricao;

                        // Items missing from the submitted list by ID are deleted, walking from
                        // the end so the indices stay valid. Items with ID 0 are then created and
                        // appended, and the rest are updated in place. Example: stored 3 and 4,
                        // submitted 4 and 0, means 3 is deleted, 4 is updated and one new item is
                        // added.
                        for (int i = _pergunta.PerguntaItem.Count - 1; i >= 0; i--)
                            if (pergunta.PerguntaItem.All(x => x.ID != _pergunta.PerguntaItem.ElementAt(i).ID))
                                context.PerguntaItem.Remove(_pergunta.PerguntaItem.ElementAt(i));

                        foreach (var item in pergunta.PerguntaItem)
                        {
                            var itemValue = item.ID == 0 ? new PerguntaItem() : _pergunta.PerguntaItem.FirstOrDefault(x => x.ID == item.ID);

                            itemValue.PerguntaID = item.PerguntaID;
                            itemValue.Nome = item.Nome;

                            if (item.ID == 0)
                                _pergunta.PerguntaItem.Add(itemValue);
                        }

                        context.SaveChanges(usuario);
                    }
                    // Commit is reached only when no exception was thrown. Otherwise the error is
                    // rethrown unchanged, and the transaction is rolled back on dispose.
                    tran.Commit();

                }
                catch (Exception )
                {
                    throw;
                }
                finally
                {
                    tran.Dispose();
                }

            }
        }



    }
}
