/*
 * Validates an OrdemProducao before saving and computes derived quantities and costs for a
 * production item. ValidaDadosParaSalvar checks header fields, product lines, raw materials and
 * resources in that order and returns at the first failure. Along the way it removes zero-quantity
 * raw materials from the model and, on success, nulls a zero PessoaID. The two Calcular methods do
 * not modify their argument; each returns a new OrdemProducaoItem that holds only the computed
 * fields. None of the methods catches exceptions.
 */
using Infra.Resource;
using Models.Manufatura;
using System.Linq;
using static Models.Enums;

namespace Feature.Business.Manufatura
{
    public class OrdemProducaoBusiness
    {
        /// <summary>
        /// The modelo argument decides whether raw materials are required: when it equals
        /// OrdemProducaoModelo.Venda, an order with none passes.
        /// </summary>
        public static GenericSimpleResult ValidaDadosParaSalvar(OrdemProducao model, byte modelo)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            if (model.EstabelecimentoID == 0)
            {
                result.Message = "Campo Estabelecimento Obrigatório";
                return result;
            }

            if (model.ManufaturaAreaID == 0)
            {
                result.Message = "Campo Área Obrigatório";
                return result;
            }

            if (model.ManufaturaPrioridadeID == 0)
            {
                result.Message = "Campo Prioridade Obrigatório";
                return result;
            }

            // The emission, start and expected-completion dates and times are strings that are
            // only tested for being empty, not parsed.
            if (string.IsNullOrEmpty(model.EmissaoData))
            {
                result.Message = "Campo Emissão Obrigatório";
                return result;
            }

            if (string.IsNullOrEmpty(model.EmissaoHora))
            {
                result.Message = "Campo Emissão Obrigatório";
                return result;
            }

            if (string.IsNullOrEmpty(model.InicioData))
            {
                result.Message = "Campo Inicio Obrigatório";
                return result;
            }

            if (string.IsNullOrEmpty(model.InicioHora))
            {
                result.Message = "Campo Inicio Obrigatório";
                return result;
            }

            if (string.IsNullOrEmpty(model.PrevisaoConclusaoData))
            {
                result.Message = "Campo Previsão Conclusão Obrigatório";
                return result;
            }

            if (string.IsNullOrEmpty(model.PrevisaoConclusaoHora))
            {
                result.Message = "Campo Previsão Conclusão Obrigatório";
                return result;
            }

            if (model.ColaboradorID == 0)
            {
                result.Message = "Campo Colaborador Obrigatório";
                return result;
            }

            if (!model.OrdemProducaoItem.Any())
            {
                result.Message = "Selecione no mínimo um produto";
                return result;
            }

            foreach (var item in model.OrdemProducaoItem)
            {
                if (item.ItemID == 0)
                {
                    result.Message = "Selecione o produto";
                    return result;
                }

                if (item.QdePlanejada == decimal.Zero)
                {
                    result.Message = "Quantidade planejada de produto não pode ser igual a zero";
                    return result;
                }

                if (item.SetorID == 0)
                {
                    result.Message = "Setor do produto obrigatório";
                    return result;
                }
            }

            // Only raw materials with a nonzero quantity count here, because zero-quantity lines
            // are removed below.
            if (!model.OrdemProducaoMateriaPrima.Any(w => w.QdePlanejada != decimal.Zero) && modelo != (byte)OrdemProducaoModelo.Venda)
            {
                result.Message = "Obrigatório no mínimo uma matéria prima";
                return result;
            }

            // Zero-quantity raw materials are removed from the model itself, even if a later check
            // fails. The ToList snapshot lets Remove run without changing the sequence being
            // enumerated.
            foreach (var item in model.OrdemProducaoMateriaPrima.Where(w => w.QdePlanejada == decimal.Zero).ToList())
            {
                model.OrdemProducaoMateriaPrima.Remove(item);
            }

            foreach (var item in model.OrdemProducaoMateriaPrima)
            {
                if (item.SetorID == 0)
                {
                    result.Message = "Setor da matéria prima obrigatório";
                    return result;
                }

                if (item.QdePlanejada == decimal.Zero)
                {
                    result.Message = "Quantidade planejada da matéria prima não pode ser igual a zero";
                    return result;
                }
            }

            // Resources are checked only for a nonzero Qde; their RecursoProducaoID is not tested
            // here.
            foreach (var item in model.OrdemProducaoRecurso)
            {
                if (item.Qde == decimal.Zero)
                {
                    result.Message = "Quantidade do recurso não pode ser igual a zero";
                    return result;
                }
            }

            // This line is reached only on success, so a failed validation leaves a zero PessoaID
            // as 0.
            if (model.PessoaID == 0) { model.PessoaID = null; }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// QdePerda and QdeAdicionada are the same difference with opposite signs, and
        /// CustoEsperado is the cost per completed unit. Example: QdePlanejada 10, QdeConcluida 12
        /// and Custo 60 give QdePerda -2, QdeAdicionada 2, CustoEsperado 5 and Rendimento 10. A
        /// QdeConcluida of 0 makes the decimal division throw DivideByZeroException.
        /// </summary>
        public static OrdemProducaoItem CalcularProducao(OrdemProducaoItem item)
        {
            OrdemProducaoItem itemCalculado = new OrdemProducaoItem();

            itemCalculado.QdePerda = item.QdePlanejada - item.QdeConcluida;
            itemCalculado.QdeAdicionada = item.QdeConcluida - item.QdePlanejada;
            itemCalculado.CustoEsperado = item.Custo / item.QdeConcluida;
            itemCalculado.Rendimento = itemCalculado.CustoEsperado * itemCalculado.QdeAdicionada;

            return itemCalculado;
        }

        /// <summary>
        /// The formulas divide by QdePlanejada and QdeAdicionada, so either being 0 throws.
        /// Example: Custo 2, QdePlanejada 10, Rendimento 0.9 and QdeAdicionada 8 give CustoEsperado
        /// 1.8 and QdePerda 2. QdeDiminuida is (0.02 / 8) × 2000 = 5, QdeBaixada is (20 + 5) / 10 =
        /// 2.5, and QdeRecusada is 2.5 × 0.9 = 2.25.
        /// </summary>
        public static OrdemProducaoItem CalcularBeneficiamento(OrdemProducaoItem item)
        {
            OrdemProducaoItem itemCalculado = new OrdemProducaoItem();

            itemCalculado.CustoEsperado = (item.Custo * item.QdePlanejada * item.Rendimento) / item.QdePlanejada;
            itemCalculado.QdePerda = item.QdePlanejada - item.QdeAdicionada;
            itemCalculado.QdeDiminuida = (item.Custo * item.QdePlanejada / 1000) / item.QdeAdicionada * (itemCalculado.QdePerda * 1000);
            itemCalculado.QdeBaixada = (item.Custo * item.QdePlanejada + itemCalculado.QdeDiminuida) / item.QdePlanejada;
            itemCalculado.QdeRecusada = itemCalculado.QdeBaixada * item.Rendimento;

            return itemCalculado;
        }
    }
}
