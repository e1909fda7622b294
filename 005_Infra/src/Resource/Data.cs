/*
 * Calendar helpers built on DateTime. They cover month, week and half-year bounds, day lists and
 * counts, weekday numbering and Portuguese names, parsing of fixed-width date and time strings,
 * and text for elapsed time. ObterPeriodo turns a numeric period code into a DataPeriodo by
 * combining the bound helpers with DateTime.Now, so every relative code depends on the clock at
 * the moment of the call. The class holds no state. Its two constants feed the hour and minute
 * arithmetic, and 24 also serves as one of the period codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Infra.Resource
{
    /// <summary>
    /// Static date and time helpers. Results keep the time of day of their input unless a step says
    /// otherwise.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Hours per day. ObterPeriodo also compares its code against this constant, so changing it
        /// changes which code returns the range from now to month end.
        /// </summary>
        public const int QUANTIDADE_HORAS_DIA = 24;
        public const int QUANTIDADE_MINUTOS_HORA = 60;

        /// <summary>
        /// Drops the time of day, so the result is midnight on day 1. Example: 15 Mar 2024 10:30
        /// gives 1 Mar 2024 00:00.
        /// </summary>
        public static DateTime ObterPrimeiroDiaMes(DateTime data)
        {
            return new DateTime(data.Year, data.Month, 1);
        }

        public static DateTime ObterUltimoDiaMes(DateTime data)
        {
            // Builds day 1 of the next month with the input's hour, minute and second, then steps
            // back one day, so month length and leap years come from the calendar. Example: 15 Feb
            // 2024 10:30 gives 1 Mar 2024 10:30, then 29 Feb 2024 10:30. Milliseconds are not
            // carried over.
            return new DateTime(data.AddMonths(1).Year, data.AddMonths(1).Month, 1, data.Hour, data.Minute, data.Second).AddDays(-1);
        }

        public static int CalculaDiasEntrePeriodo(DateTime pInicio, DateTime pFim)
        {
            // Days truncates the span to whole days, and the +1 makes the count inclusive.
            // Example: 1 Jan 00:00 to 3 Jan 00:00 is 2 days, so 3. 1 Jan 18:00 to 3 Jan 06:00 is 1
            // day 12 hours, so 2. An end a full day or more before the start gives zero or less.
            return pFim.Subtract(pInicio).Days + 1;
        }

        public static bool ValidaDiaUtilSemana(DayOfWeek pDia)
        {
            bool is_DiaUtil = false;

            // Only Saturday and Sunday count as non-working. Holidays play no part.
            if ((pDia != DayOfWeek.Saturday) && (pDia != DayOfWeek.Sunday))
            {
                is_DiaUtil = true;
            }

            return is_DiaUtil;
        }

        public static DateTime ObterProximoDiaUtil(DateTime pData)
        {
            var proximoDiaUtil = pData;

            // Looks at most 3 days ahead. Friday needs 3 steps to reach Monday, the widest gap, so
            // a weekday is always found and the result is always strictly after pData, with its
            // time of day.
            for (int indexDia = 1; indexDia <= 3; indexDia = indexDia + 1)
            {
                if (ValidaDiaUtilSemana(pData.AddDays(indexDia).DayOfWeek))
                {
                    proximoDiaUtil = pData.AddDays(indexDia);
                    break;
                }
            }

            return proximoDiaUtil;
        }

        /// <summary>
        /// Rounds to a month boundary. The difference is taken between dates only, so it counts
        /// whole days. It reaches 30 only on day 1 of a 31-day month. Example: 1 Jan gives
        /// 30 days left, so the result is 1 Jan at midnight. 10 Jan gives 21 days left, so the
        /// result is 1 Feb with the 10 Jan time of day.
        /// </summary>
        public static DateTime ArredondarData(DateTime data)
        {
            var ultimoDiaMes = ObterUltimoDiaMes(data);
            var qtdeDiasRestantesMesAtual = ultimoDiaMes.Date.Subtract(data.Date).Days;
            var dataArredondada = new DateTime();

            if (qtdeDiasRestantesMesAtual >= 30)
            {
                dataArredondada = ObterPrimeiroDiaMes(data);
            }
            else
            {
                dataArredondada = ultimoDiaMes.AddDays(1);
            }

            return dataArredondada;
        }

        public static byte ObterDiaSemana(DateTime pData)
        {
            // DayOfWeek numbers run from Sunday 0 to Saturday 6.
            return (byte)pData.DayOfWeek;
        }

        public static byte DiaSemana(byte pDia)
        {
            byte Dia = 0;
            // Shifts the 0–6 DayOfWeek number to a 1–7 scale with Sunday as 1, so Monday (1) gives
            // 2. Any input above 6 falls to the default and returns 0.
            switch ((DayOfWeek)pDia)
            {
                case DayOfWeek.Sunday:
                    Dia = 1;
                    break;
                case DayOfWeek.Monday:
                    Dia = 2;
                    break;
                case DayOfWeek.Tuesday:
                    Dia = 3;
                    break;
                case DayOfWeek.Wednesday:
                    Dia = 4;
                    break;
                case DayOfWeek.Thursday:
                    Dia = 5;
                    break;
                case DayOfWeek.Friday:
                    Dia = 6;
                    break;
                case DayOfWeek.Saturday:
                    Dia = 7;
                    break;
                default:
                    break;
            }
            return Dia;
        }

        public static string DiaSemanaFormatado(byte pDia, bool pReduzido = false)
        {
            string nomeDiaSemana = string.Empty;
            string nomeDiaSemanaReduzido = string.Empty;
            // Takes the 0–6 DayOfWeek number, not the 1–7 value from DiaSemana, and 7 or higher
            // returns an empty string. pReduzido picks the three-letter form: 1 gives
            // Segunda-Feira or Seg.
            switch ((DayOfWeek)pDia)
            {
                case DayOfWeek.Monday:
                    nomeDiaSemana = "Segunda-Feira";
                    nomeDiaSemanaReduzido = "Seg";
                    break;
                case DayOfWeek.Tuesday:
                    nomeDiaSemana = "Terça-Feira";
                    nomeDiaSemanaReduzido = "Ter";
                    break;
                case DayOfWeek.Wednesday:
                    nomeDiaSemana = "Quarta-Feira";
                    nomeDiaSemanaReduzido = "Qua";
                    break;
                case DayOfWeek.Thursday:
                    nomeDiaSemana = "Quinta-Feira";
                    nomeDiaSemanaReduzido = "Qui";
                    break;
                case DayOfWeek.Friday:
                    nomeDiaSemana = "Sexta-Feira";
                    nomeDiaSemanaReduzido = "Sex";
                    break;
                case DayOfWeek.Saturday:
                    nomeDiaSemana = "Sábado";
                    nomeDiaSemanaReduzido = "Sab";
                    break;
                case DayOfWeek.Sunday:
                    nomeDiaSemana = "Domingo";
                    nomeDiaSemanaReduzido = "Dom";
                    break;
                default:
                    break;
            }
            return pReduzido ? nomeDiaSemanaReduzido : nomeDiaSemana;
        }

        public static List<DateTime> ObterDiasSemana(DateTime pData)
        {
            List<DateTime> listaDiasSemana = new List<DateTime>();

            // The do-while adds pData before the first test, so the list runs from pData up to the
            // Saturday that follows, each entry keeping pData's time. Sunday gives 7 days, Monday
            // 6 and Saturday 1.
            do
            {
                listaDiasSemana.Add(pData);
                pData = pData.AddDays(1);
            } while (pData.DayOfWeek != DayOfWeek.Sunday);

            return listaDiasSemana;
        }

        public static List<DateTime> ObterDiasSemanaNoMesmoMes(DateTime pData)
        {
            var Listadedatas = new List<DateTime>();

            // Semana keeps the starting date while pData advances, so the month test compares each
            // new day with the start's month.
            var Semana = pData;

            do
            {
                // Stops at the first day of the next month even before Sunday. Example: Thursday
                // 30 Jan 2025 gives 30 and 31 Jan, then 1 Feb ends the loop.
                if (Semana.Month != pData.Month)
                    break;

                Listadedatas.Add(pData);
                pData = pData.AddDays(1);
            } while (pData.DayOfWeek != DayOfWeek.Sunday);

            return Listadedatas;
        }

        public static List<DateTime> ObterDiasPorPeriodo(DateTime pDataInicio, DateTime pDataFim)
        {
            var retorno = new List<DateTime>();

            // Works on dates only. The list holds midnights from the start date through the end
            // date inclusive, whatever the times of day, and is empty when the start date is after
            // the end date.
            var data = pDataInicio.Date;
            while (data.Date <= pDataFim.Date)
            {
                retorno.Add(data);
                data = data.Date.AddDays(1);
            }

            return retorno;
        }

        public static int ObterQtdeDiasPorPeriodo(DateTime pDataInicio, DateTime pDataFim)
        {
            // Builds the full day list just to count it, so the count is inclusive and never
            // negative. 1 Jan to 3 Jan gives 3, and a reversed range gives 0.
            return Data.ObterDiasPorPeriodo(pDataInicio, pDataFim).Count;
        }

        public static int ObterQuantidadeMesesPorPeriodo(DateTime pDataInicio, DateTime pDataFim)
        {
            int and = 0;

            // Counts month boundaries crossed and ignores the day of month. 31 Jan to 1 Feb gives
            // 1, while 1 Jan to 31 Jan gives 0.
            if (pDataInicio.Year == pDataFim.Year)
            {
                return (pDataFim.Month - pDataInicio.Month);
            }
            else
            {
                // Both branches equal years times 12 plus the month difference. Example: Nov 2023
                // to Feb 2024 is 12 minus (11 − 2), so 3. A reversed range gives a negative count.
                and = ((pDataFim.Year - pDataInicio.Year) * 12);
                if (pDataFim.Month > pDataInicio.Month)
                {
                    and += (pDataFim.Month - pDataInicio.Month);
                }
                else if (pDataInicio.Month > pDataFim.Month)
                {
                    and -= (pDataInicio.Month - pDataFim.Month);
                }
            }

            return and;
        }


        /// <summary>
        /// Counts complete Sunday-to-Saturday weeks lying inside d1 through d2. The first term is
        /// the inclusive day count, the next two trim the partial week at each end, and the integer
        /// division by 7 absorbs the leftover days. Example: Mon 1 Jan 2024 to Sun 14 Jan 2024
        /// gives 14 − 5 − 0 = 9, and 9 / 7 = 1, the week of 7 to 13 Jan.
        /// </summary>
        public static int SemanasInteirasDoCalendario(DateTime d1, DateTime d2)
        {
            // Compares full DateTime values, so a d2 on the same date but at an earlier time of
            // day also throws.
            if (d2 < d1)
                throw new ArgumentException("'d1' precisa ser menor ou igual que 'd2'");

            return ((d2 - d1).Days + 1
                    - (d1.DayOfWeek > 0 ? (int)(DayOfWeek.Saturday - d1.DayOfWeek) : 0)
                    - (d2.DayOfWeek < DayOfWeek.Saturday ? (int)d2.DayOfWeek : 0)) / 7;
        }

        /// <summary>
        /// Counts complete Monday-to-Friday weeks inside d1 through d2. A start on Sunday or Monday
        /// adds its day number back instead of trimming, and an end on Friday or Saturday does the
        /// same at the other side. Example: Mon 1 Jan 2024 to Fri 5 Jan 2024 gives 5 + 1 + 1 = 7,
        /// so 1. Ending on Thu 4 Jan gives 4 + 1 − 4 = 1, so 0.
        /// </summary>
        public static int SemanasInteirasDeTrabalho(DateTime d1, DateTime d2)
        {
            if (d2 < d1)
                throw new ArgumentException("'d1' precisa ser menor ou igual que 'd2'");

            return ((d2 - d1).Days + 1
                    - (d1.DayOfWeek > DayOfWeek.Monday ? (int)(DayOfWeek.Saturday - d1.DayOfWeek) : -(int)d1.DayOfWeek)
                    - (d2.DayOfWeek < DayOfWeek.Friday ? (int)d2.DayOfWeek : (int)d2.DayOfWeek - (int)DayOfWeek.Saturday)) / 7;
        }

        public static DateTime ObterPrimeiroDiaSemana(DateTime data)
        {
            // GetHashCode on the enum yields its number (Sunday 0), so this steps back to Sunday
            // and drops the time. Example: Wed 10 Jan 2024 15:00 gives Sun 7 Jan 2024 00:00.
            return data.AddDays(0 - data.DayOfWeek.GetHashCode()).Date;
        }

        public static DateTime ObterUltimoDiaSemana(DateTime data)
        {
            // Steps forward to Saturday at midnight, not the end of that day, so ranges built with
            // it stop at Saturday 00:00.
            return data.AddDays(6 - data.DayOfWeek.GetHashCode()).Date;
        }

        /// <summary>
        /// Maps a period code to a start and end relative to DateTime.Now, and codes without a
        /// branch leave both dates at their default. Codes 5 and 14 both give yesterday, and 37 and
        /// 38 both give the last 10 days. Dates taken straight from DateTime.Now, and month ends
        /// from ObterUltimoDiaMes, carry the current time. Month starts, week bounds, semester
        /// bounds and year bounds are midnight.
        /// </summary>
        public static DataPeriodo ObterPeriodo(byte tipo)
        {
            DataPeriodo Data = new DataPeriodo();
            // Codes 9, 4 and 5 are tested by separate ifs before the else-if chain. None of the
            // chain's codes match them, so their values stand.
            if (tipo == 9)
            {
                var AnoPassado = DateTime.Now.Year;
                AnoPassado = AnoPassado - 1;

                // The whole previous calendar year, with both ends at midnight.
                Data.Inicio = new DateTime(AnoPassado, 1, 1);
                Data.Fim = new DateTime(AnoPassado, 12, 31);
            }
            if (tipo == 4)
            {
                var anoAtual = DateTime.Now.Year;

                Data.Inicio = new DateTime(anoAtual, 1, 1);
                Data.Fim = new DateTime(anoAtual, 12, 31);
            }
            if (tipo == 5)
            {
                var ontem = DateTime.Now.AddDays(-1);

                Data.Inicio = ontem;
                Data.Fim = ontem;
            }
            if (tipo == 0)
            {
                // Code 0 gives today, with both ends at the current time.
                Data.Inicio = DateTime.Now;
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 7)
            {
                var MesPassado = DateTime.Now.AddMonths(-1);

                Data.Inicio = ObterPrimeiroDiaMes(MesPassado);
                Data.Fim = ObterUltimoDiaMes(MesPassado);
            }
            else if (tipo == 2)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now);
                Data.Fim = ObterUltimoDiaMes(DateTime.Now);
            }
            else if (tipo == 6)
            {
                // Stepping back one day from this week's Sunday lands on last Saturday, whose week
                // is the previous Sunday–Saturday span.
                var SemanaPassada = ObterPrimeiroDiaSemana(DateTime.Now).AddDays(-1);

                Data.Inicio = ObterPrimeiroDiaSemana(SemanaPassada);
                Data.Fim = ObterUltimoDiaSemana(SemanaPassada);
            }
            else if (tipo == 1)
            {
                Data.Inicio = ObterPrimeiroDiaSemana(DateTime.Now);
                Data.Fim = ObterUltimoDiaSemana(DateTime.Now);
            }
            else if (tipo == 8)
            {
                Data.Inicio = ObterPrimeiroDiaSemestreAnterior();
                Data.Fim = ObterUltimoDiaSemestreAnterior();
            }
            else if (tipo == 3)
            {
                Data.Inicio = ObterPrimeiroDiaSemestreAtual();
                Data.Fim = ObterUltimoDiaSemestreAtual();
            }
            else if (tipo == 10)
            {
                var AmanhaPassado = DateTime.Now.AddDays(1);

                Data.Inicio = AmanhaPassado;
                Data.Fim = AmanhaPassado;
            }
            else if (tipo == 11)
            {
                var ProximoMes = DateTime.Now.AddMonths(1);

                Data.Inicio = ObterPrimeiroDiaMes(ProximoMes);
                Data.Fim = ObterUltimoDiaMes(ProximoMes);
            }
            else if (tipo == 12)
            {
                var ProximoAno = DateTime.Now.Year;
                ProximoAno = ProximoAno + 1;

                Data.Inicio = new DateTime(ProximoAno, 1, 1);
                Data.Fim = new DateTime(ProximoAno, 12, 31);
            }
            else if (tipo == 13)
            {
                Data.Inicio = ObterPrimeiroDiaProximoSemestre();
                Data.Fim = ObterUltimoDiaProximoSemestre();
            }
            else if (tipo == 14)
            {
                var ontem = DateTime.Now.AddDays(-1);

                Data.Inicio = ontem;
                Data.Fim = ontem;
            }
            else if (tipo == 15)
            {
                var anteontem = DateTime.Now.AddDays(-2);

                Data.Inicio = anteontem;
                Data.Fim = anteontem;
            }
            else if (tipo == 16)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now);
                Data.Fim = ObterPrimeiroDiaMes(DateTime.Now);
            }
            else if (tipo == 17)
            {
                Data.Inicio = ObterPrimeiroDiaSemana(DateTime.Now);
                Data.Fim = ObterPrimeiroDiaSemana(DateTime.Now);
            }
            else if (tipo == 18)
            {
                Data.Inicio = ObterUltimoDiaMes(DateTime.Now);
                Data.Fim = ObterUltimoDiaMes(DateTime.Now);
            }
            else if (tipo == 19)
            {
                Data.Inicio = ObterUltimoDiaSemana(DateTime.Now);
                Data.Fim = ObterUltimoDiaSemana(DateTime.Now);
            }
            else if (tipo == 20)
            {
                // AddYears keeps the day unless that day does not exist. With Now in Feb 2024 the
                // end is 29 Feb 2024, which becomes 28 Feb 2023.
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now).AddYears(-1);
                Data.Fim = ObterUltimoDiaMes(DateTime.Now).AddYears(-1);
            }
            else if (tipo == 21)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now).AddYears(1);
                Data.Fim = ObterUltimoDiaMes(DateTime.Now).AddYears(1);
            }
            else if (tipo == 22)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now);
                Data.Fim = (DateTime.Now).AddDays(-1);
            }
            else if (tipo == 23)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now);
                Data.Fim = DateTime.Now;
            }
            else if (tipo == QUANTIDADE_HORAS_DIA)
            {
                // This branch answers code 24 through the constant and runs from now to the last
                // day of the month.
                Data.Inicio = DateTime.Now;
                Data.Fim = ObterUltimoDiaMes(DateTime.Now);
            }
            else if (tipo == 25)
            {
                Data.Inicio = DateTime.Now;
                Data.Fim = ObterUltimoDiaSemana(DateTime.Now);
            }
            else if (tipo == 26)
            {
                var ProximoMes = DateTime.Now.AddMonths(-1);

                // Code 26 is the last day of the previous month as a one-day range, at the current
                // time of day.
                Data.Inicio = ObterUltimoDiaMes(ProximoMes);
                Data.Fim = ObterUltimoDiaMes(ProximoMes);
            }
            else if (tipo == 27)
            {
                var depoisdeamanha = DateTime.Now.AddDays(2);

                Data.Inicio = depoisdeamanha;
                Data.Fim = depoisdeamanha;
            }
            else if (tipo == 37)
            {
                var ultimosdezdias = DateTime.Now.AddDays(-10);

                Data.Inicio = ultimosdezdias;
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 29)
            {
                // Codes 28 to 34 end at the last day of the previous month and start at day 1 of
                // an earlier month. 28 goes back 12 months, 29 goes back 10, 30 goes back 8, 31
                // goes back 6, 32 goes back 4, 33 goes back 3 and 34 goes back 2.
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-10));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 28)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-12));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 36)
            {
                var proximoquinzedias = DateTime.Now.AddDays(-15);

                Data.Inicio = proximoquinzedias;
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 35)
            {
                var proximovintedias = DateTime.Now.AddDays(-20);

                Data.Inicio = proximovintedias;
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 34)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-2));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 33)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-3));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 32)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-4));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 31)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-6));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 38)
            {
                var proximosdezdias = DateTime.Now.AddDays(-10);

                Data.Inicio = proximosdezdias;
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 30)
            {
                Data.Inicio = ObterPrimeiroDiaMes(DateTime.Now.AddMonths(-8));
                Data.Fim = ObterUltimoDiaMes(DateTime.Now.AddMonths(-1));
            }
            else if (tipo == 39)
            {
                // The fixed start is parsed with the current culture; 01/01 reads the same day
                // first or month first.
                Data.Inicio = Convert.ToDateTime("01/01/2000");
                Data.Fim = DateTime.Now;
            }
            else if (tipo == 40)
            {
                Data.Inicio = Convert.ToDateTime("01/01/2000");
                Data.Fim = DateTime.Now.AddDays(-1);
            }
            return Data;
        }

        public static string ObterMesFormatado(byte mes)
        {
            string nomemes = "";

            // Months 1 to 11 get their Portuguese names. Every other value, including 0 and
            // anything above 12, falls to the default and reads Dezembro.
            switch (mes)
            {
                case 1:
                    nomemes = "Janeiro";
                    break;
                case 2:
                    nomemes = "Fevereiro";
                    break;
                case 3:
                    nomemes = "Março";
                    break;
                case 4:
                    nomemes = "Abril";
                    break;
                case 5:
                    nomemes = "Maio";
                    break;
                case 6:
                    nomemes = "Junho";
                    break;
                case 7:
                    nomemes = "Julho";
                    break;
                case 8:
                    nomemes = "Agosto";
                    break;
                case 9:
                    nomemes = "Setembro";
                    break;
                case 10:
                    nomemes = "Outubro";
                    break;
                case 11:
                    nomemes = "Novembro";
                    break;
                default:
                    nomemes = "Dezembro";
                    break;
            }

            return nomemes;
        }

        /// <summary>
        /// The semester helpers split the year at July: months 1–6 form the first half and 7–12 the
        /// second. Each reads DateTime.Now separately and returns a midnight date.
        /// </summary>
        public static DateTime ObterPrimeiroDiaSemestreAtual()
        {
            int MesAtual = DateTime.Now.Month;

            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var PrimeiroDiaPrimeiroSemestre = new DateTime(DateTime.Now.Year, 1, 1);
                return PrimeiroDiaPrimeiroSemestre;
            }
            else
            {
                var PrimeiroDiaSegundoSemestre = new DateTime(DateTime.Now.Year, 7, 1);
                return PrimeiroDiaSegundoSemestre;
            }
        }

        public static DateTime ObterUltimoDiaSemestreAtual()
        {
            int MesAtual = DateTime.Now.Month;

            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var UltimoDiaPrimeiroSegestre = new DateTime(DateTime.Now.Year, 6, 30);
                return UltimoDiaPrimeiroSegestre;
            }
            else
            {
                var UltimoDiaSegundoSemestre = new DateTime(DateTime.Now.Year, 12, 31);
                return UltimoDiaSegundoSemestre;
            }
        }

        public static DateTime ObterPrimeiroDiaSemestreAnterior()
        {
            int MesAtual = DateTime.Now.Month;

            // In the first half the previous semester is July–December of last year. In the second
            // half it is January–June of this year.
            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var PrimeiroDiaSegundoSemestreAnterior = new DateTime(DateTime.Now.Year - 1, 7, 1);
                return PrimeiroDiaSegundoSemestreAnterior;
            }
            else
            {
                var PrimeiroDiaPrimeiroSemestreAnterior = new DateTime(DateTime.Now.Year, 1, 1);
                return PrimeiroDiaPrimeiroSemestreAnterior;
            }
        }

        public static DateTime ObterUltimoDiaSemestreAnterior()
        {
            int MesAtual = DateTime.Now.Month;

            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var UltimoDiaSegundoSemestreAnterior = new DateTime(DateTime.Now.Year - 1, 12, 31);
                return UltimoDiaSegundoSemestreAnterior;
            }
            else
            {
                var UltimoDiaPrimeiroSegestreAnterior = new DateTime(DateTime.Now.Year, 6, 30);
                return UltimoDiaPrimeiroSegestreAnterior;
            }
        }

        public static DateTime ObterPrimeiroDiaProximoSemestre()
        {
            int MesAtual = DateTime.Now.Month;

            // In the first half the next semester is July–December of this year, and otherwise
            // January–June of next year.
            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var PrimeiroProximoDiaSemestre = new DateTime(DateTime.Now.Year, 7, 1);
                return PrimeiroProximoDiaSemestre;
            }
            else
            {
                var PrimeiroProximoDiaSemestre = new DateTime(DateTime.Now.Year + 1, 1, 1);
                return PrimeiroProximoDiaSemestre;
            }
        }

        public static DateTime ObterUltimoDiaProximoSemestre()
        {
            int MesAtual = DateTime.Now.Month;

            if (MesAtual >= 1 && MesAtual <= 6)
            {
                var UltimoDiaProximoSemestre = new DateTime(DateTime.Now.Year, 12, 31);
                return UltimoDiaProximoSemestre;
            }
            else
            {
                var UltimoDiaProximoSemestre = new DateTime(DateTime.Now.Year + 1, 6, 30);
                return UltimoDiaProximoSemestre;
            }
        }

        public static DateTime FormatDDMMYYToDateTime(string dataFormatado)
        {
            // Needs at least 8 characters, or Substring throws, and characters after the eighth
            // are ignored. The pieces are joined as two, two and four with slashes and parsed with
            // the current culture, so whether the first pair is read as day or month depends on
            // that culture. Example: "15032024" becomes "15/03/2024".
            return Convert.ToDateTime(dataFormatado.Substring(0, 2) + "/" + dataFormatado.Substring(2, 2) + "/" + dataFormatado.Substring(4, 4));
        }

        public static TimeSpan FormatHHMMSSToTimeSpan(string horaFormatado)
        {
            // Needs at least 6 characters, and any after the sixth are ignored. Example: "143005"
            // becomes "14:30:05", which is 14 h 30 min 5 s.
            return TimeSpan.Parse(horaFormatado.Substring(0, 2) + ":" + horaFormatado.Substring(2, 2) + ":" + horaFormatado.Substring(4, 2));
        }

        /// <summary>
        /// Verifica se o dateTime está dentro do intervalo informado; quando o dalEnd for menor ou igual ao dalStart, o fim do intervalo passa para o dia seguinte
        /// </summary>
        /// <param name="datum">DateTime para verificar se está dentro do intervalo ou não</param>
        /// <param name="dalStart">TimeSpan para informar o inicio do intervalo</param>
        /// <param name="dalEnd">TimeSpan para informar o fim do intervalo</param>
        /// <returns>retorna verdadeiro se o datum estiver entre o dalstart e o daltend.</returns>
        public static bool VerificaHoraDentroDeIntervalor(DateTime datum, TimeSpan? dalStart, TimeSpan? dalEnd)
        {
            // A missing bound on either side returns false.
            if (!dalStart.HasValue || !dalEnd.HasValue)
            {
                return false;
            }

            bool isIntervalo = false;
            // Both bounds are anchored to the current date, not to datum's date. A datum on
            // another day is outside unless it falls in the part of the window that runs into
            // tomorrow.
            DateTime hoje = System.DateTime.Today;
            DateTime amanha = System.DateTime.Today;

            // Equal or reversed bounds move the end to tomorrow. Example: 22:00 to 06:00 covers
            // today 22:00 to tomorrow 06:00, so a datum at 01:00 today is outside. Equal bounds
            // give a full 24 hours.
            if (dalStart >= dalEnd) amanha = amanha.AddDays(1);

            hoje = hoje.Date + dalStart.Value;
            amanha = amanha.Date + dalEnd.Value;

            // Both ends are inclusive.
            if (datum >= hoje && datum <= amanha)
            {
                isIntervalo = true;
            }
            return isIntervalo;
        }

        public static string TempoEntreDatas(DateTime inicio, DateTime fim)
        {
            // Uses the span's day, hour and minute parts and drops the seconds. A zero part leaves
            // an empty slot, so 1 day 2 hours gives "1 dia(s) 2 hr(s) " with the separating spaces
            // kept. A negative span has no positive part and gives two spaces.
            TimeSpan diferenca = fim.Subtract(inicio);
            int dias = diferenca.Days;
            int horas = diferenca.Hours;
            int minutos = diferenca.Minutes;

            string textoDias = "";
            string textoHoras = "";
            string textoMinutos = "";

            if (dias > 0)
            {
                textoDias = dias.ToString() + " dia(s)";
            }
            if (horas > 0)
            {
                textoHoras = horas.ToString() + " hr(s)";
            }
            if (minutos > 0)
            {
                textoMinutos = minutos.ToString() + " min(s)";
            }

            return string.Format("{0} {1} {2}", textoDias, textoHoras, textoMinutos);
        }

        public static string TempoMinutosParaHoras(double min)
        {
            int dias = 0;
            // The cast applies to min before the division, so fractions are dropped and 150.7
            // gives 2 hours. Exactly 60 gives 0 hours and is shown as 60 min(s).
            int horas = min > 60 ? (int)min / Data.QUANTIDADE_MINUTOS_HORA : 0;

            double minutos = min;

            // Days appear only above 24 hours, so 1440 minutes stays as 24 hr(s).
            if (horas > Data.QUANTIDADE_HORAS_DIA)
            {
                // Example: 1530 minutes gives 25 hours, so 1 day and 1 hour. The 1440 + 60 = 1500
                // converted minutes leave 30, giving "1 dia(s) 1 hr(s) 30 min(s)".
                dias = horas / Data.QUANTIDADE_HORAS_DIA;
                int horasDias = dias * Data.QUANTIDADE_HORAS_DIA;

                if (horas >= horasDias)
                {
                    horas = horas - horasDias;
                }

                int horasConvertidasParaMinutoDias = horasDias * Data.QUANTIDADE_MINUTOS_HORA;
                int horasConvertidasParaMinuto = horas * Data.QUANTIDADE_MINUTOS_HORA;
                int minutosConvertidos = horasConvertidasParaMinutoDias + horasConvertidasParaMinuto;

                if (minutosConvertidos > min)
                {
                    minutos = minutosConvertidos - min;
                }
                else
                {
                    minutos = min - minutosConvertidos;
                }
            }
            else if (horas > 0)
            {
                int horasConvertidasParaMinuto = horas * Data.QUANTIDADE_MINUTOS_HORA;

                if (horasConvertidasParaMinuto > min)
                {
                    minutos = horasConvertidasParaMinuto - min;
                }
                else
                {
                    minutos = min - horasConvertidasParaMinuto;
                }
            }

            string textoDias = "";
            string textoHoras = "";
            string textoMinutos = "";

            if (dias > 0)
            {
                textoDias = dias.ToString() + " dia(s)";
            }
            if (horas > 0)
            {
                textoHoras = horas.ToString() + " hr(s)";
            }
            if (minutos > 0)
            {
                // N0 formats the leftover minutes with no decimals, using the current culture's
                // number format.
                textoMinutos = minutos.ToString("N0") + " min(s)";
            }

            return string.Format("{0} {1} {2}", textoDias, textoHoras, textoMinutos);
        }

        public static int QuantidadeMinutosDia()
        {
            return 24 * 60;
        }

        public static int QuantidadeHorasSemana()
        {
            return 7 * Data.QUANTIDADE_HORAS_DIA;
        }

        public static int QuantidadeHorasMes(int diasMes)
        {
            // A plain int product of the day count the caller passes, with no range check.
            return Data.QUANTIDADE_HORAS_DIA * diasMes;
        }

        public static int QuantidadeHorasSemestre(int diasSemestre)
        {
            return Data.QUANTIDADE_HORAS_DIA * diasSemestre;
        }

        public static int QuantidadeHorasAno(int diasAno)
        {
            return Data.QUANTIDADE_HORAS_DIA * diasAno;
        }

        public static DateTime ObterMenorDataEntrePeriodos(List<DateTime> datas)
        {
            // Starts from a date 10 years after now, so an empty list returns that date and any
            // later date is never chosen. Comparison is by date only, so among entries on the same
            // day the first keeps its time of day.
            DateTime dataMenor = DateTime.Now.AddYears(10);

            foreach (var data in datas)
            {
                if (data.Date < dataMenor.Date)
                {
                    dataMenor = data;
                }
            }

            return dataMenor;
        }

        public static DateTime ObterMaiorDataEntrePeriodos(List<DateTime> datas)
        {
            // Starts from DateTime.MinValue, which an empty list returns. Ties on the date keep
            // the first entry, as in the minimum search.
            DateTime dataMaior = DateTime.MinValue;

            foreach (var data in datas)
            {
                if (data.Date > dataMaior.Date)
                {
                    dataMaior = data;
                }
            }

            return dataMaior;
        }

        public static DateTime ObterProximoDiaUtilTirandoSabadoDomingo(DateTime data)
        {
            // Unlike ObterProximoDiaUtil, a weekday comes back unchanged. Only Saturday (+2) and
            // Sunday (+1) move to Monday.
            if (data.DayOfWeek == DayOfWeek.Saturday)
            {
                return data.AddDays(2);
            }
            else if (data.DayOfWeek == DayOfWeek.Sunday)
            {
                return data.AddDays(1);
            }
            else
            {
                return data;
            }
        }

        public static DateTime ConverteStringYYYYMMDDDateTime(string data)
        {
            // Requires exactly eight digits in year, month, day order, parsed with the invariant
            // culture, and any other form throws FormatException. Example: "20240315" gives 15 Mar
            // 2024 00:00.
            return DateTime.ParseExact(data, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

    }

    /// <summary>
    /// The start and end pair returned by ObterPeriodo. Both stay at DateTime's default when no
    /// branch sets them.
    /// </summary>
    public class DataPeriodo
    {
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
    }
}
