/*
 * Maps one row of Configuracao.EventoLog: a titled log message with its inclusion time, the owning
 * company and user, and a byte type code.
 */
using Enumerador.Configuracao;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.EventoLog")]
    public class EventoLog
    {
        [Key]
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
        public byte Tipo { get; set; }
    }
}
