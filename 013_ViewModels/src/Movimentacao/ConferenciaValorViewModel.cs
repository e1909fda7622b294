/*
 * Checks a payment method's counted amount against the expected amount, which is ValorInicio plus
 * ValorConclusao. ValorDiferenca and Situacao measure the first count (ValorInformado), and
 * ValorDiferencaReInformado and SituacaoReInformado measure the recount. The status getters return
 * ConferenciaCaixaValorSituacao codes, which the Nome and Cor getters turn into text and a style
 * word. Every value is derived on each read from the stored amounts.
 */
using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
  public class ConferenciaValorViewModel
  {
    public long ID { get; set; }
    public int FormaPagamentoID { get; set; }
    public byte FormaPagamentoTipo { get; set; }
    public string FormaPagamento { get; set; }
    public decimal ValorConclusao { get; set; }
    public decimal ValorInformado { get; set; }
    public decimal ValorReInformado { get; set; }
    public decimal ValorInicio { get; set; }
    public byte StatusReInformado { get; set; }
    /// <summary>
    /// Positive result for a mismatch in either direction; e.g. start 100 and close 50 give an
    /// expected 150, and a count of 140 or 160 both give 10.
    /// </summary>
    public decimal ValorDiferenca
    {
      get
      {
        decimal valor = 0;
        decimal valorcalculo = this.ValorInicio + this.ValorConclusao;

        // Any recount above zero takes precedence over the first count, so with a recount of 150
        // the difference is 0 whatever ValorInformado holds.
        if (this.ValorReInformado > 0)
        {
          if (this.ValorReInformado == valorcalculo)
          {
            return 0;
          }
          else if (this.ValorReInformado > valorcalculo)
          {
            return this.ValorReInformado - valorcalculo;
          }
          else
          {
            return valorcalculo - this.ValorReInformado;
          }

        }
        else
        {
          // The only path that returns a negative value: an expected -20 with nothing counted
          // returns -20.
          if (valorcalculo < 0 && this.ValorInformado == 0)
          {
            valor = valorcalculo;
          }
          else if (valorcalculo > this.ValorInformado)
          {
            valor = valorcalculo - this.ValorInformado;
          }
          else if (this.ValorInformado > valorcalculo)
          {
            valor = this.ValorInformado - valorcalculo;
          }
        }
        return valor;
      }
    }
    /// <summary>
    /// Same rules as the first-count branch of ValorDiferenca but against the recount only;
    /// ValorInformado is ignored here.
    /// </summary>
    public decimal ValorDiferencaReInformado
    {
      get
      {
        decimal valor = 0;
        if ((this.ValorConclusao + this.ValorInicio) < 0 && this.ValorReInformado == 0)
        {
          valor = this.ValorConclusao + this.ValorInicio;
        }
        else if ((this.ValorConclusao + this.ValorInicio) > this.ValorReInformado)
        {
          valor = (this.ValorConclusao + this.ValorInicio) - this.ValorReInformado;
        }
        else if (this.ValorReInformado > (this.ValorConclusao + this.ValorInicio))
        {
          valor = this.ValorReInformado - (this.ValorInicio + this.ValorConclusao);
        }
        return valor;
      }
    }
    /// <summary>
    /// Checks run in order and the first match wins; with an expected 150, a count of 160 gives
    /// Passando, 140 gives Faltando and 150 gives OK.
    /// </summary>
    public byte Situacao
    {
      get
      {
        if (this.ValorInformado > (this.ValorConclusao + this.ValorInicio))
          return (byte)ConferenciaCaixaValorSituacao.Passando; //laranja valor a maior
        if ((this.ValorConclusao + this.ValorInicio) < 0 && this.ValorInformado == 0)
          return (byte)ConferenciaCaixaValorSituacao.Faltando; //vermelho valor faltante
        if ((this.ValorConclusao + this.ValorInicio) > this.ValorInformado)
          return (byte)ConferenciaCaixaValorSituacao.Faltando; //vermelho valor faltante

        return (byte)ConferenciaCaixaValorSituacao.OK; //verde valor corrento

      }
    }

    /// <summary>
    /// Same comparison against the recount; e.g. an expected 150 with a recount of 150 gives OK and
    /// 100 gives Faltando.
    /// </summary>
    public byte SituacaoReInformado
    {
      get
      {
        if (this.ValorReInformado > (this.ValorConclusao + this.ValorInicio))
          return (byte)ConferenciaCaixaValorSituacao.Passando; //laranja valor a maior
        if ((this.ValorConclusao + this.ValorInicio) < 0)
        {
          if (this.ValorReInformado == 0 || this.ValorReInformado < (this.ValorConclusao + this.ValorInicio))
            return (byte)ConferenciaCaixaValorSituacao.Faltando; //vermelho valor faltante
        }
        else
        {
          if ((this.ValorConclusao + this.ValorInicio) > this.ValorReInformado)
            return (byte)ConferenciaCaixaValorSituacao.Faltando; //vermelho valor faltante

        }
        return (byte)ConferenciaCaixaValorSituacao.OK; //verde valor corrento

      }
    }

    /// <summary>
    /// Despesas and Receitas are only formatted for display; none of the difference or status
    /// getters use them.
    /// </summary>
    public decimal Despesas { get; set; }
    public decimal Receitas { get; set; }
    public string ValorConclusaoFormatado { get { return this.ValorConclusao.ToString("N"); } }
    public string ValorInformadoFormatado { get { return this.ValorInformado.ToString("N"); } }
    public string ValorInicioFormatado { get { return this.ValorInicio.ToString("N"); } }
    public string ValorDiferencaFormatado { get { return this.ValorDiferenca.ToString("N"); } }
    public string ValorDiferencaReinformadoFormatado { get { return this.ValorDiferencaReInformado.ToString("N"); } }
    public string DespesasFormatado { get { return this.Despesas.ToString("N"); } }
    public string ReceitasFormatado { get { return this.Receitas.ToString("N"); } }
    public string ValorReInformadoFormatado { get { return this.ValorReInformado.ToString("N"); } }
    public string SituacaoNome
    {
      get
      {
        return GenericEnum<ConferenciaCaixaValorSituacao>.GetDescription(this.Situacao);
      }
    }
    public string SituacaoReinformadoNome
    {
      get
      {
        return GenericEnum<ConferenciaCaixaValorSituacao>.GetDescription(this.SituacaoReInformado);
      }
    }
    public string ValorInicioConclusaoFormatado { get { return (this.ValorInicio + this.ValorConclusao).ToString("N"); } }

    /// <summary>
    /// Faltando maps to "danger" and Passando to "warning"; OK and any other code fall through to
    /// "primary".
    /// </summary>
    public string SituacaoCor
    {
      get
      {
        switch (this.Situacao)
        {
          case (byte)ConferenciaCaixaValorSituacao.Faltando:
            return "danger";
          case (byte)ConferenciaCaixaValorSituacao.Passando:
            return "warning";
          default:
            return "primary";
        }
      }
    }
    public string SituacaoReinformadoCor
    {
      get
      {
        switch (this.SituacaoReInformado)
        {
          case (byte)ConferenciaCaixaValorSituacao.Faltando:
            return "danger";
          case (byte)ConferenciaCaixaValorSituacao.Passando:
            return "warning";
          default:
            return "primary";
        }
      }
    }
  }
}
