/*
 * Log row for a Pessoa, with Programa and Tipo byte codes, a Mensagem, an Acao, a UsuarioID string
 * and a Json payload. ProgramaNome and TipoNome turn the codes into text through GenericEnum, and
 * PessoaNome is a plain unmapped field.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Gerencia;
using Models.dbo;

namespace Models.Gerencia
{
    [Table("Gerencia.LogEvento")]
    public class LogEvento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public long PessoaID { get; set; }
        public byte Programa { get; set; }
        public byte Tipo { get; set; }
        public string Mensagem { get; set; }
        public string Acao { get; set; }
        public string UsuarioID { get; set; }
        public string Json { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        [NotMapped]
        public string ProgramaNome
        {
            get
            {
                return GenericEnum<LogEventoPrograma>.GetDescription(this.Programa);
            }
        }
        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<LogEventoTipo>.GetDescription(this.Tipo);
            }
        }
        [NotMapped]
        public string PessoaNome
        {
            // PessoaNome is not read from Pessoa and is never loaded from the table; it stays null
            // until code sets it.
            get;
            set;
        }
    }
}
