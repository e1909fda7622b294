/*
 * Validates a Coletagem before it is saved, finalized or reversed, and returns a
 * GenericSimpleResult. Success is set only after every check passes, and Message holds the first
 * rule that failed. Validacao and ValidacaoAdicional also fill in a missing GUID, Inclusao and
 * Edicao on the header and on each line, so the caller's model is changed in place, but only once
 * the required-field checks have passed. ValidacaoFinalizar and ValidacaoEstornar only read Fim
 * and Situacao. Any exception, such as a null line collection reaching Any, is caught and turned
 * into the Message instead of propagating.
 */
using System;
using System.Linq;
using Infra.Resource;
using Models.Movimentacao;

namespace Business.Movimentacao
{
    public class ColetagemBusiness
    {
        public static GenericSimpleResult Validacao(Coletagem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // Checks run in this order and stop at the first failure: Inicio, then
                // ItemFinalID, then at least one ColetagemItem.
                if (model.Inicio == DateTime.MinValue)
                {
                    result.Message = "Campo Inicio Obrigatório";
                    return result;
                }

                if (model.ItemFinalID == 0)
                {
                    result.Message = "Campo Produto Final Obrigatório";
                    return result;
                }

                if (!model.ColetagemItem.Any())
                {
                    result.Message = "Nenhum Produto Selecionado";
                    return result;
                }

                // Defaults are filled only where a value is unset. A GUID that is already present,
                // or a timestamp other than DateTime.MinValue, is kept, so validating a saved
                // record again keeps its GUID and original Inclusao.
                if (model.GUID == Guid.Empty)
                {
                    model.GUID = Guid.NewGuid();
                }

                if (model.Inclusao == DateTime.MinValue)
                {
                    model.Inclusao = DateTime.Now;
                }

                if (model.Edicao == DateTime.MinValue)
                {
                    model.Edicao = DateTime.Now;
                }

                // Each line gets the same treatment as the header, so new lines and lines that
                // already carry values can be mixed in one list.
                foreach (var item in model.ColetagemItem)
                {
                    if (item.GUID == Guid.Empty)
                    {
                        item.GUID = Guid.NewGuid();
                    }

                    if (item.Inclusao == DateTime.MinValue)
                    {
                        item.Inclusao = DateTime.Now;
                    }

                    if (item.Edicao == DateTime.MinValue)
                    {
                        item.Edicao = DateTime.Now;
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

        public static GenericSimpleResult ValidacaoAdicional(Coletagem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // Only the additional lines are required here; header fields such as Inicio and
                // ItemFinalID are not checked.
                if (!model.ColetagemAdicional.Any())
                {
                    result.Message = "Nenhum Produto Selecionado";
                    return result;
                }

                foreach (var item in model.ColetagemAdicional)
                {
                    if (item.GUID == Guid.Empty)
                    {
                        item.GUID = Guid.NewGuid();
                    }

                    if (item.Inclusao == DateTime.MinValue)
                    {
                        item.Inclusao = DateTime.Now;
                    }

                    if (item.Edicao == DateTime.MinValue)
                    {
                        item.Edicao = DateTime.Now;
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

        public static GenericSimpleResult ValidacaoFinalizar(Coletagem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                if (model.Fim == DateTime.MinValue)
                {
                    result.Message = "Campo Fim Obrigatório";
                    return result;
                }

                // The messages report Situacao 2 as excluded and 1 as finalized; any other value
                // passes, provided Fim is set.
                if (model.Situacao == 2)
                {
                    result.Message = "Coletagem se encontra excluído";
                    return result;
                }

                if (model.Situacao == 1)
                {
                    result.Message = "Coletagem se encontra finalizado";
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

        public static GenericSimpleResult ValidacaoEstornar(Coletagem model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // The excluded check comes first so that a Situacao of 2 gets its own message.
                // Without it, 2 would fall into the branch below, which rejects every value other
                // than 1 as not finalized.
                if (model.Situacao == 2)
                {
                    result.Message = "Coletagem se encontra excluído";
                    return result;
                }

                if (model.Situacao != 1)
                {
                    result.Message = "Coletagem não se encontra finalizado";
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
