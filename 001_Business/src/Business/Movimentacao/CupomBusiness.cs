/*
 * Decides whether a Cupom may be applied for the establishment, moment, neighbourhood and person
 * given in a CupomParametrosViewModel. Each restriction is checked in turn, and the first one that
 * rejects ends the method with a message; Success is set only when all of them pass. An empty
 * restriction list on the coupon (establishments, neighbourhoods or persons) means no restriction
 * of that kind. Exceptions are caught and reported through Message.
 */
using System;
using System.Linq;
using Infra.Resource;
using Models.Movimentacao;
using ViewModels.Movimentacao;

namespace Business.Movimentacao
{
    public class CupomBusiness
    {
        public static GenericSimpleResult ValidaCupom(Cupom cupom, CupomParametrosViewModel parametros)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // With no CupomEstabelecimento rows the coupon is accepted at any establishment;
                // with rows, EstabelecimentoId must match one of them.
                if (cupom.CupomEstabelecimento.Any() &&
                                        !cupom.CupomEstabelecimento.Any(a => a.EstabelecimentoID == parametros.EstabelecimentoId))
                {
                    result.Message = "Cupom não pode ser aplicado nesse estabelecimento";
                    return result;
                }

                // The validity window is enforced only when TemPeriodoValidade is set and both
                // bounds have values; a window with only a start or only an end is not checked.
                // Both bounds are inclusive, so a DataHora equal to the start or the end passes.
                if (cupom.TemPeriodoValidade)
                {
                    if (cupom.TemPeriodoValidadeInicio.HasValue)
                    {
                        if (cupom.TemPeriodoValidadeFim.HasValue)
                        {
                            if (parametros.DataHora < cupom.TemPeriodoValidadeInicio.Value ||
                                parametros.DataHora > cupom.TemPeriodoValidadeFim.Value)
                            {
                                result.Message = "Cupom não pode ser aplicado nessa data/hora";
                                return result;
                            }
                        }
                    }
                }

                // Exactly one of these seven weekday blocks matches DataHora, and it rejects the
                // coupon when that day's flag is false. For example, a Sunday DataHora needs
                // Domingo set, whatever the other flags hold.
                if (parametros.DataHora.DayOfWeek == DayOfWeek.Sunday)
                {
                    if (!cupom.Domingo)
                    {
                        result.Message = "Cupom não é válido para o dia de domingo";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Monday)
                {
                    if (!cupom.SegundaFeira)
                    {
                        result.Message = "Cupom não é válido para o dia de segunda-feira";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Tuesday)
                {
                    if (!cupom.TercaFeira)
                    {
                        result.Message = "Cupom não é válido para o dia de terça-feira";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Wednesday)
                {
                    if (!cupom.QuartaFeira)
                    {
                        result.Message = "Cupom não é válido para o dia de quarta-feira";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Thursday)
                {
                    if (!cupom.QuintaFeira)
                    {
                        result.Message = "Cupom não é válido para o dia de quinta-feira";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Friday)
                {
                    if (!cupom.SextaFeira)
                    {
                        result.Message = "Cupom não é válido para o dia de sexta-feira";
                        return result;
                    }
                }

                if (parametros.DataHora.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (!cupom.Sabado)
                    {
                        result.Message = "Cupom não é válido para o dia de sábado";
                        return result;
                    }
                }

                // The neighbourhood test is skipped when the request has no Bairro or the coupon
                // lists none. Names are compared after ToUpper, so a difference only in casing
                // still matches.
                if (!string.IsNullOrEmpty(parametros.Bairro) && cupom.CupomBairro.Any())
                {
                    if (cupom.CupomBairro.FirstOrDefault(f => f.Bairro.Nome.ToUpper() == parametros.Bairro.ToUpper()) == null)
                    {
                        result.Message = "Cupom não pode ser aplicado nesse bairro";
                        return result;
                    }
                }

                // A PessoaId of 0 skips the participant restriction entirely, so a request without
                // a person passes even when the coupon is tied to specific persons.
                if (parametros.PessoaId != 0)
                {
                    if (cupom.CupomPessoa.Any() && !cupom.CupomPessoa.Any(a => a.PessoaID == parametros.PessoaId))
                    {
                        result.Message = "Cupom não pode ser aplicado nesse participante";
                        return result;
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
