/*
 * Reads, batch-saves and soft-deletes the service regions (RegiaoAtendimento) of an establishment,
 * each defined by LatLon with its own delivery fee and time. Reads return only active rows of type
 * Area. Salvar adds or updates a whole list inside one transaction and writes it with a single
 * save. Excluir marks a region as deleted and records an audit entry. GetJson projects loaded
 * regions for serialization.
 */
using Infra.Resource;
using Models;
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
    public class RegiaoAtendimentoRepository : GenericRepository<RegiaoAtendimento>
    {
        public RegiaoAtendimentoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Restricts to Area regions, so other RegiaoAtendimentoTipo values are never returned
        /// here, whatever their status.
        /// </summary>
        public IList<RegiaoAtendimento> ObterTodosAtivosPorEmpresa(int empresaId)
        {
            return context.RegiaoAtendimento.Where(w => w.EmpresaID == empresaId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.Tipo == (byte)Enumerador.Movimentacao.RegiaoAtendimentoTipo.Area).ToList();
        }

        /// <summary>
        /// Same filter for a single establishment, ordered by region name.
        /// </summary>
        public IList<RegiaoAtendimento> ObterTodosAtivosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.RegiaoAtendimento.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Status == (byte)Enumerador.Geral.StatusCadastro.Normal && w.Tipo == (byte)Enumerador.Movimentacao.RegiaoAtendimentoTipo.Area).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// The whole list is saved together or not at all. An empty list commits nothing and still
        /// reports Success.
        /// </summary>
        public GenericSimpleResult Salvar(List<RegiaoAtendimento> dados, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            using (DbContextTransaction scope = context.Database.BeginTransaction())
            {
                try
                {
                    foreach (var model in dados)
                    {
                        // One invalid item returns before SaveChangesBasic, so no item of the
                        // batch is written by this call. For example, with three items where only
                        // the third lacks an establishment, none are saved.
                        if (model.EstabelecimentoID == 0)
                        {
                            result.Message = "Campo Estabelecimento Obrigatório";
                            return result;
                        }

                        AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                        // New regions get their creation and edit timestamps and a fresh GUID
                        // here, before being added to the context.
                        if (model.ID == 0)
                        {
                            model.Inclusao = DateTime.Now;
                            model.Edicao = DateTime.Now;
                            model.GUID = Guid.NewGuid();
                            context.RegiaoAtendimento.Add(model);
                        }
                        else
                        {
                            // Updates copy only EstabelecimentoID, TaxaEntrega, TempoEntrega and
                            // LatLon; Nome, Tipo and Status keep their stored values.
                            var modelToUpdate = ObterPorId(model.ID);

                            modelToUpdate.EstabelecimentoID = model.EstabelecimentoID;
                            modelToUpdate.TaxaEntrega = model.TaxaEntrega;
                            modelToUpdate.TempoEntrega = model.TempoEntrega;
                            modelToUpdate.LatLon = model.LatLon;
                        }
                    }

                    // A single save after the loop writes every addition and update in one go, and
                    // only then is the transaction committed.
                    context.SaveChangesBasic();
                    scope.Commit();
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    result.Message = InnerException.Exception(ex);
                }
                finally { scope.Dispose(); }
            }

            return result;
        }

        public override void Excluir(RegiaoAtendimento model, Usuario usuario)
        {
            try
            {
                // Soft delete: Status Excluido removes the region from the active reads above
                // without deleting the row.
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);

                // The audit text reads model.Estabelecimento.Nome, so that navigation must be
                // reachable from the entity.
                Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Bairro por Estabelecimento", "/Movimentacao/BairroEstabelecimento", "/Movimentacao/BairroEstabelecimento", model.ID.ToString(), "[{'campo': 'Estabelecimento', 'anterior': '', 'atual': '" + model.Estabelecimento.Nome + "'},{'campo': 'LatLon', 'anterior': '', 'atual': '" + model.LatLon + "'},{'campo': 'Taxa Entrega', 'anterior': '', 'atual': '" + model.TaxaEntrega.ToString("N") + "'},{'campo': 'Tempo Entrega', 'anterior': '', 'atual': '" + model.TempoEntrega + "'}]", usuario);

                auditoriaRepository.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                // The rethrown Exception carries only the message built by
                // InnerException.Exception, not the original exception type.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        public Object GetJson(List<RegiaoAtendimento> objetos)
        {
            // Deferred projection: Estabelecimento is read when the result is enumerated.
            // TaxaEntregaFormatado and the raw TaxaEntrega are both sent.
            var Json = from i in objetos
                       select new
                       {
                           i.ID,
                           i.Status,
                           GUID = i.GUID.ToString(),
                           Estabelecimento_GUID = i.Estabelecimento.GUID.ToString(),
                           i.LatLon,
                           i.Nome,
                           i.TaxaEntregaFormatado,
                           i.TaxaEntrega,
                           i.TempoEntrega
                       };

            return Json;
        }
    }
}
