/*
 * Validates a Pessoa in two separate calls. ValidaCampos checks that Nome is 4 to 80 characters
 * long and that an optional RazaoSocial is at most 80. ValidarDadosEndereco checks each address
 * against fixed rules and against CEP and Bairro rules that a PainelControle can switch on. Both
 * return a GenericSimpleResult holding the first failure message. They set Success only when every
 * check passes, and they turn any exception into a message through InnerException.Exception
 * instead of throwing.
 */
using Infra.Resource;
using Models.Configuracao;
using Models.dbo;
using TipoEndereco = Enumerador.dbo.EnderecoTipo;
using System;
using System.Linq;

namespace Business.dbo
{
    public static class PessoaBusiness
    {
        public static GenericSimpleResult ValidaCampos(Pessoa model)
        {
            var response = new GenericSimpleResult();

            try
            {
                if (string.IsNullOrEmpty(model.Nome))
                {
                    response.Message = "Atenção: Campo Nome Obrigatório";
                    return response;
                }
                // Lengths 4 through 80 pass; a 3-character Nome stops here before the upper limit
                // is checked.
                if (model.Nome.Length < 4)
                {
                    response.Message = "Campo Nome precisa ter no minimo 4 caracteres";
                    return response;
                }
                if (model.Nome.Length > 80)
                {
                    response.Message = "Limite do campo Nome é 80 caracteres";
                    return response;
                }

                // RazaoSocial is optional, so null or empty skips its length check entirely.
                if (!string.IsNullOrEmpty(model.RazaoSocial))
                {
                    if (model.RazaoSocial.Length > 80)
                    {
                        response.Message = "Limite do campo Razão Social é 80 caracteres";
                        return response;
                    }
                }

                response.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception, such as one thrown while reading a null model, becomes the
                // Message, and Success stays unset.
                response.Message = InnerException.Exception(ex, false);
            }

            return response;
        }
        public static GenericSimpleResult ValidarDadosEndereco(Pessoa pessoa, PainelControle painelControle)
        {
            var response = new GenericSimpleResult();
            // Remembers whether a Principal address has already been seen in this list, so a
            // second one is rejected.
            var hasTipoEnderecoPrincipal = false;

            try
            {
                // An empty address list skips every per-address check and passes.
                if (pessoa.PessoaEndereco.Any())
                {
                    foreach (var endereco in pessoa.PessoaEndereco)
                    {
                        // CEP and Bairro are required only when PainelControleGeral exists and its
                        // flag for that field is on; Logradouro and MunicipioID are checked
                        // regardless.
                        if (painelControle.PainelControleGeral != null)
                        {
                            if (painelControle.PainelControleGeral.ParticipanteEnderecoCepObrigatorio
                            && string.IsNullOrEmpty(endereco.CEP))
                            {
                                response.Message = "CEP obrigatório no endereço!";
                                return response;
                            }

                            if (painelControle.PainelControleGeral.ParticipanteEnderecoBairroObrigatorio
                            && string.IsNullOrEmpty(endereco.Bairro))
                            {
                                response.Message = "Bairro obrigatório no endereço!";
                                return response;
                            }
                        }

                        if (string.IsNullOrEmpty(endereco.Logradouro))
                        {
                            response.Message = "Logradouro obrigatório no endereço!";
                            return response;
                        }

                        // A MunicipioID of 0 fails the same way a blank field does.
                        if (endereco.MunicipioID == 0)
                        {
                            response.Message = "Municipio/CE obrigatório no endereço!";
                            return response;
                        }

                        // Addresses are checked in list order. With types Principal, other,
                        // Principal, the first sets the flag and the third returns the duplicate
                        // message. An earlier address with a missing field reports that field
                        // first.
                        if (endereco.Tipo == (int)TipoEndereco.Principal)
                        {
                            if (hasTipoEnderecoPrincipal)
                            {
                                response.Message = "Não se pode cadastrar dois ou mais endereços do tipo principal.";
                                return response;
                            }

                            hasTipoEnderecoPrincipal = true;
                        }
                    }
                }

                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Message = InnerException.Exception(ex, false);
            }

            return response;
        }
    }
}
