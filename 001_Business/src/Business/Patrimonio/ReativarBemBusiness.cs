/*
 * Validates a ReativarBem after stamping it with the current time and a new GUID. It requires
 * ItemID and then the destination data that its Localizacao calls for. The first missing field
 * ends the method with a message, and exceptions are reported the same way.
 */
using System;
using Infra.Resource;
using Models.Patrimonio;

namespace Business.Patrimonio
{
    public class ReativarBemBusiness
    {
        public static GenericSimpleResult ValidaCampos(ReativarBem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // The timestamps and the GUID are replaced unconditionally, before any check, so a
                // rejected model is still changed.
                model.Inclusao = DateTime.Now;
                model.Edicao = DateTime.Now;
                model.GUID = Guid.NewGuid();

                if (model.ItemID == 0)
                {
                    result.Message = "Campo Bem Obrigatório";
                    return result;
                }
                else if (model.Localizacao == (byte)Models.Enums.ItemMovimentoLocalizacao.Suprimentos)
                {
                    // Both Suprimentos and Cliente require PessoaID and differ only in the
                    // message; null and 0 both count as missing.
                    if (model.PessoaID == null || model.PessoaID == 0)
                    {
                        result.Message = "Campo Colaborador Obrigatório";
                        return result;
                    }
                }
                else if (model.Localizacao == (byte)Models.Enums.ItemMovimentoLocalizacao.Cliente)
                {
                    if (model.PessoaID == null || model.PessoaID == 0)
                    {
                        result.Message = "Campo Cliente Obrigatório";
                        return result;
                    }
                }
                else if (model.Localizacao == (byte)Models.Enums.ItemMovimentoLocalizacao.Ambiente)
                {
                    // An Ambiente destination requires both PatrimonioAmbienteID and
                    // EstabelecimentoID, checked in that order.
                    if (model.PatrimonioAmbienteID == null || model.PatrimonioAmbienteID == 0)
                    {
                        result.Message = "Campo Ambiente Obrigatório";
                        return result;
                    }

                    if (model.EstabelecimentoID == null || model.EstabelecimentoID == 0)
                    {
                        result.Message = "Campo Estabelecimento Obrigatório";
                        return result;
                    }
                }

                // A Localizacao that matches none of the three branches passes with only ItemID
                // checked.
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
