/*
 * Maps a Fiscal.RegraTributacaoNBS row that pairs one RegraTributacao with one NBS, collected by
 * RegraTributacao.RegraTributacaoNBS. Unlike the other child rows of a rule, it carries no
 * NotMapped companion field.
 */
using Models.dbo;
using Models.Seguranca;
using Models.Sped;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacaoNBS")]
    public class RegraTributacaoNBS
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int RegraTributacaoID { get; set; }      

        public int NBSID { get; set; }

        public virtual RegraTributacao RegraTributacao { get; set; }     

        public virtual NBS NBS { get; set; }
    }
}
