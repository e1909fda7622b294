/*
 * Validates a goal or projection (MetaProjecao) before it is accepted, returning the first failing
 * rule as the message. It needs a name of at most 80 characters and at least one item, and for
 * sales goals broken down by day, every item must carry a date.
 */
using Infra.Resource;
using Models.dbo;
using MetaProjecaoGrupo = Enumerador.dbo.MetaProjecaoGrupo;
using MetaProjecaoDetalhe = Enumerador.dbo.MetaProjecaoDetalhar;
using System;
using System.Linq;

namespace Business.dbo
{
    public static class MetaProjecaoBusiness
    {
        public static GenericSimpleResult ValidaCampos(MetaProjecao model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {

                // Emptiness is tested before length, so Nome is non-null when its length is read;
                // a name of exactly 80 characters passes.
                if (string.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Atenção: Campo Nome Obrigatório";
                    return result;
                }

                if (model.Nome.Length > 80)
                {
                    result.Message = "Limite do campo Nome é 80 caracteres";
                    return result;
                }

                if (!model.MetaProjecaoItem.Any())
                {
                    result.Message = "Informe algum item da meta/projeção";
                    return result;
                }


                // The date rule applies only when Grupo is Venda and Detalhe is Dias. The loop
                // stops at the first item whose Data is null or DateTime.MinValue.
                if (model.Grupo == (byte)MetaProjecaoGrupo.Venda)
                {
                    foreach (var item in model.MetaProjecaoItem)
                    {
                        if (model.Detalhe == (byte)MetaProjecaoDetalhe.Dias)
                        {
                            if (!item.Data.HasValue || item.Data.Value == DateTime.MinValue)
                            {
                                result.Message = "Informe a data da meta/projeção";
                                return result;
                            }
                        }
                    }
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
