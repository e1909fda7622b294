/*
 * Maps a Receita row owned by an Empresa, with a required Nome, free text for ModoPreparo and
 * Observacao, and its ReceitaItem lines. Two unstored text properties read and write the Inclusao
 * and Edicao timestamps in a fixed day-first form.
 */
namespace Models.Movimentacao
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Models.dbo;
    

    [Table("Movimentacao.Receita")]
    [TrackChanges("Receita", "Movimentacao/Receita")]
	public class Receita
	{
		public Receita()
		{
			// Starting with an empty set lets a new Receita take lines at once, with no null
			// check.
			this.ReceitaItem = new HashSet<ReceitaItem>();
		}
	
		[Key]
		public long ID { get; set; }
		public System.Guid GUID { get; set; }
		public System.DateTime Inclusao { get; set; }
		public System.DateTime Edicao { get; set; }
		public int EmpresaID { get; set; }

        /// <summary>
        /// Validation rejects a null, empty or over-80-character Nome. In the message, {0} gets the
        /// field name and {1} the limit.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Display(Description = "Modo Preparo")]
        public string ModoPreparo { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }
		

        public virtual ICollection<ReceitaItem> ReceitaItem { get; set; }
        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Not stored. Reading gives day/month/year with seconds, for example "05/03/2024
        /// 14:07:09". Writing reads the text as pt-BR (day first) whatever the current culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            // Uses the same format and pt-BR parsing as InclusaoFormatado, applied to Edicao.
            // Writing null sets DateTime.MinValue, and text that cannot be parsed throws
            // FormatException.
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
	}
}
