/*
 * Carries a request to link chosen accounts to a CRM workflow: a title, the workflow, a required
 * process, flags that pick which account fields to show, and the account ids.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
    public class IntegrarCRMViewModel
    {
        public string Titulo { get; set; }

        public long FluxoTrabalhoID { get; set; }

        [Display(Name = "Processo"), Required(ErrorMessage = "Informe o campo :name")]
        public long ProcessoID { get; set; }

        /// <summary>
        /// Each Campo flag switches one account field on or off: emission, due date, value,
        /// participant, received and balance.
        /// </summary>
        [Display(Name = "Mostrar Emissão")]
        public bool CampoEmissao { get; set; }
        [Display(Name = "Mostrar Vencimento")]
        public bool CampoVencimento { get; set; }
        [Display(Name = "Mostrar Valor")]
        public bool CampoValor { get; set; }
        [Display(Name = "Mostrar Participante")]
        public bool CampoParticipante { get; set; }
        [Display(Name = "Mostrar Recebido")]
        public bool CampoRecebido { get; set; }
        [Display(Name = "Mostrar Saldo")]
        public bool CampoSaldo { get; set; }

        /// <summary>
        /// Not created by any constructor, so the list is null until assigned.
        /// </summary>
        public List<long> ContasIDs { get; set; }
    }
}
