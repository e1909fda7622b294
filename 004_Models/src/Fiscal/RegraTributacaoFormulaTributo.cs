/*
 * Maps a Fiscal.RegraTributacaoFormulaTributo row that pairs one RegraTributacao with one
 * FormulaTributo. RegraTributacao.RegraTributacaoFormulaTributo gathers these rows.
 */
using Models.dbo;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacaoFormulaTributo")]
    public class RegraTributacaoFormulaTributo
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int RegraTributacaoID { get; set; }
      
        public int FormulaTributoID { get; set; }
    
        public virtual RegraTributacao RegraTributacao { get; set; }

        public virtual FormulaTributo FormulaTributo { get; set; }

        /// <summary>
        /// Holds the formula's GUID as text beside the int FormulaTributoID; it is NotMapped, so it
        /// is not stored with the row.
        /// </summary>
        [NotMapped]
        public string FormulaTributoGUID { get; set; }
    }
}
