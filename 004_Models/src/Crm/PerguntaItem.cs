/*
 * Maps one answer option of a Pergunta, owned through PerguntaID.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.PeguntaItem")]
    public class PerguntaItem
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long PerguntaID { get; set; }

        /// <summary>
        /// Required but, unlike Pergunta.Nome, has no StringLength cap; Opcoes joins these names
        /// for display.
        /// </summary>
        [Required]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        public virtual Pergunta Pergunta { get; set; }

    }
}
