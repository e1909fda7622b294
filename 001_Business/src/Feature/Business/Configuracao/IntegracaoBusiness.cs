/*
 * Checks an Integracao before saving and, when it passes, encodes its credentials in place with
 * Cryptography.Codificar. A new record (ID 0) gets a GUID and timestamps before any check, so
 * these are set even if validation fails. Which credentials are required depends on Tipo. The
 * method has no try/catch, so exceptions reach the caller.
 */
using Infra.Resource;
using Infra.Security;
using Models.Configuracao;
using System;

namespace Feature.Business.Configuracao
{
    public class IntegracaoBusiness
    {
        public static GenericSimpleResult ValidaDadosParaSalvar(Integracao model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            if (model.ID == 0)
            {
                model.GUID = Guid.NewGuid();
                model.Inclusao = DateTime.Now;
                model.Edicao = DateTime.Now;
            }

            // The name must be present and at most 80 characters long.
            if (string.IsNullOrEmpty(model.Nome))
            {
                result.Message = "Atenção: Campo Nome Obrigatório";
                return result;
            }
            else if (model.Nome.Length > 80)
            {
                result.Message = "Limite do campo Nome é 80 caracteres";
                return result;
            }

            // MercadoEletronico requires both Usuario and Senha, and iFood requires only Senha;
            // any other Tipo has no credential requirement.
            if (model.Tipo == (byte)Models.Enums.TipoIntegracao.MercadoEletronico)
            {
                if (string.IsNullOrEmpty(model.Usuario))
                {
                    result.Message = "Campo Chave Acesso Obrigatório";
                    return result;
                }

                if (string.IsNullOrEmpty(model.Senha))
                {
                    result.Message = "Campo Chave Secreta Obrigatório";
                    return result;
                }
            }
            else if (model.Tipo == (byte)Models.Enums.TipoIntegracao.iFood)
            {
                if (string.IsNullOrEmpty(model.Senha))
                {
                    result.Message = "Campo Token Obrigatório";
                    return result;
                }
            }

            // Encoding happens only on the success path and only for non-empty values, and it
            // replaces the stored text with the Codificar output.
            if (!string.IsNullOrEmpty(model.Usuario))
            {
                model.Usuario = Cryptography.Codificar(model.Usuario);
            }

            if (!string.IsNullOrEmpty(model.Senha))
            {
                model.Senha = Cryptography.Codificar(model.Senha);
            }

            result.Success = true;
            return result;
        }
    }
}
