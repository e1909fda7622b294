/*
 * Maps one filled-in response to an NPS survey; its answers to each question are kept in
 * NpsAvaliacaoRespostaItem rows.
 */
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.NpsAvaliacaoResposta")]
    public class NpsAvaliacaoResposta
    {
        public NpsAvaliacaoResposta()
        {
            NpsAvaliacaoRespostaItem = new HashSet<NpsAvaliacaoRespostaItem>();
        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long NpsAvaliacaoID { get; set; }

        /// <summary>
        /// Nullable, so a response may have no Pessoa record; Nome and Telefone are kept on the row
        /// itself.
        /// </summary>
        public long? PessoaID { get; set; }

        public string Nome { get; set; }

        public string Telefone { get; set; }

        /// <summary>
        /// Both times are nullable, so a response can exist before it is started or finished.
        /// </summary>
        public DateTime? Inicio { get; set; }

        public DateTime? Conclusao { get; set; }


        public virtual Pessoa Pessoa { get; set; }

        public virtual NpsAvaliacao NpsAvaliacao { get; set; }

        public virtual ICollection<NpsAvaliacaoRespostaItem> NpsAvaliacaoRespostaItem { get; set; }
    }
}
