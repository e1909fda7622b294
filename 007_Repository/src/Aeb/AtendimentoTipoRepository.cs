/*
 * Saves and lists AtendimentoTipo records of a company. Salvar checks the route permission through
 * AutorizacaoRepository. When ID is 0 it inserts through the base Novo. Otherwise it loads the
 * stored record, requires it to belong to the user's company, and copies Tipo and Nome before
 * SaveChanges.
 */
using Models;
using Models.Aeb;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Aeb {
    public class AtendimentoTipoRepository : GenericRepository<AtendimentoTipo> {
        public AtendimentoTipoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Lists every type of the company, labelled and sorted by name, as a query that runs when
        /// enumerated.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return context.AtendimentoTipo
                .Where(w => w.EmpresaID == empresaId)
                .Select(s => new ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        public void Salvar(AtendimentoTipo atendimentoTipo, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository _autorizacaoRepository = new AutorizacaoRepository(context);
                
                if (atendimentoTipo.ID == 0)
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/AtendimentoTipo/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    Novo(atendimentoTipo, usuario);
                }
                else
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/AtendimentoTipo/Editar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // A missing record and one from another company raise the same message, and
                    // only Tipo and Nome are copied.
                    var atendimento = ObterPorId(atendimentoTipo.ID);

                    if (atendimento == null || atendimento.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                                        
                    atendimento.Tipo = atendimentoTipo.Tipo;
                    atendimento.Nome = atendimentoTipo.Nome;

                    context.SaveChanges(usuario);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Projects ID, GUID, Nome and Tipo lazily, when the result is enumerated.
        /// </summary>
        public object GetJson(List<AtendimentoTipo> objetos)
        {
            return from i in objetos
                   select new
                   {
                       i.ID,
                       i.GUID,
                       i.Nome,
                       i.Tipo
                   };
        }
    }
}
