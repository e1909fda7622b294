/*
 * Maps a user notification in Configuracao.Notificacao: a title, text and link for one company and
 * user, with a Lido flag and a byte type code. Nothing here is computed.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.Notificacao")]
    public class Notificacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }
        public string Titulo { get; set; }
        public string Link { get; set; }
        public bool Lido { get; set; }
        public byte Tipo { get; set; }
        public string Texto { get; set; }
    }
}
