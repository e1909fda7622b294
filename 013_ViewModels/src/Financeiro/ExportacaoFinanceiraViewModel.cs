/*
 * Carries data for exporting financial records: a period, a path, the establishment and company
 * codes, and the chosen account ids. FileResultViewModel pairs the produced file text with the
 * accounts it covers.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Financeiro
{

    public class FileResultViewModel
    {
        /// <summary>
        /// Starts with an empty list, so contas can be added to at once without a null check.
        /// </summary>
        public FileResultViewModel()
        {
            contas = new List<ContaViewModel>();
        }

        public string arquivo { get; set; }
        public List<ContaViewModel> contas { get; set; }
    }

    public class ExportacaoFinanceiraViewModel
    {
        public DateTime DataInicio { get; set; }
        /// <summary>
        /// Short date in the current culture, with the time dropped.
        /// </summary>
        public string DataInicioFormatado { get { return DataInicio.ToShortDateString(); } }

        public DateTime DataFim { get; set; }
        public string DataFimFormatado { get { return DataFim.ToShortDateString(); } }

        public string Caminho { get; set; }

        public int EstabelecimentoID { get; set; }
        public string CodigoEmpresa { get; set; }
        public string CodigoEstabelecimento { get; set; }
        public List<long> Ids { get; set; }
    }
}
