/*
 * Saves call-center payment-method settings after checking the user's permission group against a
 * separate route for create and for edit. New records are stamped with the user's EmpresaID before
 * Novo. Edits load the stored record, refuse it when it belongs to another EmpresaID and change
 * only FormaPagamentoID. Every failure, including the permission refusals, is caught and returned
 * as Message with Success left false instead of being thrown.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Data.Entity;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class CallCenterFormaPagamentoRepository : GenericRepository<CallCenterFormaPagamento>
    {

        public CallCenterFormaPagamentoRepository(EntitiesContext context)
            : base(context)
        { }


        public GenericSimpleResult Salvar(CallCenterFormaPagamento model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                if (model.ID == 0)
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CallCenter/PorFormaPagamento/Novo"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    // EmpresaID comes from the user, not the incoming model, so a new record
                    // belongs to the saving user's company.
                    model.EmpresaID = usuario.EmpresaID;
                    Novo(model, usuario);
                }
                else
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CallCenter/PorFormaPagamento/Editar"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    var entity = ObterPorId(model.ID);
                    // Rejecting a stored record from another EmpresaID stops a user from editing
                    // another company's setting by sending its ID.
                    if (entity.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    entity.FormaPagamentoID = model.FormaPagamentoID;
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
    }
}
