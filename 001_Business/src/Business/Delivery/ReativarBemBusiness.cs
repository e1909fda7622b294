/*
 * Validates a weekly opening-hours record (HorarioFuncionamento) before it is used, stopping at
 * the first rule that fails and returning its message. Checks run in a fixed order: the
 * establishment ID, at least one day switched on, the start and end of each switched-on day from
 * Sunday to Saturday, and then the start and end of each day whose optional second shift (TurnoB)
 * is set. Because every check returns at once, a record with several problems reports only the
 * earliest one in that order. An exception thrown while reading the model is caught and turned
 * into the result message, so it does not reach the caller.
 */
using Infra.Resource;
using Models.Delivery;
using System;

namespace Business.Delivery
{
    public class ReativarBemBusiness
    {

        /// <summary>
        /// Success is set only after every check passes, and each early return carries just a
        /// Message, so callers should test Success to know whether the record is valid.
        /// </summary>
        public static GenericSimpleResult ValidaCampos (HorarioFuncionamento model)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {

                // An ID of zero counts as no establishment chosen. It is checked before the days,
                // so a missing establishment is reported first.
                if (model.EstabelecimentoID == 0)
                {
                    result.Message = "Campo Estabelecimento Obrigatório";
                    return result;
                }

                // Rejects a record with every day switched off. One enabled day is enough to pass
                // this check; for example, with only Sabado on, validation moves on to Saturday's
                // start and end.
                if (model.Domingo == false && model.SegundaFeira == false && model.TercaFeira == false && model.QuartaFeira == false && model.QuintaFeira == false && model.SextaFeira == false && model.Sabado == false)
                {
                    result.Message = "Informe pelo menos um dia da semana";
                    return result;
                }

                // For each enabled day, the start is tested before the end, so a day missing both
                // reports the start first. A disabled day's times are not looked at, even when
                // they hold values.
                if (model.Domingo == true)
                {
                    if (model.DomingoInicio == null)
                    {
                        result.Message = "Domingo - Inicio não informado";
                        return result;
                    }
                    if (model.DomingoFim == null)
                    {
                        result.Message = "Domingo - Fim não informado";
                        return result;
                    }

                }

                // Monday to Saturday repeat the same start-then-end rule, each with its own day
                // name in the message so the user sees which day is incomplete.
                if (model.SegundaFeira == true)
                {
                    if (model.SegundaFeiraInicio == null)
                    {
                        result.Message = "Segunda-Feira - Inicio não informado";
                        return result;
                    }
                    if (model.SegundaFeiraFim == null)
                    {
                        result.Message = "Segunda-Feira - Fim não informado";
                        return result;
                    }

                }
                if (model.TercaFeira == true)
                {
                    if (model.TercaFeiraInicio == null)
                    {
                        result.Message = "Terça-Feira - Inicio não informado";
                        return result;
                    }
                    if (model.TercaFeiraFim == null)
                    {
                        result.Message = "Terça-Feira - Fim não informado";
                        return result;
                    }

                }
                if (model.QuartaFeira == true)
                {
                    if (model.QuartaFeiraInicio == null)
                    {
                        result.Message = "Quarta-Feira - Inicio não informado";
                        return result;
                    }
                    if (model.QuartaFeiraFim == null)
                    {
                        result.Message = "Quarta-Feira - Fim não informado";
                        return result;
                    }

                }
                if (model.QuintaFeira == true)
                {
                    if (model.QuintaFeiraInicio == null)
                    {
                        result.Message = "Quinta-Feira - Inicio não informado";
                        return result;
                    }
                    if (model.QuintaFeiraFim == null)
                    {
                        result.Message = "Quinta-Feira - Fim não informado";
                        return result;
                    }

                }
                if (model.SextaFeira == true)
                {
                    if (model.SextaFeiraInicio == null)
                    {
                        result.Message = "Sexta-Feira - Inicio não informado";
                        return result;
                    }
                    if (model.SextaFeiraFim == null)
                    {
                        result.Message = "Sexta-Feira - Fim não informado";
                        return result;
                    }

                }
                if (model.Sabado == true)
                {
                    if (model.SabadoInicio == null)
                    {
                        result.Message = "Sábado - Inicio não informado";
                        return result;
                    }
                    if (model.SabadoFim == null)
                    {
                        result.Message = "Sábado - Fim não informado";
                        return result;
                    }

                }

                // The second-shift flags can be null; null and false both mean no second shift,
                // and only an explicit true requires a start and an end. These checks do not look
                // at whether the day itself is enabled, so Domingo off with DomingoTurnoB true
                // still needs both TurnoB times.
                if (model.DomingoTurnoB != null)
                {
                    if (model.DomingoTurnoB.Value == true)
                    {
                        if (model.DomingoTurnoBInicio == null)
                        {
                            result.Message = "Domingo - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.DomingoTurnoBFim == null)
                        {
                            result.Message = "Domingo - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                // Monday follows the same second-shift rule, and so does each later day: its times
                // are required only when its flag holds true.
                if (model.SegundaFeiraTurnoB != null)
                {
                    if (model.SegundaFeiraTurnoB.Value == true)
                    {
                        if (model.SegundaFeiraTurnoBInicio == null)
                        {
                            result.Message = "Segunda-Feira - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.SegundaFeiraTurnoBFim == null)
                        {
                            result.Message = "Segunda-Feira - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                if (model.TercaFeiraTurnoB != null)
                {
                    if (model.TercaFeiraTurnoB.Value == true)
                    {
                        if (model.TercaFeiraTurnoBInicio == null)
                        {
                            result.Message = "Terça-Feira - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.TercaFeiraTurnoBFim == null)
                        {
                            result.Message = "Terça-Feira - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                if (model.QuartaFeiraTurnoB != null)
                {
                    if (model.QuartaFeiraTurnoB.Value == true)
                    {
                        if (model.QuartaFeiraTurnoBInicio == null)
                        {
                            result.Message = "Quarta-Feira - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.QuartaFeiraTurnoBFim == null)
                        {
                            result.Message = "Quarta-Feira - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                if (model.QuintaFeiraTurnoB != null)
                {
                    if (model.QuintaFeiraTurnoB.Value == true)
                    {
                        if (model.QuintaFeiraTurnoBInicio == null)
                        {
                            result.Message = "Quinta-Feira - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.QuintaFeiraTurnoBFim == null)
                        {
                            result.Message = "Quinta-Feira - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                if (model.SextaFeiraTurnoB != null)
                {
                    if (model.SextaFeiraTurnoB.Value == true)
                    {
                        if (model.SextaFeiraTurnoBInicio == null)
                        {
                            result.Message = "Sexta-Feira - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.SextaFeiraTurnoBFim == null)
                        {
                            result.Message = "Sexta-Feira - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                if (model.SabadoTurnoB != null)
                {
                    if (model.SabadoTurnoB.Value == true)
                    {
                        if (model.SabadoTurnoBInicio == null)
                        {
                            result.Message = "Sábado - Inicio do Turno B não informado";
                            return result;
                        }
                        if (model.SabadoTurnoBFim == null)
                        {
                            result.Message = "Sábado - Fim do Turno B não informado";
                            return result;
                        }
                    }
                }

                // Reached only when no earlier check returned, so Success being true is the only
                // sign that all rules held.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // A failure such as a null model lands here; Success is left unset and the message
                // comes from InnerException.Exception.
                result.Message = InnerException.Exception(ex);
            }

            // Also returned after a caught exception, so the caller always gets a result object
            // and never the exception itself.
            return result;
        }
    }
}
