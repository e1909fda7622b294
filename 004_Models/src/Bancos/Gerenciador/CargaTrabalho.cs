/*
 * Entity for the CargaTrabalho table, one job per row. It holds the company GUID and an optional
 * establishment GUID, a state and a type byte, attempt counters, a record count, and its messages
 * as a child collection. TipoNome turns the type byte into readable text for display and is not
 * stored.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class CargaTrabalho
    {
        public CargaTrabalho()
        {
            // Starts the collection empty, so a new job can take messages before EF ever loads it.
            this.CargaTrabalhoMensagem = new HashSet<CargaTrabalhoMensagem>();
        }

        [Key]
        public long ID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public System.Guid EmpresaGUID { get; set; }
        public System.Guid GUID { get; set; }
        public Nullable<System.Guid> EstabelecimentoGUID { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        /// <summary>
        /// Tentativas is an int while MaximoTentativas is a byte limited to 0 through 255.
        /// </summary>
        public int Tentativas { get; set; }
        public byte MaximoTentativas { get; set; }
        public int Registros { get; set; }

        public virtual ICollection<CargaTrabalhoMensagem> CargaTrabalhoMensagem { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                // Returns the description of the CargaTrabalhoTipo value equal to Tipo.
                return Enumerador.GenericEnum<Enumerador.Jobs.CargaTrabalhoTipo>.GetDescription(this.Tipo);
            }
        }
    }
}
