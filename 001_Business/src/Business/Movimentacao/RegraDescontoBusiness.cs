/*
 * Handles discount rules (RegraDesconto). Validacao checks a rule before saving and stamps
 * identity and timestamps on the rule and its child lists. ValidaRegra looks up the table row
 * matching a movement type and amount and works out the discount from it. Validacao changes the
 * model in place, while ValidaRegra only reads it.
 */
using Infra.Resource;
using Models.Movimentacao;
using System;
using System.Linq;
using ViewModels.Movimentacao;

namespace Business.Movimentacao
{
    public class RegraDescontoBusiness
    {
        /// <summary>
        /// Requires a name and at least one table row, checked in that order. The first failure is
        /// returned and Success stays unset.
        /// </summary>
        public static GenericSimpleResult Validacao(RegraDesconto model)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                if (string.IsNullOrEmpty(model.Nome))
                {
                    result.Message = "Campo Nome Obrigatório";
                    return result;
                }

                if (!model.RegraDescontoTabela.Any())
                {
                    result.Message = "Nenhuma regra de tabela configurada";
                    return result;
                }

                #region item
                // A new rule (ID zero) keeps any GUID, Inclusao or Edicao the caller set and fills
                // only the ones left empty. An existing rule has Edicao set to now.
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
                #endregion

                #region categorias
                // Child rows are stamped only when new (ID zero), and existing children are left
                // untouched, Edicao included. The same pattern repeats for colaboradores,
                // estabelecimentos, itens and tabelas.
                foreach (var item in model.RegraDescontoCategoria)
                {
                    if (item.ID == 0)
                    {
                        if (item.GUID == Guid.Empty)
                            item.GUID = Guid.NewGuid();

                        if (item.Inclusao == DateTime.MinValue)
                            item.Inclusao = DateTime.Now;

                        if (item.Edicao == DateTime.MinValue)
                            item.Edicao = DateTime.Now;
                    }
                }
                #endregion

                #region Colaboradores
                foreach (var item in model.RegraDescontoColaborador)
                {
                    if (item.ID == 0)
                    {
                        if (item.GUID == Guid.Empty)
                            item.GUID = Guid.NewGuid();

                        if (item.Inclusao == DateTime.MinValue)
                            item.Inclusao = DateTime.Now;

                        if (item.Edicao == DateTime.MinValue)
                            item.Edicao = DateTime.Now;
                    }
                }
                #endregion

                #region Estabelecimentos
                foreach (var item in model.RegraDescontoEstabelecimento)
                {
                    if (item.ID == 0)
                    {
                        if (item.GUID == Guid.Empty)
                            item.GUID = Guid.NewGuid();

                        if (item.Inclusao == DateTime.MinValue)
                            item.Inclusao = DateTime.Now;

                        if (item.Edicao == DateTime.MinValue)
                            item.Edicao = DateTime.Now;
                    }
                }
                #endregion

                #region Item
                foreach (var item in model.RegraDescontoItem)
                {
                    if (item.ID == 0)
                    {
                        if (item.GUID == Guid.Empty)
                            item.GUID = Guid.NewGuid();

                        if (item.Inclusao == DateTime.MinValue)
                            item.Inclusao = DateTime.Now;

                        if (item.Edicao == DateTime.MinValue)
                            item.Edicao = DateTime.Now;
                    }
                }
                #endregion

                #region Tabelas
                foreach (var item in model.RegraDescontoTabela)
                {
                    if (item.ID == 0)
                    {
                        if (item.GUID == Guid.Empty)
                            item.GUID = Guid.NewGuid();

                        if (item.Inclusao == DateTime.MinValue)
                            item.Inclusao = DateTime.Now;

                        if (item.Edicao == DateTime.MinValue)
                            item.Edicao = DateTime.Now;
                    }
                }
                #endregion

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }
            return result;

        }

        /// <summary>
        /// Result.Result is created before any check, so callers get a non-null object even on
        /// failure; only Success tells whether it holds a discount.
        /// </summary>
        public static GenericResult<RetornoRegraDescontoViewModel> ValidaRegra(RegraDesconto model, byte modalidade, decimal total)
        {
            GenericResult<RetornoRegraDescontoViewModel> result = new GenericResult<RetornoRegraDescontoViewModel>();
            result.Result = new RetornoRegraDescontoViewModel();

            if (model == null)
            {
                result.Message = "Objeto inválido";
                return result;
            }

            // Both ends of the range are inclusive, so with rows 0–100 and 100–500 for the same
            // modalidade, a total of 100 matches both; when rows overlap, the first one in the
            // collection wins.
            var regraTabela = model.RegraDescontoTabela.FirstOrDefault(f => f.MovimentoTipo == modalidade
                                                                            && f.De <= total
                                                                            && f.Ate >= total);
            if (regraTabela == null)
            {

                result.Message = "Tabela não encontrada para esse valor: " + total.ToString("N");
                return result;
            }

            // A zero parameter is rejected, so a row that is found never yields a zero discount.
            if (regraTabela.Valor == new decimal(0.00))
            {
                result.Message = "Parametro não pode ser zero na tabela da regra";
                return result;
            }

            result.Result.Tipo = regraTabela.Tipo;
                        
            // Tipo 0 is a percentage: a total of 250.00 with Valor 10 gives 25.00. decimal.Round
            // uses banker's rounding, so 100.50 at 5 percent, which is 5.025, becomes 5.02. Any
            // other Tipo is a fixed amount equal to Valor, which is also returned as the maximum
            // value.
            if (regraTabela.Tipo == 0)
            {
                result.Result.Desconto = decimal.Round(((total * regraTabela.Valor) / 100), 2);
                result.Result.DescontoMaximoPercentual = regraTabela.Valor;
            }
            else
            {
                result.Result.DescontoMaximoValor = regraTabela.Valor;
                result.Result.Desconto = regraTabela.Valor;
            }

            result.Success = true;
            return result;
        }

    }
}
