/*
 * Presents one order record for display: raw dates, quantities and a byte Situacao code, with
 * read-only properties that turn them into text on every read. SituacaoNome passes the code to
 * GenericEnum<OrdemProducaoSituacao>.GetDescription, and SituacaoCor maps the same code to a
 * colour keyword. Dates use a day/month/year pattern with 24-hour time, and the nullable Conclusao
 * yields an empty string when unset. Quantities show four decimals when QuantidadeFracionada is
 * true; otherwise they show the result of Monetario.ToIntRoundUp. A nested class holds a separate
 * flat record with its own formatting.
 */
using Enumerador;
using Infra.Resource;
using System;

namespace ViewModels.Manufatura
{
    public class OrdemProducaoProdutoViewModel
    {
        public string Numero { get; set; }

        public string NumeroPedido { get; set; }

        public DateTime Emissao { get; set; }

        public DateTime Inicio { get; set; }

        public DateTime PrevisaoConclusao { get; set; }

        public DateTime? Conclusao { get; set; }

        public byte Situacao { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public bool QuantidadeFracionada { get; set; }

        public decimal QdePlanejada { get; set; }

        public decimal QdeConcluida { get; set; }

        public string PessoaNome { get; set; }

        public string ColaboradorNome { get; set; }

        public string SituacaoNome => GenericEnum<Enumerador.Manufatura.OrdemProducaoSituacao>.GetDescription(Situacao);

        /// <summary>
        /// Compares Situacao with five OrdemProducaoSituacao members cast to byte, in order, and
        /// returns the first match's keyword. Any other code falls through to "success".
        /// SeparacaoMateriaPrima is not tested here, unlike in OrdemProducaoViewModel.
        /// </summary>
        public string SituacaoCor {
            get
            {
                if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado)
                {
                    return "info";
                }
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Cancelado)
                {
                    return "danger";
                }
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Finalizado)
                {
                    return "navy";
                }
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.EmProducao)
                {
                    return "primary";
                }
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Pausado)
                {
                    return "warning";
                }
                else
                {
                    return "success";
                }
            }
        }

        /// <summary>
        /// In a custom DateTime pattern, / and : stand for the current culture's date and time
        /// separators, so the output follows the culture rather than always showing those
        /// characters.
        /// </summary>
        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm");

        public string InicioFormatado => Inicio.ToString("dd/MM/yyyy HH:mm");

        public string ConclusaoFormatado
        {
            get
            {
                if (Conclusao != null)
                {
                    return Conclusao.Value.ToString("dd/MM/yyyy HH:mm");
                }
                return "";
            }
        }

        /// <summary>
        /// Uses ToShortDateString, the current culture's short date pattern, so its layout can
        /// differ from the fixed dd/MM/yyyy pattern in ConclusaoFormatado.
        /// </summary>
        public string ConclusaoDataFormatado
        {
            get
            {
                if (Conclusao != null)
                {
                    return Conclusao.Value.ToShortDateString();
                }
                return "";
            }
        }

        /// <summary>
        /// Builds weekday text by passing Data.ObterDiaSemana's result and false to
        /// Data.DiaSemanaFormatado, then appends a comma, a space and the short date; it returns an
        /// empty string when Conclusao is null.
        /// </summary>
        public string ConclusaoDiaSemanaFormatado
        {
            get
            {
                if (Conclusao != null)
                {
                    return Data.DiaSemanaFormatado(Data.ObterDiaSemana(Conclusao.Value), false) + ", " + Conclusao.Value.ToShortDateString();
                }
                return "";
            }
        }

        public string PrevisaoConclusaoFormatado => PrevisaoConclusao.ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// With QuantidadeFracionada true, "N4" gives four decimals with group separators, so 12.5
        /// becomes "12.5000" under en-US conventions. Otherwise the value goes through
        /// Monetario.ToIntRoundUp, and that result is printed with a plain ToString.
        /// </summary>
        public string QdePlanejadaFormatado
        {
            get
            {
                if (QuantidadeFracionada == true)
                {
                    return QdePlanejada.ToString("N4");
                }
                else
                {
                    return Monetario.ToIntRoundUp(QdePlanejada).ToString();
                }
            }
        }

        /// <summary>
        /// Same branching as QdePlanejadaFormatado, applied to QdeConcluida.
        /// </summary>
        public string QdeConcluidaFormatado
        {
            get
            {
                if (QuantidadeFracionada == true)
                {
                    return QdeConcluida.ToString("N4");
                }
                else
                {
                    return Monetario.ToIntRoundUp(QdeConcluida).ToString();
                }
            }
        }

        /// <summary>
        /// Nested inside OrdemProducaoProdutoViewModel but shares none of its state. Its quantities
        /// always use "N4", with no QuantidadeFracionada switch.
        /// </summary>
        public class DashbordOrdemProducaoViewModel
        {
            public int ID { get; set; }

            public DateTime Inclusao { get; set; }

            public DateTime Emissao { get; set; }

            public string Numero { get; set; }

            public int AreaID { get; set; }

            public string AreaNome { get; set; }

            public long ResponsavelID { get; set; }

            public string ResponsavelNome { get; set; }

            public string ResponsavelApelido { get; set; }

            public string ItemCodigo { get; set; }

            public string ItemNome { get; set; }

            public decimal QdePlanejada { get; set; }

            public decimal QdeConcluida { get; set; }

            public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm");

            public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm");

            public string QdePlanejadaFormatado => QdePlanejada.ToString("N4");

            public string QdeConcluidaFormatado => QdeConcluida.ToString("N4");
        }
    }
}
