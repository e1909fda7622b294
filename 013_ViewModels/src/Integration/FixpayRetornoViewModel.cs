/*
 * Models a nested structure. FixpayRetornoViewModel pairs a FixpayDataViewModel with a json
 * string, and that data object branches into calendario, loc, devedor and valor sub-objects plus a
 * list of pix entries. Only the pix list is created by a constructor. calendario, loc, devedor and
 * valor stay null until assigned, so callers must check them before reading their fields. Amounts
 * such as valor.original and each pix entry's valor are kept as strings, as are timestamps like
 * criacao, expiracao and horario, so no numeric or date parsing happens here.
 */
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class FixpayRetornoViewModel
    {
        public FixpayDataViewModel data { get; set; }
        public string json { get; set; }
    }

    public class FixpayDataViewModel
    {
        public FixpayDataViewModel()
        {
            // Starting pix as an empty list means a data object with no pix entries yields zero
            // items rather than null.
            pix = new List<FixpayPixViewModel>();
        }
        public FixpayCalendarioViewModel calendario { get; set; }
        public string status { get; set; }
        public string txid { get; set; }
        public int revisao { get; set; }
        public FixpayLocViewModel loc { get; set; }
        /// <summary>
        /// This location string is a separate field from loc.location; nothing here keeps the two
        /// in step.
        /// </summary>
        public string location { get; set; }
        public FixpayDevedorViewModel devedor { get; set; }
        public FixpayValorViewModel valor { get; set; }
        public string chave { get; set; }
        public string solicitacaoPagador { get; set; }
        public string pixCopiaECola { get; set; }
        public List<FixpayPixViewModel> pix { get; set; }
    }

    public class FixpayCalendarioViewModel
    {
        public string criacao { get; set; }
        public string expiracao { get; set; }
    }

    public class FixpayLocViewModel
    {
        public string id { get; set; }
        public string location { get; set; }
        public string tipoCob { get; set; }
        public string criacao { get; set; }
    }

    public class FixpayDevedorViewModel
    {
        public string cnpj { get; set; }
        public string nome { get; set; }
    }

    public class FixpayValorViewModel
    {
        public string original { get; set; }
        public string modalidadeAlteracao { get; set; }
    }

    public class FixpayPixViewModel
    {
        public string endToEndId { get; set; }
        public string txid { get; set; }
        public string horario { get; set; }
        public string valor { get; set; }
        /// <summary>
        /// Reaching the nested amount means following componentesValor.original.valor, so both
        /// intermediate objects must be non-null before the string can be read.
        /// </summary>
        public FixpayComponentesValorViewModel componentesValor { get; set; }
    }

    public class FixpayComponentesValorViewModel
    {
        public FixpayComponentesValorOriginalViewModel original { get; set; }
    }

    public class FixpayComponentesValorOriginalViewModel
    {
        public string valor { get; set; }
    }
}
