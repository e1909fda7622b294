/*
 * Maps one component line of an item's composition to the Movimentacao.ItemComposicao table.
 * ItemID names the composed item and ProdutoID the item used inside it, and each line stores cost,
 * quantity and total cost. The unmapped code, name and Guid strings carry display data that the
 * table never stores.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemComposicao")]
    public class ItemComposicao
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemID { get; set; }
        public Int64 ProdutoID { get; set; }
        [NotMapped]
        [Display(Description = "Item Composição - Código")]
        public string ProdutoCodigo { get; set; }
        [NotMapped]
        [Display(Description = "Item Composição - Nome")]
        public string ProdutoNome { get; set; }
        /// <summary>
        /// The lower bound equals decimal.MinValue, so only the 99999999999999999 ceiling is
        /// checked in practice. The same pair guards Qtde and CustoTotal below.
        /// </summary>
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        [Display(Description = "Item Composição - Valor Custo")]
        [SkipTracking(AuditoriaCampoTipo.Currency)]
        public decimal Custo { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        [Display(Description = "Item Composição - Quantidade")]
        [SkipTracking(AuditoriaCampoTipo.Currency)]
        public decimal Qtde { get; set; }
        [Range(typeof(decimal), "-79228162514264337593543950335", "99999999999999999")]
        [DataType(DataType.Currency)]
        [Display(Description = "Item Composição - Custo Total")]
        [SkipTracking(AuditoriaCampoTipo.Currency)]
        public decimal CustoTotal { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        [Display(Description = "Item Composição - Imprimir Produção")]
        public bool ImprimirProducao { get; set; }

        /// <summary>
        /// Both navigation properties point at Item, so each ForeignKey attribute tells Entity
        /// Framework which column backs it. Without them the two relationships to Item could not be
        /// told apart.
        /// </summary>
        [ForeignKey("ProdutoID")]
        public virtual Item Produto { get; set; }
        [ForeignKey("ItemID")]
        public virtual Item Item { get; set; }

        [NotMapped]
        public string ProdutoGuid { get; set; }

    }
}
