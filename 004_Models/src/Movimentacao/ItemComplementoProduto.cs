/*
 * Maps one option inside a complement group to the Movimentacao.ItemComplementoProduto table. It
 * points at both its group and the item it stands for, and owns sub-items and per-establishment
 * rows. PrecoFormatado turns the stored Preco into display text, following ItemComplemento up to
 * its Item to decide whether to hide the value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemComplementoProduto")]
    public class ItemComplementoProduto
    {
        /// <summary>
        /// Both child collections start empty, so a new option never exposes a null collection.
        /// </summary>
        public ItemComplementoProduto()
        {
            this.ItemComplementoProdutoSubItem = new HashSet<ItemComplementoProdutoSubItem>();
            this.ItemComplementoProdutoEstabelecimento = new HashSet<ItemComplementoProdutoEstabelecimento>();
        }

        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemComplementoID { get; set; }
        public Int64 ItemID { get; set; }
        public Byte Status { get; set; }
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Name = "Nome Exibir")]
        public string NomeExibir { get; set; }
        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Name = "Descrição - Item do Complemento")]
        public string Descricao { get; set; }
        public decimal Preco { get; set; }
        public Decimal EstoqueFator { get; set; }

        public virtual ItemComplemento ItemComplemento { get; set; }
        public virtual Item Item { get; set; }
        public virtual ICollection<ItemComplementoProdutoSubItem> ItemComplementoProdutoSubItem { get; set; }
        public virtual ICollection<ItemComplementoProdutoEstabelecimento> ItemComplementoProdutoEstabelecimento { get; set; }

        [NotMapped]
        public string ItemGuid { get; set; }
        /// <summary>
        /// Returns the literal "0,00" only when a group is loaded, its Item has
        /// ImprimirProdutoMontagemSeparado and the group has NaoMostrarValorClienteFinal. When
        /// ItemComplemento is set, its Item must be loaded too, because it is dereferenced without
        /// a check. Otherwise "N" formats with the current culture and two decimals: 1234.5 becomes
        /// "1.234,50" under pt-BR and "1,234.50" under en-US.
        /// </summary>
        [NotMapped]
        public string PrecoFormatado
        {
            get
            {
                if (this.ItemComplemento != null && this.ItemComplemento.Item.ImprimirProdutoMontagemSeparado && this.ItemComplemento.NaoMostrarValorClienteFinal)
                {
                    return "0,00";
                }

                return this.Preco.ToString("N");

            }
        }
    }
}
