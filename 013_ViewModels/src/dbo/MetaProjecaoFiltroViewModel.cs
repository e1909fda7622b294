/*
 * Filter, raw-row and result shapes for comparing planned against realized amounts by date. The
 * filter keeps its dates as strings and parses them again on each read of the DateTime properties.
 * A result holds items and each item holds sub-items. Every total, balance and percentage is
 * computed on demand from the sub-items' Planejado and Realizado, so nothing derived is stored and
 * later changes show at once. Each Formatado property renders its number with the "N" format of
 * the current culture.
 */
using Enumerador;
using Infra.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ViewModels.dbo
{
    public class MetaProjecaoFiltroViewModel
    {
        /// <summary>
        /// Identificador do projeto.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Data inicial do planejamento.
        /// </summary>
        public string Inicio { get; set; }
        /// <summary>
        /// Data final do planejamento.
        /// </summary>
        public string Fim { get; set; }
        /// <summary>
        /// Data da competencia do planejamento.
        /// </summary>
        public string Competencia { get; set; }

        /// <summary>
        /// Data inicial do planejamento.
        /// </summary>
        public DateTime InicioDateTime
        {
            // Convert.ToDateTime parses with the current culture on every read. A null Inicio
            // gives DateTime.MinValue, and text that is not a date throws FormatException.
            get
            {
                return Convert.ToDateTime(Inicio);
            }
        }
        /// <summary>
        /// Data final do planejamento.
        /// </summary>
        public DateTime FimDateTime
        {
            get
            {
                return Convert.ToDateTime(Fim);
            }
        }
        /// <summary>
        /// Data da competencia do planejamento.
        /// </summary>
        public DateTime CompetenciaDateTime
        {
            get
            {
                return Convert.ToDateTime(Competencia);
            }
        }
    }

    /// <summary>
    /// Raw row whose Tipo holds the modality code that ModalidadeNome turns into text.
    /// </summary>
    public class MetaProjecaoRetornoViewModel
    {
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public DateTime Data { get; set; }
        public Decimal Total { get; set; }
        public Decimal TotalVenda { get; set; }
        public Decimal TotalAtendimento { get; set; }

        public string ModalidadeNome
        {
            // Tipo is widened to int and looked up in the VendaModalidade enumeration through
            // GenericEnum, so the text comes from that helper.
            get { return GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription((int)Tipo); }
        }
      
    }

    public class MetaProjecaoResultadoViewModel
    {
        public MetaProjecaoResultadoViewModel()
        {
            Itens = new List<MetaProjecaoResultadoItemViewModel>();
        }

        public long Id { get; set; }
        public String Nome { get; set; }
        public List<MetaProjecaoResultadoItemViewModel> Itens { get; set; }

    }

    public class MetaProjecaoResultadoItemViewModel
    {
        /// <summary>
        /// The sub-item list starts empty, so the totals of a new item read 0 instead of failing.
        /// </summary>
        public MetaProjecaoResultadoItemViewModel()
        {
            SubItens = new List<MetaProjecaoResultadoSubItemViewModel>();
        }
        public DateTime Data { get; set; }
        public byte Tipo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool Novo { get; set; }
        public List<MetaProjecaoResultadoSubItemViewModel> SubItens { get; set; }

        public string DataFormatado
        {
            get
            {
                // ToShortDateString follows the current culture's short date pattern.
                return Data.ToShortDateString();
            }
        }

        public string DiaSemanaReduzido
        {
            get
            {
                // DayOfWeek runs from Sunday as 0 to Saturday as 6, and that number is what the
                // helper receives as a byte.
                return Infra.Resource.Data.DiaSemanaFormatado((byte)Data.DayOfWeek, true);
            }
        }
        
        public decimal PlanejadoTotal
        {
            get
            {
                // Summed again on every read, and an item with no sub-items totals 0.
                return SubItens.Sum(s => s.Planejado);
            }
        }

        public string PlanejadoTotalFormatado
        {
            get
            {
                return PlanejadoTotal.ToString("N");
            }
        }

        public decimal RealizadoTotal
        {
            get
            {
                return SubItens.Sum(s => s.Realizado);
            }
        }
        public string RealizadoTotalFormatado
        {
            get
            {
                return RealizadoTotal.ToString("N");
            }
        }

        public decimal SaldoTotal
        {
            get
            {
                // Example: sub-items planned at 100 and 100 and realized at 80 and 70 give 200
                // minus 150, a balance of 50.
                return PlanejadoTotal - RealizadoTotal;
            }
        }
        public string SaldoTotalFormatado
        {
            get
            {
                return SaldoTotal.ToString("N");
            }
        }
    }

    public class MetaProjecaoResultadoSubItemViewModel
    {
        public String Nome { get; set; }
        public decimal Planejado { get; set; }
        public decimal Realizado { get; set; }
        public decimal Tendencia { get; set; }
        public decimal TendenciaAtendimento { get; set; }
        public decimal TendenciaFaturamento { get; set; }
        public decimal TendenciaPercentual { get; set; }
        
        public decimal TotalVenda { get; set; }
        public decimal TotalAtendimento { get; set; }

        public string PlanejadoFormatado
        {
            get
            {
                return Planejado.ToString("N");
            }
        }

        public string RealizadoFormatado
        {
            get
            {
                return Realizado.ToString("N");
            }
        }

        public decimal Saldo
        {
            get
            {
                // Positive when the realized amount falls short of the plan, and negative when it
                // goes over.
                return Planejado - Realizado;
            }
        }

        public string SaldoFormatado
        {
            get
            {
                return Saldo.ToString("N");
            }
        }

        public decimal PercentualAtingido
        {
            get
            {
                // Only a positive Planejado is divided, so a zero or negative plan gives 0 instead
                // of a division error. Example: Realizado 150 over Planejado 200 gives 75.00, and
                // 1 over 3 gives 33.33.
                if (Planejado > 0)
                {
                    return decimal.Round(Realizado / Planejado * 100, 2);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Percentual previsão com referência no planejado
        /// </summary>
        public decimal PercentualAtingidoTendenciaPlanejado
        {
            get
            {
                // Same guard and rounding as PercentualAtingido, but applied to Tendencia:
                // Tendencia 220 over Planejado 200 gives 110.00.
                if (Planejado > 0)
                {
                    return decimal.Round(Tendencia / Planejado * 100, 2);
                }
                else
                    return 0;
            }
        }

        public string PercentualAtingidoFormatado
        {
            get
            {
                return PercentualAtingido.ToString("N");
            }
        }

        public string PercentualAtingidoTendenciaPlanejadoFormatado
        {
            get
            {
                return PercentualAtingidoTendenciaPlanejado.ToString("N");
            }
        }

        public string TendenciaFormatado
        {
            get
            {
                return Tendencia.ToString("N");
            }
        }

        public string TendenciaPercentualFormatado
        {
            get
            {
                // TendenciaPercentual is stored as set, not computed, and is only formatted here.
                return TendenciaPercentual.ToString("N");
            }
        }

        public decimal PercentualParticipacao
        {
            get
            {
                // Unlike PercentualAtingido, this rounds to whole numbers and checks only for
                // zero, so a negative Planejado still divides. decimal.Round rounds halves to
                // even, so 62.5 becomes 62 and 63.5 becomes 64.
                if (Realizado == 0 || Planejado == 0)
                    return 0;

                return decimal.Round(Realizado / Planejado * 100, 0);
            }
        }
        public string PercentualParticipacaoFormatado
        {
            get
            {
                return PercentualParticipacao.ToString("N");
            }
        }

        public decimal DiferencaReais
        {
            get
            {
                // With nothing realized the difference is reported as 0, even when something was
                // planned.
                if (Realizado == 0 && Planejado == 0)
                    return 0;

                if (Realizado == 0)
                    return 0;

                // The sign is the reverse of Saldo: Realizado 150 minus Planejado 200 gives
                // -50.00.
                return decimal.Round(Realizado - Planejado, 2);
            }
        }
        public string DiferencaReaisFormatado
        {
            get
            {
                return DiferencaReais.ToString("N");
            }
        }

        public decimal DiferencaPercentual
        {
            get
            {
                // Zero when there is no difference or no plan, which also keeps the division below
                // from dividing by zero.
                if (DiferencaReais == 0 || Planejado == 0)
                    return 0;

                if (Realizado == 0)
                    return 0;

                // Continuing the example with Planejado 200: -50 / 200 * 100 gives -25.00.
                return decimal.Round(DiferencaReais / Planejado * 100, 2);
            }
        }
        public string DiferencaPercentualFormatado
        {
            get
            {
                return DiferencaPercentual.ToString("N");
            }
        }
    }

    /// <summary>
    /// Plain row pairing an account code and name with a planned amount and a result.
    /// </summary>
    public class MetaProjecaoRetornoPlanoContaViewModel
    {
        public long ID { get; set; }
        public String Codigo { get; set; }
        public String Nome { get; set; }
        public decimal MetaProjecao { get; set; }
        public decimal Resultado { get; set; }
    }
}
