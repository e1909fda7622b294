/*
 * Join row putting one Pergunta on one NpsAvaliacao. This class has no navigation to the survey;
 * the survey reaches these rows through NpsAvaliacao.NpsAvaliacaoPergunta by NpsAvaliacaoID.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.NpsAvaliacaoPergunta")]
    public class NpsAvaliacaoPergunta
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long NpsAvaliacaoID { get; set; }

        public long PerguntaID { get; set; }


        public virtual Pergunta Pergunta { get; set; }

    }
}
