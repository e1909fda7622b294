/*
 * Links a Pessoa to a Financeiro Comissao in dbo.PessoaComissao, with one flag per weekday from
 * Domingo to Sabado. It exposes the two timestamps as dd/MM/yyyy HH:mm:ss text that can also be
 * written back. The unmapped name and GUID strings travel with the object only and are never
 * stored.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Seguranca;
    using ViewModels;
    
    [Table("dbo.PessoaComissao")]
    public class PessoaComissao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int ComissaoID { get; set; }

        [NotMapped]
        [Display(Description = "Comissão")]
        public string ComissaoNome { get; set; }
        public long PessoaID { get; set; }

        /// <summary>
        /// Each of the seven day flags carries a Display description and SkipTracking with
        /// AuditoriaCampoTipo.Booleano, so a new day flag needs both to be treated like these.
        /// </summary>
        [Display(Description = "Comissão - Domingo"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Domingo { get; set; }

        [Display(Description = "Comissão - Segunda"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Segunda { get; set; }

        [Display(Description = "Comissão - Terça"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Terca { get; set; }

        [Display(Description = "Comissão - Quarta"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Quarta { get; set; }

        [Display(Description = "Comissão - Quinta"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Quinta { get; set; }

        [Display(Description = "Comissão - Sexta"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Sexta { get; set; }

        [Display(Description = "Comissão - Sábado"), SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Sabado { get; set; }

        public virtual Financeiro.Comissao Comissao { get; set; }
        public virtual Pessoa Pessoa { get; set; }


        /// <summary>
        /// ComissaoGuid and PessoaGuid are plain strings, not parsed into Guid, so any text is
        /// accepted here.
        /// </summary>
        [NotMapped]
        public string ComissaoGuid { get; set; }

        [NotMapped]
        public string PessoaGuid { get; set; }

        /// <summary>
        /// The setter reads the text as pt-BR (day first) whatever the current culture, so a text
        /// produced by the getter round-trips.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get{ return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // A null value sets Inclusao to DateTime.MinValue, and text that is not a valid pt-BR
            // date throws FormatException.
            set{
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
        
        [NotMapped]
        public string EdicaoFormatado
        {
            get{ return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses the same way as InclusaoFormatado: null gives DateTime.MinValue and invalid
            // text throws.
            set{
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
    }
}
