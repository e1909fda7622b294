/*
 * Maps a message record in Configuracao.Mensageiro: a key, payload, destination and text for a
 * company and user, plus an Enviado flag. The inclusion time is also exposed as a read-only
 * day-first string.
 */
using Infra;
using Models.dbo;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.Mensageiro")]
    public class Mensageiro
    {
        [Key]
        public long ID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public Guid GUID { get; set; }

        public int EmpresaID { get; set; }

        public string UsuarioID { get; set; }

        public string Chave { get; set; }

        public string Dados { get; set; }

        public string Destino { get; set; }
        
        public string Mensagem { get; set; }

        public bool Enviado { get; set; }

        public virtual Usuario Usuario { get; set; }

        /// <summary>
        /// Computed from Inclusao on every read; with no setter it can never change Inclusao.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
        }
    }
}
