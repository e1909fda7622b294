/*
 * Entity for the MensageiroLog table: one log text per row for a message, linked only through the
 * MensageiroID value, since no navigation property is declared.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class MensageiroLog
    {
        [Key]
        public long ID { get; set; }

        public System.DateTime Inclusao { get; set; }

        public System.DateTime Edicao { get; set; }

        public long MensageiroID { get; set; }

        public string Mensagem { get; set; }
    }
}
