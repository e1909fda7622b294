/*
 * Entity row for a numbered range, NFInicio to NFFim, with its Modelo, Serie, Chave, Situacao and
 * Motivo, tied to an Empresa and an Estabelecimento. SituacaoNome turns the stored Situacao byte
 * into display text and is not a column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Enumerador;
using Enumerador.Fiscal;

namespace Models.Fiscal
{
    [Table("Fiscal.DFEInutilizar")]
    public class DFEInutilizar
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public string Chave { get; set; }
        public long NFInicio { get; set; }
        public long NFFim { get; set; }
        public byte Situacao { get; set; }
        public string Motivo { get; set; }
        /// <summary>
        /// CaixaID is nullable and has no navigation property here, so it is handled as a raw ID.
        /// </summary>
        public long? CaixaID { get; set; }
        // Relacionamento
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        // Campos NotMapped
        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                // The byte goes unchanged to GenericEnum<DocumentoDFESituacao>.GetDescription, so
                // the text depends on that helper.
                return GenericEnum<DocumentoDFESituacao>.GetDescription(this.Situacao);
            }
        }
    }
}
