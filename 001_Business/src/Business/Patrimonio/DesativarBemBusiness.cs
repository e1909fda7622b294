/*
 * Stamps a DesativarBem with the current time and a new GUID, then rejects it when ItemID is 0;
 * exceptions are reported through Message.
 */
using Infra.Resource;
using Models.Patrimonio;
using System;

namespace Business.Patrimonio
{
    public class DesativarBemBusiness
    {
        public static GenericSimpleResult ValidaCampos(DesativarBem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // These values are overwritten on every call, before validation, so even a
                // rejected model leaves with a fresh GUID and new timestamps.
                model.Inclusao = DateTime.Now;
                model.Edicao = DateTime.Now;
                model.GUID = Guid.NewGuid();

                if (model.ItemID == 0)
                {
                    result.Message = "Campo Bem Obrigatório";
                    return result;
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
