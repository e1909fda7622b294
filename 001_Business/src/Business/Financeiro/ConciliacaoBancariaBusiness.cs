/*
 * Checks a bank reconciliation (ConciliacaoBancaria) before it is accepted. It needs at least one
 * transaction, and repeated transaction identifiers are refused unless the model's
 * PassarTransacaoDuplicada flag allows them; the duplicate message names each repeated identifier
 * once.
 */
using Infra.Resource;
using Models.Financeiro;
using System;
using System.Linq;

namespace Business.Financeiro
{
    public static class ConciliacaoBancariaBusiness
    {
        public static GenericSimpleResult ValidaCampos(ConciliacaoBancaria model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // An empty transaction list fails here, before the duplicate check, and the flag
                // cannot bypass it.
                if (!model.ConciliacaoBancariaTransacao.Any())
                {
                    result.Message = "Obrigatório no minimo uma transação";
                    return result;
                }

                // Groups with more than one member are duplicates. This query and objIdentificador
                // find the same groups: this one only decides whether to fail, and the other
                // builds the message.
                var duplicateItems = model.ConciliacaoBancariaTransacao
                                        .GroupBy(x => new { x.Identificador })
                                        .Where(x => x.Skip(1).Any());


                var objIdentificador = model.ConciliacaoBancariaTransacao.GroupBy(x => x.Identificador)
                                                      .Where(i => i.Count() > 1)
                                                      .Select(i => new { Identificador = i.Key })
                                                      .ToList();

                if (!model.PassarTransacaoDuplicada && duplicateItems.Count() >= 1)
                {
                    string Identificador = "";
                    // Joins the identifiers with ", ": transactions A, B, A, C, C produce a
                    // message listing A and C.
                    foreach (var _Identificador in objIdentificador)
                    {
                        if (Identificador == "")
                            Identificador += _Identificador.Identificador;
                        else
                            Identificador += ", " + _Identificador.Identificador;
                    }
                    result.Message = "Transação duplicada: " + Identificador;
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
