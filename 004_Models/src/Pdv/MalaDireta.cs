/*
 * Entity for one Pdv.MalaDireta row: a phone number, a message, an Imagem string and a boolean
 * Situacao, scoped by EmpresaID and EstabelecimentoID. It has no GUID or Edicao column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Pdv
{
    [Table("Pdv.MalaDireta")]
    public class MalaDireta
    {
        [Key]
        public Int32 ID { get; set; }
        public DateTime Inclusao { get; set; }
        public Int32 EmpresaID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public string Telefone { get; set; }
        public string Mensagem { get; set; }
        public string Imagem { get; set; }
        public bool Situacao { get; set; }
    }
}
