/*
 * Defines a named delivery region for one establishment, with a type, a LatLon text value and its
 * own delivery fee and time, mapped to Movimentacao.RegiaoAtendimento.
 */
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.RegiaoAtendimento")]
    public class RegiaoAtendimento
    {
        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Byte Status { get; set; } = 0;
        public string Nome { get; set; }
        public Byte Tipo { get; set; } = 0;
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public Int64 EstabelecimentoID { get; set; }
        /// <summary>
        /// Free text, and nothing in this class parses or checks it.
        /// </summary>
        public string LatLon { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Double)]
        public decimal TaxaEntrega { get; set; }
        public string TempoEntrega { get; set; }

        //Relacionamento
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        //Não mapeados
        [NotMapped]
        public string TaxaEntregaFormatado => this.TaxaEntrega.ToString("N");
    }
}
