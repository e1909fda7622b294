/*
 * Maps one row of table Estoque.AcertoAjusteMotivo: a named entry for one Empresa with a numeric
 * Natureza code and an optional PlanoContaID, read back as text through NaturezaNome.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

using Models.dbo;
using Enumerador.Movimentacao;

namespace Models.Estoque
{
    [TrackChanges(" Motivo de Acerto/Ajuste de Estoque", "Estoque/AcertoAjusteMotivo")]
    [Table("Estoque.AcertoAjusteMotivo")]
    public class AcertoAjusteMotivo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        //Entrada Saida
        public short Natureza { get; set; }

        /// <summary>
        /// Validation rejects a null or empty Nome.
        /// </summary>
        [Required]
        public string Nome { get; set; }

        //plano de conta - empresa
        public long? PlanoContaID { get; set; }

        public virtual Empresa Empresa { get; set; }

        [NotMapped]
        public string NaturezaNome
        {
            // Not stored: on each read it passes the short code to GenericEnum over
            // AcertoAjusteMotivoNatureza and returns the description it gives.
            get { return Enumerador.GenericEnum<AcertoAjusteMotivoNatureza>.GetDescription(Natureza); }
        }

    }
}
