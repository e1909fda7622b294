/*
 * Validates a ModeloOrdemProducao before saving. It requires a name of 1 to 80 characters, at
 * least one product line and valid resource lines. It returns at the first problem with a message
 * in a GenericSimpleResult and has no exception handling.
 */
using Infra.Resource;
using Models.Manufatura;
using System.Linq;

namespace Feature.Business.Manufatura
{
    public class IntegracaoBusiness
    {
        public static GenericSimpleResult ValidaDadosParaSalvar(ModeloOrdemProducao model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            // Zero IDs are turned into null before any check, so these establishment and sector
            // links are cleared even when validation later fails.
            if (model.EstabelecimentoID == 0) { model.EstabelecimentoID = null; }
            if (model.SetorEntradaID == 0) { model.SetorEntradaID = null; }
            if (model.SetorSaidaID == 0) { model.SetorSaidaID = null; }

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

            // Each line needs an ItemID and a nonzero Qde; a negative quantity passes. The
            // emptiness check comes after this loop, which does nothing on an empty list.
            foreach (var item in model.ModeloOrdemProducaoItem)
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

            if (!model.ModeloOrdemProducaoItem.Any())
            {
                result.Message = "Obrigatório no mínimo um produto";
                return result;
            }

            // Resource lines may be absent, but each line that is present needs a
            // RecursoProducaoID and a nonzero Qde.
            foreach(ModeloOrdemProducaoRecurso recurso in model.ModeloOrdemProducaoRecurso)
            {
                if (recurso.RecursoProducaoID == 0)
                {
                    result.Message = "Campo recurso obrigatório";
                    return result;
                }

                if (recurso.Qde == decimal.Zero)
                {
                    result.Message = "Quantidade do recurso não pode ser igual a zero";
                    return result;
                }
            }

            result.Success = true;

            return result;
        }
    }
}
