/*
 * Entity mapped to Financeiro.ContaFinanceiraAgenteCobrador that holds the collection-agent
 * settings of one ContaFinanceira, linked by ContaFinanceiraID and the ContaFinanceira navigation.
 * Modelo and Tipo are stored as raw byte codes. The unmapped read-only properties turn these codes
 * and the two flags into display text, and Entity Framework skips those properties because they
 * are marked NotMapped.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaFinanceiraAgenteCobrador")]
    public class ContaFinanceiraAgenteCobrador
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public  byte Status { get; set; }

        public int ContaFinanceiraID { get; set; }

        public bool Ativo { get; set; }

        public decimal CustoEmissao { get; set; }

        [Display(Name = "Cedente")]
        public string Cedente { get; set; }

        /// <summary>
        /// CedenteNome is the only member here marked Required, so validation rejects a null or
        /// empty name, while every other string may stay null.
        /// </summary>
        [Required]
        [Display(Name = "Nome do Cedente")]
        public string CedenteNome { get; set; }

        [Display(Name = "CNPJ do Cedente")]
        public string CedenteCNPJ { get; set; }

        public string Carteira { get; set; }

        public bool Aceite { get; set; }

        public string Especie { get; set; }

        public string LocalPagamento { get; set; }

        public string Instrucoes { get; set; }

        public string Convenio { get; set; }

        public string NossoNumero { get; set; }

        public byte Modelo { get; set; }

        public byte? Tipo { get; set; }

        public string Token { get; set; }

        public virtual ContaFinanceira ContaFinanceira { get; set; }

        [NotMapped]
        public string AtivoFormatado { get { return Ativo ? "Sim" : "Não"; } }
        [NotMapped]
        public string AceiteFormatado { get { return Aceite ? "Sim" : "Não"; } }
        [NotMapped]
        public string ModeloNome { get { return GenericEnum<AgenteCobradorModelo>.GetDescription(Modelo); } }

        [NotMapped]
        public string TipoNome { get { if (Tipo == null) { return ""; } return GenericEnum<AgenteCobradorTipo>.GetDescription(Tipo.Value); } }

        /// <summary>
        /// When Modelo is 0, this shows the carteira and espécie, so Carteira "17" with Especie
        /// "DM" gives "Carteira: 17, Espécie: DM". Any other Modelo shows TipoNome, which is empty
        /// when Tipo is null.
        /// </summary>
        [NotMapped]
        public string Informacoes { get { return Modelo == 0 ? string.Format("Carteira: {0}, Espécie: {1}", Carteira, Especie) : TipoNome; } }

    }
}
