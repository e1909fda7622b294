/*
 * Maps a Fiscal.RegraTributacaoNCM row that pairs one RegraTributacao with one NCM, collected by
 * RegraTributacao.RegraTributacaoNCM.
 */
using Models.dbo;
using Models.Seguranca;
using Models.Sped;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacaoNCM")]
    public class RegraTributacaoNCM
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int RegraTributacaoID { get; set; }      

        public int NCMID { get; set; }

        public virtual RegraTributacao RegraTributacao { get; set; }     

        public virtual NCM NCM { get; set; }

        /// <summary>
        /// Carries an NCM code as text beside the int NCMID; it is NotMapped, so it is not saved
        /// with the row.
        /// </summary>
        [NotMapped]
        public string NCMCodigo { get; set; }
    }
}
