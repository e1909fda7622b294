/*
 * Entity row holding a Titulo, a Descricao, an SQL text and an integer Versao, alongside GUID and
 * the Inclusao and Edicao timestamps. It has no relations or computed properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Instrucoes")]
    public class Instrucoes
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string SQL { get; set; }
        public int Versao { get; set; }
    }
}
