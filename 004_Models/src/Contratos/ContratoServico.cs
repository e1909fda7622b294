using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Contratos
{
    /// <summary>
    /// A service line of a contract; TipoOcorrencia (TipoOcorrenciaContrato) tells a monthly
    /// service from a joining fee. Monthly products arrive here too and are moved to
    /// ContratoProduto by the save.
    /// </summary>
    [Table("Contrato.ContratoServico")]
    public class ContratoServico
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }
        public string Servico { get; set; }
        public decimal? HorasMensais { get; set; }
        public string Observacao { get; set; }
        public byte? TipoIndice { get; set; }
        public bool? ReceitaGerada { get; set; }
        public decimal Valor { get; set; }
        public long? ItemID { get; set; }
        public long? ItemPrecoID { get; set; }
        public byte TipoOcorrencia { get; set; }
        public decimal Quantidade { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal ValorDesconto { get; set; }
        public bool AplicaDesconto { get; set; }

        public virtual Contrato Contrato { get; set; }
        public virtual Item Item { get; set; }
    }
}
