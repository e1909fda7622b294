/*
 * Reads, saves and soft-deletes movement reasons scoped by EmpresaID. The list queries return only
 * reasons with Status 0, which Excluir changes to 1. The establishment and type filters also
 * accept reasons whose EstabelecimentoID or Tipo is null, so an unset value acts as a wildcard.
 * Salvar validates Nome and permission, then creates through Novo or updates the stored record,
 * reporting problems in its result instead of throwing. Excluir records an audit entry before
 * saving.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class MovimentoMotivoRepository : GenericRepository<MovimentoMotivo>
    {

        public MovimentoMotivoRepository(EntitiesContext context)
            :base(context){}

        public List<MovimentoMotivo> ObterTodosPorEmpresa(int empresaId)
        {
            return this.context.MovimentoMotivo.Where(f => f.EmpresaID == empresaId && f.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public List<MovimentoMotivo> ObterTodosPorEmpresaEstabelecimentoTipo(int empresaId, long estabelecimentoId, byte tipo)
        {
            // A reason matches when each optional field is null or equal to the argument. With
            // estabelecimentoId 3 and tipo 1, reasons for establishment null or 3 and type null or
            // 1 are returned, while one for establishment 4 is not.
            return this.context.MovimentoMotivo.Where(f => f.EmpresaID == empresaId && f.Status == 0 && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == estabelecimentoId) && (f.Tipo == null || f.Tipo.Value == tipo)).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosPorEmpresaEstabelecimentoTipoComboBox(int empresaId, long estabelecimentoId, byte tipo)
        {
           // Uses the same filter as above, projected for a combo box in which id2 carries
           // EstabelecimentoID, or 0 when none is set. The query stays deferred until it is
           // enumerated.
           return this.context.MovimentoMotivo.Where(f => f.EmpresaID == empresaId && f.Status == 0 && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == estabelecimentoId) && (f.Tipo == null || f.Tipo.Value == tipo)).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome, id2 = (long?)s.EstabelecimentoID ?? 0 }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // Unlike the lists above, Status is not filtered, so reasons marked with 1 by Excluir
            // still appear here.
            return this.context.MovimentoMotivo.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome, id2 = (long?)s.EstabelecimentoID ?? 0 }).OrderBy(o => o.nome);
        }

        public GenericSimpleResult Salvar(MovimentoMotivo model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Validation runs before the permission check. An empty Nome, or one longer than
                // 80 characters, returns with Success false, while exactly 80 characters is
                // accepted.
                if (String.IsNullOrEmpty(model.Nome))
                    result.Message = "Atenção: Campo Nome Obrigatório";
                else if (model.Nome.Length > 80)
                    result.Message = "Limite do campo Nome é 80 caracteres";
                else
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    if (model.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MovimentoMotivo/Novo"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }
                        model.Inclusao = DateTime.Now;
                        model.Edicao = DateTime.Now;
                        model.GUID = Guid.NewGuid();
                        model.EmpresaID = usuario.EmpresaID;
                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MovimentoMotivo/Editar"))
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }
                        // Only Edicao, Nome, Tipo and EstabelecimentoID are copied, so GUID,
                        // Inclusao, EmpresaID and Status keep their stored values.
                        var entity = ObterPorId(model.ID);
                        entity.Edicao = DateTime.Now;
                        entity.Nome = model.Nome;
                        entity.Tipo = model.Tipo ?? null;
                        entity.EstabelecimentoID = model.EstabelecimentoID;
                        context.SaveChangesBasic();
                    }
                    result.Success = true;
                }

            }
            catch (Exception ex)
            {

                result.Message = InnerException.Exception(ex);
            }

            return result;
        }

        public override void Excluir(MovimentoMotivo model, Usuario usuario)
        {
            try
            {
                // The row is kept and only Status is set to 1, which hides it from the Status 0
                // queries. The change is saved only if the model is tracked by this context.
                model.Status = 1;

                string urlPage = "/Movimentacao/MovimentoMotivo";
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                var auditoria = auditoriaRepository.CriarAuditoria(3, "Motivo de Movimento", urlPage, urlPage, model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {

                throw new Exception(InnerException.Exception(ex));
            }
        }

        public object GetJson(List<MovimentoMotivo> objetos)
        {
            // EstabelecimentoGUID becomes an empty string when the reason has no establishment, so
            // the field is always a string.
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                i.Nome,
                i.Status,
                Tipo = i.Tipo ?? null,
                EstabelecimentoGUID = i.Estabelecimento == null ? "" : i.Estabelecimento.GUID.ToString()
            });
        }
    }           
}
