/*
 * Entity for the CargaTrabalhoMensagem table: one text message tied to a job through
 * CargaTrabalhoID, with creation and edit times.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class CargaTrabalhoMensagem
    {
        [Key]
        public long ID { get; set; }

        public System.DateTime Inclusao { get; set; }

        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// By EF naming convention, this is the foreign key behind
        /// CargaTrabalho.CargaTrabalhoMensagem.
        /// </summary>
        public long CargaTrabalhoID { get; set; }

        public string Mensagem { get; set; }
    }
}
