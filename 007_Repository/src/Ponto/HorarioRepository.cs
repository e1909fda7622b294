/*
 * Reads and saves weekly work-hour schedules (Horario) for one company, and tests whether a moment
 * falls inside the shift for the weekday of an opening. Each schedule holds four optional times
 * (Entrada, Intervalo, Retorno, Saida) for each of the seven weekdays. Salvar checks the name,
 * asks AutorizacaoRepository for permission, and then inserts a row or overwrites a stored one.
 * GetJson flattens rows into hh:mm strings. EstaDentroDoHorarioCaixa picks the slots for the
 * weekday and uses SaiNoMesmoDia to choose between a same-day check and a window that ends on the
 * following day.
 */
using Infra;
using Infra.Resource;
using Models.Ponto;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;
using ViewModels.Ponto;

namespace Repository.Ponto
{
    public class HorarioRepository : GenericRepository<Horario>
    {
        /// <summary>
        /// The context given here is the one Salvar also hands to AutorizacaoRepository, so
        /// permission checks and saves share it.
        /// </summary>
        public HorarioRepository(Models.EntitiesContext context) : base(context)
        {

        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // The query is deferred and runs only when the caller enumerates it, so the context
            // must still be alive at that point.
            return context.Horario.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Message holds the validation text, the permission text or the caught exception's text.
        /// Success is set to true only when every step completed.
        /// </summary>
        public GenericSimpleResult Salvar(Horario model, Models.Seguranca.Usuario usuario)
        {
            var retorno = new GenericSimpleResult();

            try
            {
                // Validation failures return before any permission check or database access, and
                // they leave Success unset.
                if (String.IsNullOrEmpty(model.Nome))
                {
                    retorno.Message = "Atenção: Campo Nome Obrigatório";
                    return retorno;
                }

                // A name of exactly 80 characters passes; one of 81 or more is rejected.
                if (model.Nome.Length > 80)
                {
                    retorno.Message = "Limite do campo Nome é 80 caracteres";
                    return retorno;
                }

                var auto = new Seguranca.AutorizacaoRepository(this.context);
                // An ID of 0 means insert; any other ID means an update of an existing row.
                if (model.ID == 0)
                {
                    // Throwing instead of returning sends the denial through the catch block,
                    // which turns it into the result's Message.
                    if (!auto.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Horario/Novo"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    Novo(model, usuario);
                }
                else
                {
                    if (!auto.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Horario/Editar"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");


                    var item = this.ObterPorId(model.ID);
                    // A row that does not exist and a row owned by another company both produce
                    // the same denial text, so a caller cannot tell the two cases apart.
                    if (item == null || item.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    item.Nome = model.Nome;
                    item.Tipo = model.Tipo;

                    // Every slot is overwritten, with null too, so a time left empty in the
                    // submitted model clears the stored one. The edit replaces the whole week
                    // rather than merging.
                    item.SegEntrada = model.SegEntrada != null ? model.SegEntrada : null;
                    item.SegIntervalo = model.SegIntervalo != null ? model.SegIntervalo : null;
                    item.SegRetorno = model.SegRetorno != null ? model.SegRetorno : null;
                    item.SegSaida = model.SegSaida != null ? model.SegSaida : null;

                    item.TerEntrada = model.TerEntrada != null ? model.TerEntrada : null;
                    item.TerIntervalo = model.TerIntervalo != null ? model.TerIntervalo : null;
                    item.TerRetorno = model.TerRetorno != null ? model.TerRetorno : null;
                    item.TerSaida = model.TerSaida != null ? model.TerSaida : null;

                    item.QuaEntrada = model.QuaEntrada != null ? model.QuaEntrada : null;
                    item.QuaIntervalo = model.QuaIntervalo != null ? model.QuaIntervalo : null;
                    item.QuaRetorno = model.QuaRetorno != null ? model.QuaRetorno : null;
                    item.QuaSaida = model.QuaSaida != null ? model.QuaSaida : null;

                    item.QuiEntrada = model.QuiEntrada != null ? model.QuiEntrada : null;
                    item.QuiIntervalo = model.QuiIntervalo != null ? model.QuiIntervalo : null;
                    item.QuiRetorno = model.QuiRetorno != null ? model.QuiRetorno : null;
                    item.QuiSaida = model.QuiSaida != null ? model.QuiSaida : null;

                    item.SexEntrada = model.SexEntrada != null ? model.SexEntrada : null;
                    item.SexIntervalo = model.SexIntervalo != null ? model.SexIntervalo : null;
                    item.SexRetorno = model.SexRetorno != null ? model.SexRetorno : null;
                    item.SexSaida = model.SexSaida != null ? model.SexSaida : null;

                    item.SabEntrada = model.SabEntrada != null ? model.SabEntrada : null;
                    item.SabIntervalo = model.SabIntervalo != null ? model.SabIntervalo : null;
                    item.SabRetorno = model.SabRetorno != null ? model.SabRetorno : null;
                    item.SabSaida = model.SabSaida != null ? model.SabSaida : null;

                    item.DomEntrada = model.DomEntrada != null ? model.DomEntrada : null;
                    item.DomIntervalo = model.DomIntervalo != null ? model.DomIntervalo : null;
                    item.DomRetorno = model.DomRetorno != null ? model.DomRetorno : null;
                    item.DomSaida = model.DomSaida != null ? model.DomSaida : null;


                    // Only the update path saves here, passing the user to the context's
                    // SaveChanges overload.
                    context.SaveChanges(usuario);
                }

                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception ends here, including one from a null model or usuario or from a
                // failed save. InnerException.Exception builds the message text from it.
                retorno.Message = InnerException.Exception(ex);
            }

            return retorno;
        }


        /// <summary>
        /// Builds a deferred projection for JSON output in which each slot becomes an hh:mm string
        /// and a null slot becomes an empty string, so the client never receives null times. The hh
        /// specifier shows only the hours component: 8 h 30 min gives 08:30, and 1 day 02:00 would
        /// show as 02:00. GUID is sent as its string form.
        /// </summary>
        public object GetJson(System.Collections.Generic.List<Horario> objetos)
        {
            return objetos.Select(objeto => new {
                objeto.ID,
                GUID = objeto.GUID.ToString(),
                Nome = objeto.Nome ,
                SegEntrada = objeto.SegEntrada != null ? objeto.SegEntrada.Value.ToString(@"hh\:mm") : "",
                SegIntervalo = objeto.SegIntervalo != null ? objeto.SegIntervalo.Value.ToString(@"hh\:mm") : "",
                SegRetorno = objeto.SegRetorno != null ? objeto.SegRetorno.Value.ToString(@"hh\:mm") : "",
                SegSaida = objeto.SegSaida != null ? objeto.SegSaida.Value.ToString(@"hh\:mm") : "",
                TerEntrada = objeto.TerEntrada != null ? objeto.TerEntrada.Value.ToString(@"hh\:mm") : "",
                TerIntervalo = objeto.TerIntervalo != null ? objeto.TerIntervalo.Value.ToString(@"hh\:mm") : "",
                TerRetorno = objeto.TerRetorno != null ? objeto.TerRetorno.Value.ToString(@"hh\:mm") : "",
                TerSaida = objeto.TerSaida != null ? objeto.TerSaida.Value.ToString(@"hh\:mm") : "",
                QuaEntrada = objeto.QuaEntrada != null ? objeto.QuaEntrada.Value.ToString(@"hh\:mm") : "",
                QuaIntervalo = objeto.QuaIntervalo != null ? objeto.QuaIntervalo.Value.ToString(@"hh\:mm") : "",
                QuaRetorno = objeto.QuaRetorno != null ? objeto.QuaRetorno.Value.ToString(@"hh\:mm") : "",
                QuaSaida = objeto.QuaSaida != null ? objeto.QuaSaida.Value.ToString(@"hh\:mm") : "",
                QuiEntrada = objeto.QuiEntrada != null ? objeto.QuiEntrada.Value.ToString(@"hh\:mm") : "",
                QuiIntervalo = objeto.QuiIntervalo != null ? objeto.QuiIntervalo.Value.ToString(@"hh\:mm") : "",
                QuiRetorno = objeto.QuiRetorno != null ? objeto.QuiRetorno.Value.ToString(@"hh\:mm") : "",
                QuiSaida = objeto.QuiSaida != null ? objeto.QuiSaida.Value.ToString(@"hh\:mm") : "",
                SexEntrada = objeto.SexEntrada != null ? objeto.SexEntrada.Value.ToString(@"hh\:mm") : "",
                SexIntervalo = objeto.SexIntervalo != null ? objeto.SexIntervalo.Value.ToString(@"hh\:mm") : "",
                SexRetorno = objeto.SexRetorno != null ? objeto.SexRetorno.Value.ToString(@"hh\:mm") : "",
                SexSaida = objeto.SexSaida != null ? objeto.SexSaida.Value.ToString(@"hh\:mm") : "",
                SabEntrada = objeto.SabEntrada != null ? objeto.SabEntrada.Value.ToString(@"hh\:mm") : "",
                SabIntervalo = objeto.SabIntervalo != null ? objeto.SabIntervalo.Value.ToString(@"hh\:mm") : "",
                SabRetorno = objeto.SabRetorno != null ? objeto.SabRetorno.Value.ToString(@"hh\:mm") : "",
                SabSaida = objeto.SabSaida != null ? objeto.SabSaida.Value.ToString(@"hh\:mm") : "",
                DomEntrada = objeto.DomEntrada != null ? objeto.DomEntrada.Value.ToString(@"hh\:mm") : "",
                DomIntervalo = objeto.DomIntervalo != null ? objeto.DomIntervalo.Value.ToString(@"hh\:mm") : "",
                DomRetorno = objeto.DomRetorno != null ? objeto.DomRetorno.Value.ToString(@"hh\:mm") : "",
                DomSaida = objeto.DomSaida != null ? objeto.DomSaida.Value.ToString(@"hh\:mm") : ""

            });
        }

        /// <summary>
        /// Tells whether the instant dia falls inside the shift that the schedule sets for the
        /// weekday of the opening date databertura. It counts as inside when there is no schedule,
        /// when the weekday has no slots, or when the weekday lacks Entrada or Saida. Only a case
        /// that falls through to the end returns with Success unset.
        /// </summary>
        public GenericResult<bool> EstaDentroDoHorarioCaixa(DateTime databertura, TimeSpan horaAbertura, DateTime dia, Horario horario = null)
        {
            // Joins the opening date with horaAbertura, to the minute, by formatting and parsing
            // with the current culture. After this, only its DayOfWeek and Day are read.
            var dataCheckin = Convert.ToDateTime(databertura.ToShortDateString() + " " + horaAbertura.ToString(@"hh\:mm"));
            var retorno = new GenericResult<bool>();
            

            // No schedule means no restriction.
            if (horario == null)
            {
                retorno.Success = true;
                return retorno;
            }

            var saiNoOutroDia = false;
            // Whichever weekday branch runs reassigns both values, because the seven branches
            // cover every DayOfWeek value.
            TimeSpan? inicio = new TimeSpan(); TimeSpan? fim = new TimeSpan();

            #region Dia da semana

            if (dataCheckin.DayOfWeek == DayOfWeek.Sunday)//Domingo
            {

                // A weekday with all four slots empty is unrestricted.
                if (!horario.DomEntrada.HasValue && !horario.DomIntervalo.HasValue && !horario.DomRetorno.HasValue && !horario.DomSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                // inicio and fim take Entrada and Saida. Intervalo and Retorno only decide whether
                // the weekday counts as empty.
                inicio = horario.DomEntrada;                
                fim = horario.DomSaida;

                // The flag takes SaiNoMesmoDia's answer as it is. It is true when Saida is later
                // than Entrada, and false when either one is missing or Saida is at or before
                // Entrada.
                saiNoOutroDia = SaiNoMesmoDia(horario.DomEntrada, horario.DomIntervalo, horario.DomRetorno, horario.DomSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Monday)//Segunda
            {
                if (!horario.SegEntrada.HasValue && !horario.SegIntervalo.HasValue && !horario.SegRetorno.HasValue && !horario.SegSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.SegEntrada;
                fim = horario.SegSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.SegEntrada, horario.SegIntervalo, horario.SegRetorno, horario.SegSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Tuesday)//Terça
            {
                if (!horario.TerEntrada.HasValue && !horario.TerIntervalo.HasValue && !horario.TerRetorno.HasValue && !horario.TerSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.TerEntrada;
                fim = horario.TerSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.TerEntrada, horario.TerIntervalo, horario.TerRetorno, horario.TerSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Wednesday)//Quarta
            {
                if (!horario.QuaEntrada.HasValue && !horario.QuaIntervalo.HasValue && !horario.QuaRetorno.HasValue && !horario.QuaSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.QuaEntrada;
                fim = horario.QuaSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.QuaEntrada, horario.QuaIntervalo, horario.QuaRetorno, horario.QuaSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Thursday)//Quinta
            {
                if (!horario.QuiEntrada.HasValue && !horario.QuiIntervalo.HasValue && !horario.QuiRetorno.HasValue && !horario.QuiSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.QuiEntrada;
                fim = horario.QuiSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.QuiEntrada, horario.QuiIntervalo, horario.QuiRetorno, horario.QuiSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Friday)//Sexta
            {
                if (!horario.SexEntrada.HasValue && !horario.SexIntervalo.HasValue && !horario.SexRetorno.HasValue && !horario.SexSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.SexEntrada;
                fim = horario.SexSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.SexEntrada, horario.SexIntervalo, horario.SexRetorno, horario.SexSaida);
            }
            else if (dataCheckin.DayOfWeek == DayOfWeek.Saturday)//Sabado
            {
                if (!horario.SabEntrada.HasValue && !horario.SabIntervalo.HasValue && !horario.SabRetorno.HasValue && !horario.SabSaida.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                inicio = horario.SabEntrada;
                fim = horario.SabSaida;

                saiNoOutroDia = SaiNoMesmoDia(horario.SabEntrada, horario.SabIntervalo, horario.SabRetorno, horario.SabSaida);
            }


            #endregion

            // When Saida is later than Entrada, only the day of month and the end time are tested.
            // For example, with an opening on Monday the 15th and a shift of 08:00–18:00, dia at
            // 17:00 on the 15th passes and dia at 19:00 on the 15th fails. The start time is not
            // compared, and because only Day is matched, the 15th of another month would also
            // pass.
            if (saiNoOutroDia)
            {
                if (dataCheckin.Day == dia.Day && (!fim.HasValue || dia.TimeOfDay < fim))
                {
                    retorno.Success = true;
                    return retorno;
                }
            }
            else
            {
                // When a slot is missing, the check is skipped and the instant counts as inside.
                if (!inicio.HasValue || !fim.HasValue)
                {
                    retorno.Success = true;
                    return retorno;
                }

                // The window runs from Entrada on the opening date to Saida on the next date, with
                // both ends inclusive. For example, Entrada 22:00 and Saida 06:00 with an opening
                // on the 10th give 22:00 on the 10th to 06:00 on the 11th, so 03:00 on the 11th
                // passes. Equal times, such as 08:00 and 08:00, give a 24-hour window.
                var dataInicio = Convert.ToDateTime(databertura.ToShortDateString() + " " + inicio.Value.ToString(@"hh\:mm"));

                var diaP = databertura.AddDays(1);
                var dataFim = Convert.ToDateTime(diaP.ToShortDateString() + " " + fim.Value.ToString(@"hh\:mm"));

                if (dia >= dataInicio && dia <= dataFim)
                {
                    retorno.Success = true;
                    return retorno;
                }
            }

            // Reaching this point means dia lies outside the window, and Success stays unset.
            return retorno;
        }

        /// <summary>
        /// Returns true only when entrada and saida are both set and saida is strictly later, as
        /// with 08:00 and 17:00. It returns false for 22:00 and 06:00, for equal times, or when a
        /// value is missing. intervalo and retorno are never read.
        /// </summary>
        public bool SaiNoMesmoDia(TimeSpan? entrada, TimeSpan? intervalo, TimeSpan? retorno, TimeSpan? saida)
        {
            if (entrada != null && saida != null && saida > entrada)
            {
                return true;
            }

            return false;
        }
    }
}
