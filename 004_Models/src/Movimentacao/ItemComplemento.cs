/*
 * Maps one complement group of an item to the Movimentacao.ItemComplemento table and owns its
 * ItemComplementoProduto options. Two computed, unmapped properties read the same flags. SubTitulo
 * builds the Portuguese prompt text and Tipo returns a numeric kind. Both check Fracionar first
 * and then test QtdeMaxima == 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemComplemento")]
    public class ItemComplemento
    {
        /// <summary>
        /// Starts the option collection as an empty HashSet, so a new group can be enumerated or
        /// added to without a null check.
        /// </summary>
        public ItemComplemento()
        {
            this.ItemComplementoProduto = new HashSet<ItemComplementoProduto>();
        }

        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemID { get; set; }
        public Byte Status { get; set; }
        public Byte Sequencia { get; set; }
        /// <summary>
        /// StringLength fills {0} with the field name and {1} with 80 when it builds the validation
        /// message.
        /// </summary>
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        [Display(Name = "Descrição - Complemento")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Descricao { get; set; }
        public bool Ativo { get; set; }
        public bool Obrigatorio { get; set; }
        public Int16 QtdeMinima { get; set; }
        public Int16 QtdeMaxima { get; set; }
        public bool Fracionar { get; set; }
        public Byte QtdePartes { get; set; }
        public bool EtapaObrigatoriaNaoNoIPOS { get; set; }
        public bool NaoMostrarValorClienteFinal { get; set; }

        public virtual Item Item { get; set; }
        public virtual ICollection<ItemComplementoProduto> ItemComplementoProduto { get; set; }

        /// <summary>
        /// Branch order matters: Fracionar wins over everything, so a fractioned group shows the
        /// parts prompt even when Obrigatorio is set. With Fracionar false, Obrigatorio true and
        /// QtdeMaxima 1, the result is the mandatory single-choice text. With QtdeMinima 0 and
        /// QtdeMaxima 3, the code falls to the last branch and gives "Escolha entre 0 e 3 opções".
        /// </summary>
        [NotMapped]
        public string SubTitulo
        {
            get
            {
                if (this.Fracionar)
                {
                    return string.Format("Escolha entre um a {0} partes.", this.QtdePartes);
                }
                else if (this.Obrigatorio && this.QtdeMaxima == 1)
                {
                    return "Escolha uma opção (obrigatório)";
                }
                else if (this.QtdeMaxima == 1)
                {
                    return "Escolha uma opção";
                }
                else
                {
                    return string.Format("Escolha entre {0} e {1} opções", this.QtdeMinima, this.QtdeMaxima);
                }
            }
        }

        /// <summary>
        /// Returns 0 for Fracionar, 1 when QtdeMaxima is 1, and 2 otherwise, including QtdeMaxima
        /// 0. Obrigatorio is not read, so required and optional single-choice groups both get kind
        /// 1.
        /// </summary>
        [NotMapped]
        public Byte Tipo
        {
            get
            {
                if (this.Fracionar)
                {
                    return 0;
                }
                else if (this.QtdeMaxima == 1)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
        }
    }
}
