/*
 * Reads and saves production resources for one company. Both reads return active resources without
 * tracking, matching either the given establishment or none, so a resource with a null
 * establishment appears for every establishment. The second read shapes them as id and name pairs
 * sorted by name for combo boxes. Saving runs field checks, normalizes the establishment, then
 * edits or creates by ID, each path gated by its own permission route. All of it runs inside one
 * database transaction that is committed only when every step succeeds.
 */
using Infra.Resource;
using Models;
using Models.Manufatura;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Manufatura
{
    public class RecursoProducaoRepository : GenericRepository<RecursoProducao>
    {
        public RecursoProducaoRepository(EntitiesContext context)
            : base(context)
        {
        }

        public List<RecursoProducao> ObterTodosPorEmpresaEstabelecimentoAtivos(int empresaId, long estabelecimentoId)
        {
            // With AsNoTracking the returned entities are detached, so changing them and saving
            // the context does not write them back.
            return context.RecursoProducao.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && (w.EstabelecimentoID == null || w.EstabelecimentoID == estabelecimentoId)).ToList();
        }

        public List<ComboBoxMedioID> ObterTodosPorEmpresaEstabelecimentoAtivosComboBox(int empresaId, long estabelecimentoId)
        {
            // Filtering, projection and sorting run in the database, and only the id and name
            // columns come back.
            return context.RecursoProducao.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Ativo && (w.EstabelecimentoID == null || w.EstabelecimentoID == estabelecimentoId)).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome).ToList();
        }

        public GenericSimpleResult Salvar(RecursoProducao model, Usuario usuario)
        {
            // Starts as a failure so each early return reports Success false.
            GenericSimpleResult instance = new GenericSimpleResult()
            {
                Success = false
            };
            // Every early return leaves this block without Commit, so disposing the transaction
            // rolls back anything begun inside it.
            using (DbContextTransaction dbContextTransaction = this.context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(model.Nome))
                    {
                        instance.Message = "Atenção: Campo Nome Obrigatório";
                        return instance;
                    }
                    // A name longer than 80 characters is rejected before the database sees it;
                    // the same 80-character limit is applied to UnidadeNome below.
                    if (model.Nome.Length > 80)
                    {
                        instance.Message = "Limite do campo Nome é 80 caracteres";
                        return instance;
                    }
                    if (string.IsNullOrEmpty(model.Observacao))
                    {
                        instance.Message = "Campo Observação Obrigatório";
                        return instance;
                    }
                    if (string.IsNullOrEmpty(model.UnidadeNome))
                    {
                        instance.Message = "Campo Unidade de Medida Obrigatório";
                        return instance;
                    }
                    if (model.UnidadeNome.Length > 80)
                    {
                        instance.Message = "Limite do campo Nome é 80 caracteres";
                        return instance;
                    }
                    // An establishment ID of 0 is stored as null, which the queries above treat as
                    // a resource visible to every establishment.
                    if (model.EstabelecimentoID.HasValue && model.EstabelecimentoID.Value == 0)
                    {
                        model.EstabelecimentoID = null;
                    }
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(this.context);
                    if (model.ID != 0)
                    {
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/RecursoProducao/Editar", ""))
                        {
                            RecursoProducao recursoProducao = this.ObterPorId(model.ID);
                            // A record from another company is reported as not found, so edits
                            // cannot cross companies.
                            if (recursoProducao == null || recursoProducao.EmpresaID != usuario.EmpresaID)
                            {
                                instance.Message = "Atenção: Registro não encontrado";
                                return instance;
                            }
                            // Copies the editable fields onto the tracked entity; EmpresaID and
                            // any field not listed here stay as stored.
                            recursoProducao.Ativo = model.Ativo;
                            recursoProducao.Nome = model.Nome;
                            recursoProducao.Custo = model.Custo;
                            recursoProducao.EstabelecimentoID = model.EstabelecimentoID;
                            recursoProducao.Observacao = model.Observacao;
                            recursoProducao.Tipo = model.Tipo;
                            recursoProducao.UnidadeNome = model.UnidadeNome;
                            this.context.SaveChanges(usuario);
                        }
                        else
                        {
                            instance.Message = "Atenção: Você não tem autorização para esta ação";
                            return instance;
                        }
                    }
                    else if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Manufatura/RecursoProducao/Novo", ""))
                    {
                        // Creation is handed to the base repository's Novo while this transaction
                        // is still open.
                        this.Novo(model, usuario);
                    }
                    else
                    {
                        instance.Message = "Atenção: Você não tem autorização para esta ação";
                        return instance;
                    }
                    dbContextTransaction.Commit();
                    instance.Success = true;
                }
                catch (Exception exception)
                {
                    // An exception skips Commit, so the transaction is rolled back when the using
                    // block disposes it.
                    instance.Message = InnerException.Exception(exception, false);
                }
            }
            return instance;
        }
    }
}
