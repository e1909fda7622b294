/*
 * Stores, for each cash-register session and payment method, the amounts at opening and closing,
 * the amount entered and re-entered, the difference and a status. ValorSistema, ValorDespesas and
 * ValorReceitas are unmapped working values that other code sets, and they are lost on reload. The
 * formatted strings and Saldo are computed from stored fields on every read.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Models.Financeiro;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CaixaValor")]
    public class CaixaValor
    {
        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 CaixaID { get; set; }
        public int FormaPagamentoID { get; set; }
        public decimal ValorInicio { get; set; }
        public decimal ValorConclusao { get; set; }
        /// <summary>
        /// Nullable, so it can be left empty, whereas ValorDiferenca, ValorInformado and
        /// ValorReInformado start at 0.
        /// </summary>
        public decimal? ValorSistemaAntesRecalcular { get; set; }
        public decimal ValorDiferenca { get; set; } = 0;
        public decimal ValorInformado { get; set; } = 0;
        public decimal ValorReInformado { get; set; } = 0;
        public Byte Situacao { get; set; } = 0;
        public Byte StatusReInformado { get; set; } = 0;

        //Relacionamento
        public virtual Caixa Caixa { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }

        //Não Mapeados
        [NotMapped]
        public decimal ValorSistema { get; set; }
        [NotMapped]
        public decimal ValorDespesas { get; set; } = 0;
        [NotMapped]
        public decimal ValorReceitas { get; set; } = 0;
        [NotMapped]
        public string SituacaoNome => GenericEnum<Enumerador.Financeiro.ConferenciaCaixaValorSituacao>.GetDescription(this.Situacao);
        [NotMapped]
        public string FormaPagamentoGUID { get; set; }
        [NotMapped]
        public string FormaPagamentoNome { get; set; }
        [NotMapped]
        public string ValorConclusaoFormatado => this.ValorConclusao.ToString("N");
        [NotMapped]
        public string ValorInicioFormatado => this.ValorInicio.ToString("N");
        [NotMapped]
        public string ValorInformadoFormatado => this.ValorInformado.ToString("N");
        /// <summary>
        /// Returns ValorConclusao and has no setter, so any change to ValorConclusao changes Saldo.
        /// </summary>
        [NotMapped]
        public decimal Saldo => this.ValorConclusao;
    }
}
