/*
 * Entities for the Ponto schema. A JornadaTrabalho ties a person and a Competencia to a Horario
 * and groups JornadaTrabalhoItem rows, counting them by Tipo. Each item holds nullable times for
 * four marks, extra-hour windows and Jornada times, plus a location and an image string for each
 * mark. LicencaAfastamento records a date range for a person. The counts are computed from loaded
 * items and are not stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Models.dbo;

namespace Models.Ponto
{
    [Table("Ponto.JornadaTrabalho")]
    public class JornadaTrabalho
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Int64 PessoaID { get; set; }
        /// <summary>
        /// PessoaNome is a column of its own next to the Pessoa navigation. This class does not
        /// keep it in step with the person's current data.
        /// </summary>
        public string PessoaNome { get; set; }
        public Int32 HorarioID { get; set; }
        public Int64? ImportacaoPontoID { get; set; }
        /// <summary>
        /// Display supplies the label Competência to code that reads data annotations. The value
        /// itself is a full DateTime.
        /// </summary>
        [Display(Name = "Competência")]
        public DateTime Competencia { get; set; }
        public byte Tipo { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Horario Horario { get; set; }

        public virtual ICollection<JornadaTrabalhoItem> JornadaTrabalhoItem { get; set; }
        /// <summary>
        /// The collection starts as an empty HashSet, so the count properties return 0 on a new
        /// object instead of failing on a null collection.
        /// </summary>
        public JornadaTrabalho()
        {
            JornadaTrabalhoItem = new HashSet<JornadaTrabalhoItem>();
        }
        /// <summary>
        /// Each count walks JornadaTrabalhoItem and keeps items whose Tipo byte equals the cast
        /// enum member, and items that were never loaded are not counted. For example, items with
        /// Tipo Falta, Falta and Folga give Faltas 2 and Folgas 1.
        /// </summary>
        [NotMapped]
        public int Faltas { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.Falta); } }
        [NotMapped]
        public int FaltasJustificadas { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.FaltaJustificada); } }
        [NotMapped]
        public int Atrasos { get { return 0; } }
        [NotMapped]
        public int Licencas { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.Licenca); } }
        [NotMapped]
        public int Folgas { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.Folga); } }
        [NotMapped]
        public int Ferias { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.Ferias); } }
        [NotMapped]
        public int Compensacoes { get { return JornadaTrabalhoItem.Count(x => x.Tipo == (byte)Enumerador.Ponto.JornadaItemTipo.Compensacao); } }

    }
    [Table("Ponto.JornadaTrabalhoItem")]
    public class JornadaTrabalhoItem
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 JornadaTrabalhoID { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        public string Observacao { get; set; }
        public Int64? CompensacaoID { get; set; }
        public Int64? ImportacaoPontoID { get; set; }
        /// <summary>
        /// DiaSemana is stored separately as a byte, and this class does not derive it from Dia, so
        /// the two values are kept apart.
        /// </summary>
        public DateTime Dia { get; set; }
        public byte Tipo { get; set; }
        public byte DiaSemana { get; set; }

        /// <summary>
        /// Each of the four marks comes as a pair, such as Entrada and EntradaPonto. Both are
        /// nullable, so a missing time is null rather than zero.
        /// </summary>
        public TimeSpan? Entrada { get; set; }
        public TimeSpan? EntradaPonto { get; set; }
        public TimeSpan? Intervalo { get; set; }
        public TimeSpan? IntervaloPonto { get; set; }
        public TimeSpan? Retorno { get; set; }
        public TimeSpan? RetornoPonto { get; set; }
        public TimeSpan? Saida { get; set; }
        public TimeSpan? SaidaPonto { get; set; }
        /// <summary>
        /// These are the HoraExtraUm and HoraExtraDois windows, each with a nullable start and end.
        /// </summary>
        public TimeSpan? HoraExtraUmInicio { get; set; }
        public TimeSpan? HoraExtraUmFim { get; set; }
        public TimeSpan? HoraExtraDoisInicio { get; set; }
        public TimeSpan? HoraExtraDoisFim { get; set; }

        /// <summary>
        /// A further set of the same four marks is stored on each item. Nothing here copies them
        /// from the Horario linked through JornadaTrabalho.
        /// </summary>
        public TimeSpan? JornadaEntrada { get; set; }
        public TimeSpan? JornadaIntervalo { get; set; }
        public TimeSpan? JornadaRetorno { get; set; }
        public TimeSpan? JornadaSaida { get; set; }

        /// <summary>
        /// Location and image are plain strings for each of the four marks, and the LatLon text is
        /// not parsed here.
        /// </summary>
        public string EntradaLatLon { get; set; }
        public string EntradaImagem { get; set; }
        public string IntervaloLatLon { get; set; }
        public string IntervaloImagem { get; set; }
        public string RetornoLatLon { get; set; }
        public string RetornoImagem { get; set; }
        public string SaidaLatLon { get; set; }
        public string SaidaImagem { get; set; }

        public virtual JornadaTrabalho JornadaTrabalho { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public String EntradaFormatado
        {
            get
            {
                // A missing time gives an empty string, not null, and the other three Formatado
                // texts follow the same rule.
                if (!Entrada.HasValue)
                    return "";

                // hh is the hours component only, 0 to 23, so whole days are dropped. For example,
                // 8h05m30s shows as 08:05, and 1 day 2 hours shows as 02:00. The colon must be
                // escaped in a TimeSpan format string.
                return Entrada.Value.ToString(@"hh\:mm");
            }
        }
        public String IntervaloFormatado
        {
            get
            {
                if (!Intervalo.HasValue)
                    return "";

                return Intervalo.Value.ToString(@"hh\:mm");
            }
        }
        public String RetornoFormatado
        {
            get
            {
                if (!Retorno.HasValue)
                    return "";

                return Retorno.Value.ToString(@"hh\:mm");
            }
        }
        public String SaidaFormatado
        {
            get
            {
                if (!Saida.HasValue)
                    return "";

                return Saida.Value.ToString(@"hh\:mm");
            }
        }
    }
    [Table("Ponto.LicencaAfastamento")]
    public class LicencaAfastamento
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Int64 PessoaID { get; set; }
        /// <summary>
        /// DataInicio and DataFim bound the period for PessoaID, and nothing here compares or
        /// orders them.
        /// </summary>
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        [NotMapped]
        public string DataInicioFormatada
        {
            get
            {
                // ToShortDateString uses the current culture's short date pattern and drops the
                // time. The same date therefore reads differently in day-first and month-first
                // cultures.
                return DataInicio.ToShortDateString();
            }
        }
        [NotMapped]
        public string DataFimFormatada
        {
            get
            {
                return DataFim.ToShortDateString();
            }
        }

    }
}
