/*
 * Reads and saves Setor records scoped to one company (EmpresaID), through the EntitiesContext
 * shared with the base repository. Most queries keep only active rows, sometimes narrowed by
 * establishment, and either return entities or project combo-box rows sorted by name. Salvar
 * validates and writes one record inside a database transaction, routing new and existing records
 * through separate permission and code checks. Any error it hits is rethrown as a new Exception
 * whose message comes from Infra.Resource.InnerException.Exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Models;
using Models.Estoque;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;

namespace Repository.Estoque
{
    public class SetorRepository : GenericRepository<Setor>
    {
        public SetorRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Salvar calls this when Codigo is empty. ObterTodos runs twice: once for the Any test and
        /// once to load the company's rows for the Max.
        /// </summary>
        public long ObterProximoCodigo(int empresaId)
        {
            // Next code is one past the highest Codigo of the company, or 1 when it has none; for
            // codes "3" and "12" it returns 13. Every Codigo is parsed with int.TryParse in
            // memory after ToList, so a code that is not a valid int counts as 0.
            return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => { int numero; return int.TryParse(x.Codigo, out numero) ? numero : 0; }) : 0) + 1;
        }

        public List<Setor> ObterTodosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            // The result is detached (AsNoTracking), so changing these objects is not picked up by
            // a later SaveChanges.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Ativo).OrderBy(o => o.Nome).ToList();
        }

        public List<Setor> ObterTodosAtivos(int empresaId)
        {
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Ativo).OrderBy(o => o.Nome).ToList();
        }

        public List<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // Projecting inside the query reads only ID and Nome. The ordering uses the projected
            // nome.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Ativo).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }

        public List<ComboBoxMedioID> ObterTodosComboBoxComEstabelecimentoID(int empresaId)
        {
            // id2 carries EstabelecimentoID, so callers can tell which establishment each sector
            // belongs to.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Ativo).Select(s => new ComboBoxMedioID { id = (int)s.ID, nome = s.Nome, id2 = s.EstabelecimentoID }).OrderBy(o => o.nome).ToList();
        }

        public List<ComboBoxGrandeID> ObterTodosPorEmpresaEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Ativo).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }

        public List<ComboBoxMedioID> ObterTodosPorEmpresaEstabelecimentosComboBox(int empresaId, IEnumerable<long> estabelecimentosId)
        {
            // Contains becomes an SQL IN list, so an empty estabelecimentosId returns no rows.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && estabelecimentosId.Contains(x.EstabelecimentoID) && x.Ativo).Select(s => new ComboBoxMedioID { id = (int)s.ID, nome = s.Nome, id2 = s.EstabelecimentoID }).OrderBy(o => o.nome).ToList();
        }

        public List<Setor> ObterPorEstabelecimento(int empresaId, IEnumerable<long> estabelecimentosId)
        {
            // This filter is the same as in ObterTodosPorEmpresaEstabelecimentos. No OrderBy is
            // applied, so row order is whatever the database returns.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && estabelecimentosId.Contains(x.EstabelecimentoID) && x.Ativo).ToList();
        }

        public List<Setor> ObterTodosPorEmpresaEstabelecimentos(int empresaId, IEnumerable<long> estabelecimentosId)
        {
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && estabelecimentosId.Contains(x.EstabelecimentoID) && x.Ativo).ToList();
        }

        public Setor ObterPorIdDetachado(long id, int empresaId)
        {
            // Returns null both when the ID does not exist and when it belongs to another company.
            return context.Setor.AsNoTracking().FirstOrDefault(f => f.ID == id && f.EmpresaID == empresaId);
        }

        public Setor ObterPorSilga(string sigla, int empresaId)
        {
            // Lowering both sides makes the Sigla match case-insensitive. The result is tracked
            // and may be inactive.
            return context.Setor.FirstOrDefault(f => f.EmpresaID == empresaId && f.Sigla.ToLower() == sigla.ToLower());
        }

        public Setor ObterPorCodigo(string codigo, int empresaId)
        {
            // Matches Codigo exactly, without trimming or case folding. Inactive sectors are
            // included.
            return context.Setor.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            // The query is not materialised here: it runs when the caller enumerates it, so the
            // context must still be open then.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Ativo).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterCompraPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            // Same as ObterTodosPorEstabelecimentoComboBox, but also requires UtilizarNaCompra.
            return context.Setor.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.UtilizarNaCompra && x.Ativo).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public void Salvar(Setor setor, Usuario usuario, bool contrato = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // This check runs first, so a missing establishment fails before any code is
                    // generated or permission is checked.
                    if (setor.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }
                    var autRepo = new AutorizacaoRepository(context);
                    // The code is filled before the new/edit split. On edit, an emptied code
                    // becomes a new number, which then differs from the stored one and goes
                    // through the uniqueness check.
                    if (string.IsNullOrEmpty(setor.Codigo))
                    {
                        setor.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }
                    if (setor.ID == 0)
                    {
                        // The permission key differs by path: /Estoque/Setor/Novo for new records,
                        // /Estoque/Setor/Editar for edits.
                        if (!autRepo.Autorizar(usuario.GrupoPermissaoID, $"/Estoque/Setor/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        if (ExisteCodigo(setor.Codigo, setor.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        Novo(setor, usuario);
                    }
                    else
                    {
                        if (!autRepo.Autorizar(usuario.GrupoPermissaoID, $"/Estoque/Setor/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // A sector from another company is reported as not found, the same as a
                        // missing one.
                        var lSetor = ObterPorId(setor.ID);
                        if (lSetor == null || lSetor.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Setor não encontrado");
                        }

                        // Uniqueness is checked only when the code actually changes. Keeping the
                        // stored code skips the lookup.
                        if (lSetor.Codigo != setor.Codigo && ExisteCodigo(setor.Codigo, setor.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        if (!setor.Ativo)
                        {
                            // Deactivation is refused while any ItemSetorSaida row points to this
                            // sector. If that row's Item cannot be found, deactivation goes ahead.
                            var itemNoSetor = context.ItemSetorSaida.FirstOrDefault(f => f.SetorID == setor.ID);
                            if (itemNoSetor != null)
                            {
                                var item = context.Item.FirstOrDefault(f => f.ID == itemNoSetor.ItemID);
                                if (item != null && itemNoSetor != null)
                                {
                                    throw new Exception($"Produto {item.Nome} está utilizando esse setor");
                                }
                            }
                        }

                        // Only these fields are copied onto the tracked entity. Everything else,
                        // such as EmpresaID and GUID, keeps its stored value.
                        lSetor.Codigo = setor.Codigo;
                        lSetor.Nome = setor.Nome;
                        lSetor.Sigla = setor.Sigla;
                        lSetor.EstabelecimentoID = setor.EstabelecimentoID;
                        lSetor.PadraoVenda = setor.PadraoVenda;
                        lSetor.UtilizarNaCompra = setor.UtilizarNaCompra;
                        lSetor.Ativo = setor.Ativo;

                        // Only the edit path saves here. The new path leaves saving to Novo.
                        context.SaveChanges(usuario);
                    }

                    // Commit is reached only when no exception was thrown. Otherwise the
                    // transaction is disposed uncommitted and its changes roll back.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rethrown exception carries only the formatted message. The original is
                    // not attached as InnerException.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<Setor> objetos)
        {
            // Each Setor must have Estabelecimento available, loaded or lazily loadable, or
            // reading GUID throws. The result is a deferred sequence of anonymous objects.
            return objetos.Select(i => new { i.ID, i.GUID, i.Codigo, i.InclusaoFormatado, i.EdicaoFormatado, i.EmpresaID, i.EstabelecimentoID, i.Nome, i.Sigla, EstabelecimentoGUID = i.Estabelecimento.GUID.ToString(), i.PadraoVenda, i.Ativo });
        }
    }
}
