/*
 * Describes one order with header fields, display properties and three child lists of
 * OrdemProducaoMateriaPrimaViewModel and OrdemProducaoRecursoViewModel lines. The constructor
 * creates all three lists empty, so a new instance reports zero lines instead of null. Display
 * properties derive text on every read. TipoNome and SituacaoNome pass the byte codes to
 * GenericEnum.GetDescription, and SituacaoCor picks a colour keyword. Date properties use a
 * day/month/year pattern with 24-hour time, and Responsavel prefers ResponsavelApelido over
 * ResponsavelNome.
 */
using System;
using System.Collections.Generic;
using Enumerador;
using Enumerador.Manufatura;

namespace ViewModels.Manufatura
{
    public class OrdemProducaoViewModel
    {
        public int ID { get; set; }

        public byte Tipo { get; set; }

        public string Numero { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Emissao { get; set; }

        public DateTime Inicio { get; set; }

        public DateTime PrevisaoConclusao { get; set; }

        public DateTime? Conclusao { get; set; }

        public byte Situacao { get; set; }

        public string AreaNome { get; set; }

        public string PrioridadeNome { get; set; }

        public string NumeroPedido { get; set; }

        public string PessoaNome { get; set; }

        public string Observacao { get; set; }

        public bool Perdas { get; set; }

        public int MotivoId { get; set; }

        /// <summary>
        /// ConclusaoData and ConclusaoHora are separate strings, independent of the nullable
        /// Conclusao; nothing here keeps them in step.
        /// </summary>
        public string ConclusaoData { get; set; }

        public string ConclusaoHora { get; set; }

        public string ResponsavelNome { get; set; }

        public string ResponsavelApelido { get; set; }

        public string TipoNome => GenericEnum<ProducaoTipo>.GetDescription(Tipo);

        public string SituacaoNome => GenericEnum<Enumerador.Manufatura.OrdemProducaoSituacao>.GetDescription(Situacao);

        /// <summary>
        /// Same chain as SituacaoCor in OrdemProducaoProdutoViewModel, except SeparacaoMateriaPrima
        /// joins Planejado as "info". Codes that match none of the tested members return "success".
        /// </summary>
        public string SituacaoCor {
            get
            {
                if (Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.Planejado || Situacao == (byte)Enumerador.Manufatura.OrdemProducaoSituacao.SeparacaoMateriaPrima)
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

        public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm");

        public string EmissaoFormatado => Emissao.ToString("dd/MM/yyyy HH:mm");

        public string InicioFormatado => Inicio.ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// A null Conclusao gives an empty string rather than a formatted default date.
        /// </summary>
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

        public string PrevisaoConclusaoFormatado => PrevisaoConclusao.ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// A null or empty ResponsavelApelido falls back to ResponsavelNome, which may itself be
        /// null. Otherwise ResponsavelApelido is returned as is.
        /// </summary>
        public string Responsavel
        {
            get
            {
                if (string.IsNullOrEmpty(ResponsavelApelido))
                {
                    return ResponsavelNome;
                }
                return ResponsavelApelido;
            }
        }

        /// <summary>
        /// This list and OrdemProducaoMateriaPrimaFinalizarViewModel share the same item type but
        /// are separate lists, so filling one leaves the other unchanged.
        /// </summary>
        public List<OrdemProducaoMateriaPrimaViewModel> OrdemProducaoMateriaPrimaViewModel { get; set; }

        public List<OrdemProducaoMateriaPrimaViewModel> OrdemProducaoMateriaPrimaFinalizarViewModel { get; set; }

        public List<OrdemProducaoRecursoViewModel> OrdemProducaoRecursoViewModel { get; set; }

        public OrdemProducaoViewModel()
        {
            OrdemProducaoMateriaPrimaViewModel = new List<OrdemProducaoMateriaPrimaViewModel>();
            OrdemProducaoRecursoViewModel = new List<OrdemProducaoRecursoViewModel>();
            OrdemProducaoMateriaPrimaFinalizarViewModel = new List<OrdemProducaoMateriaPrimaViewModel>();
        }
    }
}
