/*
 * Reads and saves Cargo rows scoped to one company: the next numeric code, sorted id/name combo
 * items, and a transactional Salvar. Salvar fills a missing code and checks permission through
 * AutorizacaoRepository. It then rejects duplicate codes, and either inserts through Novo or
 * copies Codigo and Nome onto the stored row.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using ViewModels.Componente;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.dbo
{
    public class CargoRepository : GenericRepository<Cargo>
    {
        public CargoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Takes the highest Codigo among the company's rows, read as an int after ToList brings
        /// them into memory, and adds one. Codes "3" and "7" give 8, and no rows give 1. A
        /// non-numeric code makes Convert.ToInt32 throw.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            return Convert.ToInt32((ObterTodos().Any(x => x.EmpresaID == empresaId) ? this.ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0) + 1);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return this.context.Cargo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Nome
            })
            .OrderBy(o => o.nome);
        }

        public void Salvar(Cargo cargo, Models.Seguranca.Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);
                    // The code is filled before the insert/update split, so both branches and
                    // their duplicate checks see it.
                    if (string.IsNullOrEmpty(cargo.Codigo))
                        cargo.Codigo = this.ObterProximoCodigo(usuario.EmpresaID).ToString();

                    if (cargo.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Cargo/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        if (this.ExisteCodigo(cargo.Codigo, cargo.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");

                        this.Novo(cargo, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Cargo/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        var cargoBanco = ObterPorId(cargo.ID);

                        // A row from another company is reported as not found, so one company
                        // cannot edit another's cargo.
                        if (cargoBanco.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // Only a changed code is checked for duplicates, so saving with the same
                        // code does not collide with the row itself.
                        if (cargoBanco.Codigo != cargo.Codigo && this.ExisteCodigo(cargo.Codigo, cargo.GUID, usuario.EmpresaID))
                            throw new Exception("Já existe código cadastrado");
                        cargoBanco.Codigo = cargo.Codigo;
                        cargoBanco.Nome = cargo.Nome;

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure, including the permission and duplicate checks, is rethrown as a
                    // new Exception carrying only the text from InnerException.Exception. The
                    // original exception is not attached, and the transaction ends without Commit.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public new object GetJson(List<Cargo> objetos)
        {
            return objetos.Select(i => new { i.ID, i.GUID, i.Codigo, i.InclusaoFormatado, i.EdicaoFormatado, i.EmpresaID, i.Nome});
        }
    }
}
