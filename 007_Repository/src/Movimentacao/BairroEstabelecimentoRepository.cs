/*
 * Reads, saves and soft-deletes the links between a neighbourhood (Bairro) and an establishment,
 * each carrying a delivery fee and delivery time. Reads return only rows whose Status is Normal.
 * Salvar checks required fields and the user's permission for the new or edit route inside a
 * database transaction. Excluir marks the row as deleted and writes an audit record. GetJson turns
 * loaded rows into anonymous objects for serialization.
 */
using Dapper;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;


namespace Repository.Movimentacao
{
    public class BairroEstabelecimentoRepository : GenericRepository<BairroEstabelecimento>
    {
        public BairroEstabelecimentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns every active link of the company, across all its establishments, with no
        /// ordering applied.
        /// </summary>
        public IList<BairroEstabelecimento> ObterTodosAtivosPorEmpresa(int empresaId)
        {
            return context.BairroEstabelecimento.Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).ToList();
        }

        /// <summary>
        /// Narrows the list to one establishment and sorts it by neighbourhood name, so callers can
        /// show it as-is.
        /// </summary>
        public IList<BairroEstabelecimento> ObterTodosAtivosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.BairroEstabelecimento.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal).OrderBy(o => o.Bairro.Nome).ToList();
        }

        /// <summary>
        /// Errors come back in GenericSimpleResult.Message instead of being thrown; Success is set
        /// only after Commit.
        /// </summary>
        public GenericSimpleResult Salvar(BairroEstabelecimento model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            using (DbContextTransaction scope = context.Database.BeginTransaction())
            {
                try
                {
                    // A zero ID means the field was not filled. Returning here, before Commit,
                    // leaves the transaction uncommitted when it is disposed.
                    if (model.BairroID == 0)
                    {
                        result.Message = "Campo Bairro Obrigatório";
                        return result;
                    }
                    if (model.EstabelecimentoID == 0)
                    {
                        result.Message = "Campo Estabelecimento Obrigatório";
                        return result;
                    }

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // ID 0 marks a new record, checked against the Novo route; any other ID is an
                    // edit, checked against the Editar route.
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/BairroEstabelecimento/Novo", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/BairroEstabelecimento/Editar", ""))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }

                        // Only BairroID, EstabelecimentoID, TaxaEntrega and TempoEntrega are
                        // copied onto the tracked entity; Status and the other stored fields keep
                        // their database values.
                        var bairroEstabelecimento = ObterPorId(model.ID);

                        bairroEstabelecimento.BairroID = model.BairroID;
                        bairroEstabelecimento.EstabelecimentoID = model.EstabelecimentoID;
                        bairroEstabelecimento.TaxaEntrega = model.TaxaEntrega;
                        bairroEstabelecimento.TempoEntrega = model.TempoEntrega;

                        context.SaveChanges(usuario);
                    }
                
                    scope.Commit();
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed save, ends here with Success still false, so
                    // the transaction is never committed.
                    result.Message = InnerException.Exception(ex);
                }
                finally { scope.Dispose(); }
            }

            return result;
        }

        /// <summary>
        /// Soft delete: the row stays in the table with Status Excluido, so the active-only reads
        /// stop returning it.
        /// </summary>
        public override void Excluir(BairroEstabelecimento model, Usuario usuario)
        {
            try
            {
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);

                // The audit text reads model.Estabelecimento and model.Bairro, so both navigations
                // must be reachable from the entity, or the call fails and is rethrown below.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Bairro por Estabelecimento", "/Movimentacao/BairroEstabelecimento", "/Movimentacao/BairroEstabelecimento", model.ID.ToString(), "[{'campo': 'Estabelecimento', 'anterior': '', 'atual': '" + model.Estabelecimento.Nome + "'},{'campo': 'Bairro', 'anterior': '', 'atual': '" + model.Bairro.Nome + "'},{'campo': 'Taxa Entrega', 'anterior': '', 'atual': '" + model.TaxaEntrega.ToString("N") + "'},{'campo': 'Tempo Entrega', 'anterior': '', 'atual': '" + model.TempoEntrega + "'}]", usuario);

                auditoriaRepository.Salvar(auditoria, usuario);
                // One SaveChangesBasic call writes both the status change and the audit row.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        public BairroEstabelecimento ObterPorNomeEMunicipio(string nome, int municipioId, long estabelecimentoId)
        {
            // Matches when the neighbourhood name contains the given text, ignoring case, within
            // one municipality and establishment. For example, "centro" matches "Centro Norte".
            return context.BairroEstabelecimento.Include(i => i.Bairro)
                .FirstOrDefault(f => f.Bairro.MunicipioID == municipioId && f.EstabelecimentoID == estabelecimentoId && (f.Bairro.Nome.ToUpper() == nome.ToUpper() || f.Bairro.Nome.ToUpper().Contains(nome.ToUpper())) && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);

        }

        public BairroEstabelecimento ObterPorNome(string nome, long estabelecimentoId)
        {
            return context.BairroEstabelecimento.Include(i => i.Bairro)
                .FirstOrDefault(f => f.EstabelecimentoID == estabelecimentoId && (f.Bairro.Nome.ToUpper() == nome.ToUpper() || f.Bairro.Nome.ToUpper().Contains(nome.ToUpper())) && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);

        }



        /// <summary>
        /// Tries an exact name match first. If none exists, it falls back to any neighbourhood
        /// whose name appears inside the given text. For example, "Jardim América II" finds "Jardim
        /// América" when no exact row exists.
        /// </summary>
        public BairroEstabelecimento ObterPorNomeEstabelecimentoId(string nome, long estabelecimentoId)
        {
            var nomeUpper = nome.ToUpper();
            
            var result = context.BairroEstabelecimento.Include(i => i.Bairro)
                .FirstOrDefault(f => f.EstabelecimentoID == estabelecimentoId && f.Bairro.Nome.ToUpper() == nomeUpper && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);

            if (result != null)
            {
                return result;
            }
            else {

                return context.BairroEstabelecimento.Include(i => i.Bairro)
                .FirstOrDefault(f => f.EstabelecimentoID == estabelecimentoId && nomeUpper.Contains(f.Bairro.Nome.ToUpper()) && f.Status == (byte)Enumerador.Geral.StatusCadastro.Normal);
            }

        }
        public Object GetJson(List<BairroEstabelecimento> objetos)
        {
            // Deferred LINQ to Objects: Estabelecimento and Bairro are read only when the result
            // is enumerated, for example during serialization, so they must be loaded by then.
            var Json = from i in objetos
                       select new
                       {
                           i.ID,
                           i.Status,
                           GUID = i.GUID.ToString(),
                           Estabelecimento_GUID = i.Estabelecimento.GUID.ToString(),
                           i.Bairro.Nome,
                           i.Bairro.MunicipioID,                     
                           i.TaxaEntrega,
                           i.TempoEntrega
                       };

            return Json;
        }
    }
}
