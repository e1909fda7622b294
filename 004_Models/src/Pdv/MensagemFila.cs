/*
 * Entity for one Pdv.MensagemFila row pairing a Tela name with a JSON text and an Erro text. It
 * has no company or establishment key, so rows are not scoped to either.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Pdv
{
    [Table("Pdv.MensagemFila")]
    public class MensagemFila
    {
        [Key]
        public Int64 ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Tela { get; set; }
        public string JSON { get; set; }
        public string Erro { get; set; }
    }
}
