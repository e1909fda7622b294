/*
 * Keeps per-company date ranges, optionally tied to one branch, in the context's
 * PeriodoEncerramento set. It finds the range covering a date and rejects overlapping ranges on
 * save. Salvar is the entry point for writes. It checks permission, fills in or copies fields, and
 * runs the overlap check on edits, all inside one database transaction.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;

namespace Repository.Financeiro
{
    public class PeriodoEncerramentoRepository : GenericRepository<Models.Financeiro.PeriodoEncerramento>
    {
        public PeriodoEncerramentoRepository(Models.EntitiesContext context) : base(context)
        {

        }
        /// <summary>
        /// Matches when Inicio &lt;= data &lt;= Fim, bounds included, for the given company. A
        /// period with no branch matches any estabelecimentoID. There is no ordering, so if several
        /// periods match, whichever row the query yields first is returned.
        /// </summary>
        public PeriodoEncerramento GetPeriodoEncerramento(DateTime data, int empresaID,long? estabelecimentoID)
        {
            return context.PeriodoEncerramento.FirstOrDefault(x => data.CompareTo(x.Inicio) >= 0 && data.CompareTo(x.Fim) <= 0 && x.EmpresaID == empresaID && (x.EstabelecimentoID == null || x.EstabelecimentoID == estabelecimentoID));
        }
        public override void ValidarEntidade(PeriodoEncerramento entity)
        {
            PeriodoEncerramento pe = new PeriodoEncerramento();

            if (entity.ID == 0)
            {
                // With a branch, only that branch's periods are compared. Without one, every
                // period of the company is compared, whatever its branch. A clash means the new
                // range overlaps an existing range, bounds included.
                if (entity.EstabelecimentoID.HasValue)
                    pe = context.PeriodoEncerramento.FirstOrDefault(x => x.EmpresaID == entity.EmpresaID && x.EstabelecimentoID == entity.EstabelecimentoID.Value && (entity.Inicio <= x.Fim && entity.Fim >= x.Inicio));
                else
                    pe = context.PeriodoEncerramento.FirstOrDefault(x => x.EmpresaID == entity.EmpresaID && (entity.Inicio <= x.Fim && entity.Fim >= x.Inicio));

                if (pe != null && pe.ID != 0)
                    throw new Exception("Já existe cadastro para este mesmo período");
            }
            else
            {

                // Same overlap test as for a new row, but the row's own ID is excluded so an edit
                // never clashes with itself. For example, an existing 1–31 Jan and an edited 31
                // Jan–15 Feb clash, because 31 Jan <= 31 Jan and 15 Feb >= 1 Jan.
                if (entity.EstabelecimentoID.HasValue)
                    pe = context.PeriodoEncerramento.FirstOrDefault(x => x.EmpresaID == entity.EmpresaID && x.EstabelecimentoID == entity.EstabelecimentoID.Value && (entity.Inicio <= x.Fim && entity.Fim >= x.Inicio) && x.ID != entity.ID);
                else
                    pe = context.PeriodoEncerramento.FirstOrDefault(x => x.EmpresaID == entity.EmpresaID && (entity.Inicio <= x.Fim && entity.Fim >= x.Inicio) && x.ID != entity.ID);

                if (pe != null && pe.ID != 0)
                    throw new Exception("Já existe cadastro para este mesmo período");
            }

        }
        public void Salvar(PeriodoEncerramento model, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository Repositoryaut = new AutorizacaoRepository(context);
                    // ID 0 means insert, with a check against the Novo permission path. Any other
                    // ID means update, checked against the Editar path.
                    if (model.ID == 0)
                    {
                        if (!Repositoryaut.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/PeriodoEncerramento/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        model.UsuarioID = usuario.Id;
                        model.EmpresaID = usuario.EmpresaID;                       
                        this.Novo(model, usuario);
                    }
                    else
                    {
                        if (!Repositoryaut.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/PeriodoEncerramento/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // A missing row and a row of another company both fail with the same
                        // authorization message.
                        PeriodoEncerramento pe = this.ObterPorId(model.ID);
                        if (pe == null || pe.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        pe.Inicio = model.Inicio;
                        pe.Fim = model.Fim;
                        pe.EstabelecimentoID = model.EstabelecimentoID ?? null;
                        pe.BloquearCartaoCredito = model.BloquearCartaoCredito;
                        pe.UsuarioID = usuario.Id;

                        // Validates the loaded and updated row, so its stored ID drives the
                        // self-exclusion in the overlap query.
                        this.ValidarEntidade(pe);
                        context.SaveChanges(usuario);
                    }
                    // Commit is reached only if nothing above threw. Otherwise the using block
                    // disposes the uncommitted transaction.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The new exception carries only the message built by
                    // InnerException.Exception, and the original exception is not attached as its
                    // inner exception.
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

    }
}
