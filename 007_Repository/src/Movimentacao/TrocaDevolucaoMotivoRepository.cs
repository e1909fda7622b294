/*
 * Reads, saves and soft-deletes exchange/return reasons scoped by EmpresaID, including the
 * establishments each reason is limited to and an optional destination establishment and sector.
 * List queries return Status 0 reasons, and a reason with no linked establishments is offered to
 * every establishment. Salvar checks the fields, then permission and, on edit, company ownership,
 * returning the first problem as Message. On edit it also rewrites the destination fields and
 * reconciles the establishment links. Excluir only sets Status to 1 and writes an audit entry.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class TrocaDevolucaoMotivoRepository : GenericRepository<TrocaDevolucaoMotivo>
    {

        public TrocaDevolucaoMotivoRepository(EntitiesContext context)
            :base(context){}

        public List<TrocaDevolucaoMotivo> ObterTodosPorEmpresa(int empresaId)
        {
            return this.context.TrocaDevolucaoMotivo.Where(f => f.EmpresaID == empresaId && f.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public List<TrocaDevolucaoMotivo> ObterTodosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            // An empty link list means the reason applies everywhere; otherwise one link must
            // match. A reason linked to establishments 2 and 5 appears for 5 but not for 7.
            return this.context.TrocaDevolucaoMotivo.Where(f => f.EmpresaID == empresaId && f.Status == 0 
                 && (!f.TrocaDevolucaoMotivoEstabelecimento.Any() || f.TrocaDevolucaoMotivoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))
            ).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            // Returns reasons of every Status, including those Excluir has marked with 1.
            return this.context.TrocaDevolucaoMotivo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public GenericSimpleResult Salvar(TrocaDevolucaoMotivo model, Usuario usuario)
        {
            var result = new GenericSimpleResult();

            try
            {
                // Each check returns at once, so only the first failing rule is reported. A Nome
                // of up to 80 characters passes.
                if (String.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Atenção: Campo Nome Obrigatório";
                    return result;
                }
                if (model.Nome.Length > 80)
                {
                    result.Message = "Limite do campo Nome é 80 caracteres";
                    return result;
                }
                // When Destino is set, both destination IDs must be present and nonzero. A null or
                // 0 in either stops the save before any permission check.
                if (model.Destino && (!model.DestinoEstabelecimentoID.HasValue || model.DestinoEstabelecimentoID.Value == 0))
                {
                    result.Message = "Campo Estabelecimento Obrigatório";
                    return result;
                }
                if (model.Destino && (!model.DestinoSetorID.HasValue || model.DestinoSetorID.Value == 0))
                {
                    result.Message = "Campo Setor Obrigatório";
                    return result;
                }

                AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                if (model.ID == 0)
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/TrocaDevolucaoMotivo/Novo"))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();
                    // The company is taken from the user, so a new reason cannot be created under
                    // another EmpresaID.
                    model.EmpresaID = usuario.EmpresaID;
                    Novo(model, usuario);
                }
                else
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/TrocaDevolucaoMotivo/Editar"))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    TrocaDevolucaoMotivo entity = ObterPorId(model.ID);
                    // A missing record and one from another company get the same refusal message,
                    // so the caller cannot tell them apart.
                    if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    entity.Edicao = DateTime.Now;
                    entity.Nome = model.Nome;
                    entity.Destino = model.Destino;
                    // The .Value reads are reached only after the validation above has confirmed
                    // that both IDs exist whenever Destino is true. Turning Destino off clears
                    // both, so no stale destination remains.
                    if (entity.Destino)
                    {
                        entity.DestinoEstabelecimentoID = model.DestinoEstabelecimentoID.Value;
                        entity.DestinoSetorID = model.DestinoSetorID.Value;
                    }
                    else
                    {
                        entity.DestinoEstabelecimentoID = null;
                        entity.DestinoSetorID = null;
                    }

                    // Iterating backwards keeps indexes valid while stored links absent from the
                    // incoming list are removed. With stored link IDs 4 and 9 and incoming IDs 9
                    // and 0, link 4 is deleted, link 9 is kept and the loop below adds a new link.
                    for (int i = entity.TrocaDevolucaoMotivoEstabelecimento.Count - 1; i >= 0; i--)
                        if (model.TrocaDevolucaoMotivoEstabelecimento.All(x => x.ID != entity.TrocaDevolucaoMotivoEstabelecimento.ElementAt(i).ID))
                            context.TrocaDevolucaoMotivoEstabelecimento.Remove(entity.TrocaDevolucaoMotivoEstabelecimento.ElementAt(i));
                    foreach (var item in model.TrocaDevolucaoMotivoEstabelecimento)
                    {
                        TrocaDevolucaoMotivoEstabelecimento et = item.ID == 0 ? new TrocaDevolucaoMotivoEstabelecimento() : entity.TrocaDevolucaoMotivoEstabelecimento.FirstOrDefault(x => x.ID == item.ID);
                        // A nonzero incoming ID not found among the stored links gives null and is
                        // ignored.
                        if (et != null)
                        {
                            et.TrocaDevolucaoMotivoID = entity.ID;
                            et.EstabelecimentoID = item.EstabelecimentoID;
                            if (item.ID == 0)
                                entity.TrocaDevolucaoMotivoEstabelecimento.Add(et);
                        }
                    }

                    context.SaveChanges(usuario);
                }

                result.Success = true;

            }
            catch (Exception ex)
            {

                result.Message = InnerException.Exception(ex);
            }
            return result;
        }

        public override void Excluir(TrocaDevolucaoMotivo model, Usuario usuario)
        {
            try
            {
                // The row is kept and only hidden from the Status 0 queries. The change persists
                // only if the model is tracked by this context.
                model.Status = 1;

                string urlPage = "/Movimentacao/TrocaDevolucaoMotivo";
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                var auditoria = auditoriaRepository.CriarAuditoria(3, "Motivo de Troca/Devolução", urlPage, urlPage, model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {

                throw new Exception(InnerException.Exception(ex));
            }
        }

        public object GetJson(List<TrocaDevolucaoMotivo> objetos)
        {
            // Destination GUIDs fall back to an empty string when the related establishment or
            // sector is null. Each linked establishment is listed with its own GUID and its
            // Estabelecimento's GUID.
            return objetos.Select(i => new
            {
                ID = i.ID,
                GUID = i.GUID.ToString(),
                i.Nome,
                i.Status,
                Destino = i.Destino,
                DestinoEstabelecimentoGUID = i.DestinoEstabelecimento == null ? "" : i.DestinoEstabelecimento.GUID.ToString(),
                DestinoSetorGUID = i.DestinoSetor == null ? "" : i.DestinoSetor.GUID.ToString(),
                Estabelecimentos = i.TrocaDevolucaoMotivoEstabelecimento.Select(x => new { x.GUID, EstabelecimentoGUID = x.Estabelecimento.GUID.ToString() })
            });
        }
    }
}
