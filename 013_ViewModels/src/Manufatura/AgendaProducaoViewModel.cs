/*
 * Presents one production-order item for a schedule screen: stored dates, a status byte, item,
 * quantity and person fields, plus read-only properties that turn them into display text. The
 * status byte feeds two derived values: a description looked up through GenericEnum and a colour
 * keyword picked by a fixed mapping. Every date property prints the "dd/MM/yyyy HH:mm" pattern.
 * Quantities print with four decimals or through Monetario.ToIntRoundUp, depending on
 * QuantidadeFracionada.
 */
using Enumerador.Manufatura;
using System;

namespace ViewModels.Manufatura
{
    public class AgendaProducaoViewModel
    {
        public int OrdemProducaoItemID { get; set; }
        public string Numero { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime PrevisaoConclusao { get; set; }
        public DateTime? Conclusao { get; set; }
        public DateTime? Validade { get; set; }
        public byte Situacao { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal QdePlanejada { get; set; }
        public decimal QdeConcluida { get; set; }
        public string PessoaApelido { get; set; }
        public string PessoaNome { get; set; }
        public string Setor { get; set; }
        public string Area { get; set; }

        /// <summary>
        /// Casts the byte to int for the description lookup, so a value outside the enum is passed
        /// to GetDescription as it is.
        /// </summary>
        public string SituacaoNome { get { return Enumerador.GenericEnum<OrdemProducaoSituacao>.GetDescription((int)Situacao); } }
        public string SituacaoCor
        {
            get
            {
                // PENDENTE and CONFIRMADA share "info"; any status not matched below, including
                // values outside the enum, falls through to "success".
                if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.PENDENTE || Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.CONFIRMADA)
                    return "info";
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Cancelado)
                    return "danger";
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.PARCIAL)
                    return "navy";
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.LIBERADO)
                    return "primary";
                else if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.LANCADO_PARCIAL)
                    return "warning";
                else
                    return "success";
            }
        }

        /// <summary>
        /// In a .NET custom format "/" prints the current culture's date separator, and HH is a
        /// 24-hour clock.
        /// </summary>
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
        public string EmissaoFormatado { get { return Emissao.ToString("dd/MM/yyyy HH:mm"); } }
        public string InicioFormatado { get { return Inicio.ToString("dd/MM/yyyy HH:mm"); } }
        /// <summary>
        /// A missing conclusion date yields an empty string, not null.
        /// </summary>
        public string ConclusaoFormatado { get { if (Conclusao.HasValue) return ((DateTime)Conclusao).ToString("dd/MM/yyyy HH:mm"); else return "";  } }
        public string PrevisaoConclusaoFormatado { get { return PrevisaoConclusao.ToString("dd/MM/yyyy HH:mm"); } }
        public string ValidadeFormatado { get { if (Validade.HasValue) return ((DateTime)Validade).ToString("dd/MM/yyyy HH:mm"); else return ""; } }
        /// <summary>
        /// A null part concatenates as empty text, so code "10" with a null name gives "10 - ".
        /// </summary>
        public string Produto { get { return ItemCodigo + " - " + ItemNome; } }
        /// <summary>
        /// Prefers the nickname; a null or empty nickname falls back to the full name, which may
        /// itself be null.
        /// </summary>
        public string Pessoa { get { return string.IsNullOrEmpty(PessoaApelido) ? PessoaNome : PessoaApelido; } }
        /// <summary>
        /// Fractional items use N4, four decimals with the culture's group separator, so 2.5 prints
        /// as "2.5000" in an invariant-style culture; whole-unit items go through
        /// Monetario.ToIntRoundUp before ToString.
        /// </summary>
        public string QtePlanejadaFormatado { get { return QuantidadeFracionada ? QdePlanejada.ToString("N4") : Infra.Resource.Monetario.ToIntRoundUp(QdePlanejada).ToString(); } }
        public string QdeConcluidaFormatado { get { return QuantidadeFracionada ? QdeConcluida.ToString("N4") : Infra.Resource.Monetario.ToIntRoundUp(QdeConcluida).ToString(); } }
    }
}
