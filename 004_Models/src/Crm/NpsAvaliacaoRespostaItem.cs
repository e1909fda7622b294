/*
 * Holds the answer text for one Pergunta inside one NpsAvaliacaoResposta, linked to its parent
 * only by NpsAvaliacaoRespostaID.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.NpsAvaliacaoRespostaItem")]
    public class NpsAvaliacaoRespostaItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long NpsAvaliacaoRespostaID { get; set; }

        public long PerguntaID { get; set; }

        /// <summary>
        /// Stored as free text, whatever the question's Tipo.
        /// </summary>
        public string Resposta { get; set; }



        public virtual Pergunta Pergunta { get; set; }

    }
}
