/*
 * Validates a ModeloLoteOrdemProducao before saving. It requires an establishment, a name of 1 to
 * 80 characters, and at least one product line with an ItemID and a nonzero Qde. The first failure
 * returns with its message, and exceptions are not caught.
 */
using Infra.Resource;
using Models.Manufatura;
using System.Linq;

namespace Feature.Business.Manufatura
{
    public class ModeloLoteOrdemProducaoBusiness
    {
        public static GenericSimpleResult ValidaDadosParaSalvar(ModeloLoteOrdemProducao model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            // Unlike the ModeloOrdemProducao validation, a zero EstabelecimentoID is rejected here
            // rather than turned into null.
            if (model.EstabelecimentoID == 0)
            {
                result.Message = "Campo Estabelecimento Obrigatório";
                return result;
            }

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

            // An empty line list passes this loop untouched and is then rejected by the Any check
            // after it; a negative Qde passes.
            foreach (var item in model.ModeloLoteOrdemProducaoItem)
            {
                if (item.ItemID == 0)
                {
                    result.Message = "Campo produto obrigatório";
                    return result;
                }

                if (item.Qde == decimal.Zero)
                {
                    result.Message = "Quantidade do produto não pode ser igual a zero";
                    return result;
                }
            }

            if (!model.ModeloLoteOrdemProducaoItem.Any())
            {
                result.Message = "Obrigatório no mínimo um produto";
                return result;
            }

            result.Success = true;
            return result;
        }
    }
}
