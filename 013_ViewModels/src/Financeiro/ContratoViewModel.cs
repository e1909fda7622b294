/*
 * Carries the filters for contract searches: date type, a required status, person, partner and
 * contract number as text, a required start and end date kept as strings, and an advanced-mode
 * flag. A renewal search adds a pending-instalment count and a flag for contracts without
 * financial records.
 */
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
    public class ContratoConsultaViewModel
    {
        public int Tipodata { get; set; }

        [Required(ErrorMessage = "Informe uma situação.")]
        public string Situacao { get; set; }

        public string PessoaID { get; set; }

        public string SocioID { get; set; }

        public string NumeroContratoID { get; set; }

        /// <summary>
        /// De and Ate are strings, so they are checked only for presence here and must be parsed as
        /// dates by whatever reads them.
        /// </summary>
        [Required(ErrorMessage = "Informe uma data inicial.")]
        public string De { get; set; }

        [Required(ErrorMessage = "Informe uma data final.")]
        public string Ate { get; set; }

        public bool Advanced { get; set; }
    }

    public class ContratoRenovacaoConsultaViewModel : ContratoConsultaViewModel
    {
        public int ParcelasPendentes { get; set; }

        public bool ContratoSemFinanceiro { get; set; }
    }
}
