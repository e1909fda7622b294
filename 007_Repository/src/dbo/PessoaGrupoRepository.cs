/*
 * Serves a company's person groups: a name-sorted list of id/name pairs for combo boxes, a
 * permission-checked save, and a projection of groups into plain anonymous objects. Salvar chooses
 * between creating and editing by whether ID is zero, and checks the matching route permission
 * before any write, all inside one database transaction.
 */
using Models;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using ViewModels.Componente;
using ViewModels.dbo;

namespace Repository.dbo
{
    public class PessoaGrupoRepository : GenericRepository<PessoaGrupo>
    {
        public PessoaGrupoRepository(EntitiesContext context) : base(context) { }
       
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // The query stays deferred, so it runs against the context only when the caller
            // enumerates it.
            return context.PessoaGrupo.AsNoTracking().Where(x => x.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID 
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }
        public void Salvar(PessoaGrupo pessoaGrupo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository AutorizaRepo = new AutorizacaoRepository(context);
                    // ID 0 marks a group not yet stored; any other value is treated as an existing
                    // row.
                    if (pessoaGrupo.ID == 0)
                    {
                        if (!AutorizaRepo.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/PessoaGrupo/Novo", ""))
                        {
                          throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        this.Novo(pessoaGrupo, usuario);
                    }
                    else
                    {
                        if (!AutorizaRepo.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/PessoaGrupo/Editar", ""))
                        {
                         throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        var objeto = this.ObterPorId(pessoaGrupo.ID);
                        // Only Nome is copied onto the loaded entity, so other fields sent in
                        // pessoaGrupo are not saved.
                        objeto.Nome = pessoaGrupo.Nome;
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure, including a refused permission, surfaces as a new Exception
                    // carrying the message built by InnerException.Exception; the transaction is
                    // disposed without Commit, so its changes are rolled back.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally { transaction.Dispose(); }
            }
        }
        public object GetJson(List<PessoaGrupo> objetos)
        {
            var produtos = objetos.Select(i => new
            {
                UID = i.ID,
                GUID = i.GUID,
                Nome = i.Nome,
                Inclusao = i.InclusaoFormatado,
                Edicao = i.EdicaoFormatado

            });

            return produtos;
        }
    }
}
