/*
 * Stores Medida records, each with a Codigo, Nome and Sigla, and serves lookups, combo-box lists
 * and a save that inserts or updates inside one database transaction. Each query shown filters by
 * the company ID it is given. Salvar fills in a missing code from ObterProximoCodigo, checks the
 * user's permission for the new or edit route, rejects duplicate codes and then writes. Any
 * failure in Salvar is rethrown as a new Exception carrying a message built from the original.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Models.Movimentacao;
using Models.Seguranca;
using ViewModels.Componente;
using ViewModels.Movimentacao;
using System.Linq.Expressions;
using Repository.Seguranca;
using Infra.Resource;
using System.Data.Entity;

namespace Repository.Movimentacao
{
    public class MedidaRepository : GenericRepository<Medida>
    {
        public MedidaRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Queries the company's records twice: once to check that any exist, and once to load them
        /// all for the in-memory maximum, so the cost grows with the company's record count.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            // Codigo is a string, so the maximum is taken in memory after ToList; any stored code
            // that is not numeric counts as 0. With codes "1", "2" and "7" the
            // next code is 8; a company with no records gets 1.
            int retorno = ObterTodos().Any(x => x.EmpresaID == empresaId) ? Convert.ToInt32(ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => { int codigo; return int.TryParse(x.Codigo, out codigo) ? codigo : 0; })) : 0;

            return Convert.ToInt32(retorno + 1);
        }

        public Medida ObterPorSigla(string sigla, int empresaId)
        {
            // Returns null when no record of the company has this Sigla.
            return context.Medida.FirstOrDefault(x => x.EmpresaID == empresaId && x.Sigla == sigla);
        }

        public List<Medida> ObterTodosComNomeSiglaIguais(int empresaId)
        {
            // Compares two columns of the same row, so it returns records whose Sigla was saved
            // equal to their Nome, e.g. Nome "KG" with Sigla "KG".
            return context.Medida.Where(x => x.EmpresaID == empresaId && x.Sigla == x.Nome).ToList();
        }


        public Medida ObterComNomeOuSigla(int empresaId, string nome)
        {
            // Both sides are lowercased, so the argument "Kg" matches a record whose Nome or Sigla
            // is "KG"; when several records qualify, the first one is returned.
            return context.Medida.FirstOrDefault(f => f.EmpresaID == empresaId && (f.Nome.ToLower() == nome.ToLower() || f.Sigla.ToLower() == nome.ToLower()));
        }

        public Medida ObterPorIdDetachado(long id, int empresaId)
        {
            //Detach para que não tenha conflito com o update
            return context.Medida.AsNoTracking().FirstOrDefault(f => f.ID == id && f.EmpresaID == empresaId);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosSiglaComboBox(int empresaId)
        {
            // Nothing runs here: the query, sorted by Sigla, runs when the caller enumerates it,
            // so the context must still be alive at that point.
            return context.Medida.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Sigla }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return context.Medida.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }


        public void Salvar(Medida medida, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A null or empty code becomes the company's next number, e.g. "9" when the
                    // highest numeric code is 8; a code supplied by the caller is kept as it is.
                    if (string.IsNullOrEmpty(medida.Codigo))
                    {
                        medida.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // ID 0 marks a new record, which needs permission on the Novo route and a code
                    // that ExisteCodigo does not report for this GUID and company.
                    if (medida.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Medida/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        if (ExisteCodigo(medida.Codigo, medida.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");

                        Novo(medida, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Medida/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The stored row is loaded tracked and scoped to the user's company, so an
                        // ID belonging to another company ends in "Registro não encontrado".
                        Medida obj = context.Medida.FirstOrDefault(f => f.ID == medida.ID && f.EmpresaID == usuario.EmpresaID);

                        if (obj == null)
                            throw new Exception("Registro não encontrado");

                        // The duplicate check runs only when the code changes, so saving again
                        // with the same code does not clash with the record's own row.
                        if (obj.Codigo != medida.Codigo && ExisteCodigo(medida.Codigo, medida.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");

                        // Only Codigo, Nome and Sigla are copied onto the tracked row; other
                        // fields on the incoming object are ignored.
                        obj.Codigo = medida.Codigo;
                        obj.Nome = medida.Nome;
                        obj.Sigla = medida.Sigla;

                        context.SaveChanges(usuario);
                    }

                    // Reached only when every step succeeded; an exception skips the commit, and
                    // the transaction is disposed uncommitted.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The permission, duplicate and not-found messages thrown above also pass
                    // through here and reach the caller as the message of the new Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<Medida> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Codigo,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Sigla
            });
        }

    }
}
