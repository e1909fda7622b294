/*
 * Join row attaching one Pergunta to one Processo as a questionnaire question, reached from
 * Processo.ProcessoQuestionario; both keys are non-nullable.
 */
using Enumerador.CRM;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.ProcessoQuestionario")]
    public class ProcessoQuestionario
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long ProcessoID { get; set; }

        public long PerguntaID { get; set; }


        public virtual Processo Processo { get; set; }

        public virtual Pergunta Pergunta { get; set; }

    }
}
