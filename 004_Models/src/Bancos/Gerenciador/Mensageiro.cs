/*
 * Entity for the Mensageiro table, one outgoing message per row. It holds the message key, data
 * payload, destination and address, the owning company and user, the state and attempt counters,
 * and an optional transaction GUID. Its delivery targets live in the MensageiroDestino collection.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Mensageiro
    {
        public Mensageiro()
        {
            // Empty set, so destinations can be added to a new message before it is saved.
            this.MensageiroDestino = new HashSet<MensageiroDestino>();
        }

        [Key]
        public long ID { get; set; }

        public System.DateTime Inclusao { get; set; }

        public string UsuarioID { get; set; }

        public System.Guid EmpresaGUID { get; set; }

        public string Chave { get; set; }

        public string Dados { get; set; }

        public string Destino { get; set; }

        public string Endereco { get; set; }

        public byte Situacao { get; set; }

        /// <summary>
        /// Both attempt counters are bytes, limited to 0 through 255.
        /// </summary>
        public byte Tentativas { get; set; }

        public byte MaximoTentativas { get; set; }

        public Nullable<System.Guid> TransacaoGuid { get; set; }

        public virtual ICollection<MensageiroDestino> MensageiroDestino { get; set; }
    }
}
