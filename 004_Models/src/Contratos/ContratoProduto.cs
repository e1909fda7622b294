/*
 * Maps a row of Contrato.ContratoProduto: a product line of a contract with quantity, value,
 * discount and totals. It also defines an explicit conversion that builds one from a
 * ContratoServico.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Movimentacao;

namespace Models.Contratos
{
    /// <summary>
    /// A monthly product line of a contract. The screen sends it among the service lines, so a
    /// ContratoServico converts into one, the service name becoming the product name.
    /// </summary>
    [Table("Contrato.ContratoProduto")]
    public class ContratoProduto
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long ContratoID { get; set; }
        public string Produto { get; set; }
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

        /// <summary>
        /// Used as (ContratoProduto)servico; because the conversion is explicit, it never runs on
        /// plain assignment.
        /// </summary>
        public static explicit operator ContratoProduto(ContratoServico servico)
        {
            // A null service gives a null product instead of throwing.
            if (servico == null) return null;
            // Copies field by field, with Servico landing in Produto. ID and GUID are copied too,
            // so the result carries the service's key rather than a new one. The Contrato and Item
            // navigations are not set and stay null, while ContratoID and ItemID still hold the
            // keys. The new object is not attached to any context.
            return new ContratoProduto
            {
                ID = servico.ID,
                GUID = servico.GUID,
                Inclusao = servico.Inclusao,
                Edicao = servico.Edicao,
                ContratoID = servico.ContratoID,
                Produto = servico.Servico,
                HorasMensais = servico.HorasMensais,
                Observacao = servico.Observacao,
                TipoIndice = servico.TipoIndice,
                ReceitaGerada = servico.ReceitaGerada,
                Valor = servico.Valor,
                ItemID = servico.ItemID,
                ItemPrecoID = servico.ItemPrecoID,
                TipoOcorrencia = servico.TipoOcorrencia,
                Quantidade = servico.Quantidade,
                SubTotal = servico.SubTotal,
                Total = servico.Total,
                ValorDesconto = servico.ValorDesconto,
                AplicaDesconto = servico.AplicaDesconto
            };
        }
    }
}
