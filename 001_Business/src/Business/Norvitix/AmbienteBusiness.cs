/*
 * Checks an Ambiente before it is saved: Nome must be non-empty and at most 80 characters, and the
 * first failed check sets Message and returns without setting Success.
 */
using Infra.Resource;
using Models.Aeb;

namespace Business.Norvitix {
    public class AmbienteBusiness {
        public static GenericSimpleResult ValidaDadosParaSalvar(Ambiente model) {
            var response = new GenericSimpleResult();

            if (string.IsNullOrEmpty(model.Nome))
            {
                response.Message = "Atenção: Campo Nome Obrigatório";
                return response;
            }

            if (model.Nome.Length > 80)
            {
                response.Message = "Limite do campo Nome é 80 caracteres";
                return response;
            }

            // Reached only when both checks pass, for example a 5-character Nome.
            response.Success = true;
            return response;
        }
    }
}
