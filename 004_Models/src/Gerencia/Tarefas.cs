/*
 * Entity for table Gerencia.Tarefas: a titled task per company with a Status code. It has up to
 * three optional people, creator, attendant and client, each given by a nullable Pessoa key with a
 * matching navigation.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Tarefas")]
    public class Tarefas
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public byte Status { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// A null key leaves the matching Pessoa navigation null.
        /// </summary>
        public long? PessoaCriadoID { get; set; }
        public long? PessoaAtendenteID { get; set; }
        public long? PessoaClienteID { get; set; }

        #region Relacionamentos
        public virtual Pessoa PessoaCriado { get; set; }
        public virtual Pessoa PessoaCliente { get; set; }
        public virtual Pessoa PessoaAtendente { get; set; }
        #endregion
    }
}
