/*
 * Records one termination for a person, with its date, a byte Motivo code and free-text
 * Observacao, linked to Pessoa through PessoaID.
 */
namespace Models.RH
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.Desligamento")]
    public class Desligamento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public System.DateTime Data { get; set; }
        public long PessoaID { get; set; }
        /// <summary>
        /// A raw byte with no enum or description lookup in this class.
        /// </summary>
        public byte Motivo { get; set; }
        public string Observacao { get; set; }

        public virtual Models.dbo.Pessoa Pessoa  { get; set; }
    }
}
