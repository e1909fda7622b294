/*
 * Data access for Ambiente records, built on the generic repository and its shared
 * EntitiesContext. The read methods filter by company, and some also by establishment, and return
 * rows ordered by name, either as entities or as id/name pairs for combo boxes. Salvar validates
 * the required links and checks the user's permission, then either creates the record through the
 * base Novo or updates the stored row in place. GetJson turns a list of loaded entities into
 * anonymous objects for the client.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Business.dbo;
using Dapper;
using Models;
using Models.Aeb;
using Models.Seguranca;
using ViewModels.Componente;


namespace Repository.Aeb
{
    public class AmbienteRepository : GenericRepository<Ambiente> 
    {
        public AmbienteRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Both filters must match, and the list is materialized here, so the context can be
        /// released after the call returns.
        /// </summary>
        public IList<Ambiente> ObterTodosPorEstabelecimento(int empresaID, long estabelecimentoID)
        {
            return context.Ambiente.Where(x => x.EmpresaID == empresaID && x.EstabelecimentoID == estabelecimentoID).OrderBy(o => o.Nome).ToList();
        }

        public IList<Ambiente> ObterTodosPorEstabelecimentos(int empresaID, IEnumerable<long> estabelecimentosId)
        {
            // Inside the LINQ query, estabelecimentosId.Contains becomes an IN list over the given
            // ids; an empty sequence yields an empty result.
            return context.Ambiente.Where(x => x.EmpresaID == empresaID && estabelecimentosId.Contains(x.EstabelecimentoID)).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // No ToList here, so the query runs only when the caller enumerates it, and the
            // context must still be alive then.
            return context.Ambiente.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBoxComEstabelecimentoID(int empresaId)
        {
            // Same as ObterTodosComboBox, but id2 also carries the EstabelecimentoID, so the
            // client can filter the options by establishment.
            return context.Ambiente.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome, id2 = s.EstabelecimentoID }).OrderBy(o => o.nome);
        }

        public void Salvar(Ambiente ambiente, Usuario usuario)
        {
            try
            {
                // Zero counts as "not chosen" for both foreign keys, and these checks run before
                // any permission lookup.
                if (ambiente.EstabelecimentoID == 0)
                {
                    throw new Exception("Campo Estabelecimento Obrigatório");
                }

                if (ambiente.ImpressoraID == 0)
                {
                    throw new Exception("Campo Impressora Obrigatório");
                }

                var repositoryAutorizacao = new Seguranca.AutorizacaoRepository(context);
                // ID zero marks a new record; any other value is an edit of an existing row.
                if (ambiente.ID == 0)
                {
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Ambiente/Novo", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    Novo(ambiente, usuario);
                }
                else
                {
                    if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Ambiente/Editar", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    // The row is reloaded and its EmpresaID compared with the user's, so an ID
                    // from another company fails with the same authorization message as a missing
                    // row.
                    var objetoExiste = ObterPorId(ambiente.ID);
                    if (objetoExiste == null || objetoExiste.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    // Only these fields are copied onto the tracked entity; GUID, EmpresaID and
                    // any other column keep their stored values.
                    objetoExiste.Codigo = ambiente.Codigo;
                    objetoExiste.Nome = ambiente.Nome;
                    objetoExiste.EstabelecimentoID = ambiente.EstabelecimentoID;
                    objetoExiste.ImpressoraID = ambiente.ImpressoraID;
                    objetoExiste.NumeroVias = ambiente.NumeroVias;
                    // A null timer is stored as 0, so a blank value on the client becomes 0 after
                    // saving.
                    objetoExiste.TemporizadorAlerta = ambiente.TemporizadorAlerta.GetValueOrDefault();
                    objetoExiste.TemporizadorCritico = ambiente.TemporizadorCritico.GetValueOrDefault();

                    context.SaveChanges(usuario);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The projection is deferred and runs when the result is serialized; each item's
        /// Estabelecimento and Impressora must be loaded or lazily loadable and not null, or
        /// reading GUID throws.
        /// </summary>
        public object GetJson(List<Ambiente> objetos)
        {
            return from i in objetos
                   select new
                   {
                       i.ID,
                       i.GUID,
                       i.Codigo,
                       i.Nome,
                       i.NumeroVias,
                       i.EstabelecimentoID,
                       EstabelecimentoGUID = i.Estabelecimento.GUID,
                       i.ImpressoraID,
                       ImpressoraGUID = i.Impressora.GUID,
                       TemporizadorAlerta = i.TemporizadorAlerta.GetValueOrDefault(),
                       TemporizadorCritico = i.TemporizadorCritico.GetValueOrDefault(),
                   };
        }
    }

}
