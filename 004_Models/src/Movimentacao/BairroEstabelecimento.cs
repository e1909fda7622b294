/*
 * Holds, for one establishment and one neighbourhood (Bairro), a delivery fee and a delivery time.
 * It maps to the Movimentacao.BairroEstabelecimento table and has navigation properties to
 * Empresa, Estabelecimento and Bairro. Its unmapped members carry display text and lookup values
 * for screens and are never stored.
 */
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Bairro por Estabelecimento", "Movimentacao/BairroEstabelecimento")]
    [Table("Movimentacao.BairroEstabelecimento")]
    public class BairroEstabelecimento
    {
        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Byte Status { get; set; } = 0;
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public Int64 EstabelecimentoID { get; set; }
        [SkipTracking(false)]
        public Int64 BairroID { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Double)]
        public decimal TaxaEntrega { get; set; }
        /// <summary>
        /// Kept as free text, so no unit or format is enforced here.
        /// </summary>
        public string TempoEntrega { get; set; }

        //Relacionamento
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Bairro Bairro { get; set; }

        //Não mapeados
        [NotMapped]
        public string TaxaEntregaFormatado => this.TaxaEntrega.ToString("N");
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string BairroNome { get; set; }
        [NotMapped]
        public int BairroMunicipioID { get; set; }
    }
}
