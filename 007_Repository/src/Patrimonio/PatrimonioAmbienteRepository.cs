/*
 * Serves the patrimony environments (ambientes) of one company. It returns a name-sorted combo-box
 * list that can be filtered by establishment. It also saves an environment, creating it or
 * updating it after a permission check. Unlike the item repositories, failures here are thrown to
 * the caller rather than returned in a result object.
 */
using Infra.Resource;
using Models;
using Models.Patrimonio;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Patrimonio
{
    public class PatrimonioAmbienteRepository : GenericRepository<PatrimonioAmbiente>
    {
        public PatrimonioAmbienteRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId, long estabelecimentoId = 0)
        {
            // An estabelecimentoId of 0 turns the establishment filter off; any other value
            // excludes environments that have no establishment. id2 carries the establishment ID,
            // or 0 when it is null. The query is returned unexecuted, so it runs only when the
            // caller enumerates it.
            var lista = context.PatrimonioAmbiente.Where(w => w.EmpresaID == empresaId && (estabelecimentoId == 0 || (w.EstabelecimentoID != null && w.EstabelecimentoID.Value == estabelecimentoId))).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome,
                id2 = s.EstabelecimentoID ?? 0
            }).OrderBy(o => o.nome);
            return lista;
        }

        public void Salvar(PatrimonioAmbiente ambiente, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository autRep = new AutorizacaoRepository(context);
                // ID 0 marks a new environment and needs the "Novo" permission; any other ID needs
                // "Editar".
                if (ambiente.ID == 0)
                {
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/PatrimonioAmbiente/Novo", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    Novo(ambiente, usuario);
                }
                else
                {
                    if (!autRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/PatrimonioAmbiente/Editar", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    // The stored row must belong to the user's company. Only Ativo, Nome,
                    // EstabelecimentoID and PatrimonioAmbienteID are copied onto the tracked
                    // entity before saving, so other fields sent by the caller are ignored.
                    PatrimonioAmbiente antigo = context.PatrimonioAmbiente.FirstOrDefault(f => f.ID == ambiente.ID && f.EmpresaID == usuario.EmpresaID);
                    if (antigo == null)
                    {
                        throw new Exception("Ambiente não encontrado");
                    }
                    antigo.Ativo = ambiente.Ativo;
                    antigo.Nome = ambiente.Nome;
                    antigo.EstabelecimentoID = ambiente.EstabelecimentoID;
                    antigo.PatrimonioAmbienteID = ambiente.PatrimonioAmbienteID;
                    context.SaveChanges(usuario);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
