/*
 * Validates a marketplace-to-payment-method mapping and then stamps its bookkeeping fields, so the
 * model is changed in place and is ready to save only when Success is true. Required fields are
 * checked in a fixed order, and only the first missing one is reported.
 */
using Infra.Resource;
using Models.Movimentacao;
using System;

namespace Business.Movimentacao
{
    public class MarketPlaceFormaPagamentoBusiness
    {
        public static GenericSimpleResult Validacao(MarketPlaceFormaPagamento model)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // A zero ID means nothing was chosen, and the code and name must be non-empty
                // strings.
                if (model.EstabelecimentoID == 0)
                {
                    result.Message = "Campo Estabelecimento Obrigatório";
                    return result;
                }

                if (model.MarketPlaceID == 0)
                {
                    result.Message = "Campo MarketPlace Obrigatório";
                    return result;
                }

                if (model.FormaPagamentoID == 0)
                {
                    result.Message = "Campo Forma de Pagamento Obrigatório";
                    return result;
                }

                if (string.IsNullOrEmpty(model.MarketPlaceCodigo))
                {
                    result.Message = "Campo Código Obrigatório";
                    return result;
                }

                if (string.IsNullOrEmpty(model.MarketPlaceNome))
                {
                    result.Message = "Atenção: Campo Nome Obrigatório";
                    return result;
                }

                // An ID of zero marks a new record. Its GUID, Inclusao and Edicao are filled only
                // while still at their empty values, so values set by the caller are kept. An
                // existing record always gets Edicao set to now.
                if (model.ID == 0)
                {
                    if (model.GUID == Guid.Empty)
                        model.GUID = Guid.NewGuid();

                    if (model.Inclusao == DateTime.MinValue)
                        model.Inclusao = DateTime.Now;
                                        
                    if (model.Edicao == DateTime.MinValue)
                        model.Edicao = DateTime.Now;
                }
                else
                {
                    model.Edicao = DateTime.Now;
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                // An exception, for example from a null model, becomes the message, and Success
                // stays unset.
                result.Message = InnerException.Exception(ex);
            }
            return result;

        }
    }
}
