/*
 * Describes a paged result split into payment and adjustment containers, plus static helpers that
 * turn code strings into names. BoaVistaViewModel holds two BoaVistaViewModelPagamentos objects.
 * Each of those carries both a list of payment rows and a list of adjustment rows, which its
 * constructor creates empty. Payment and adjustment rows share most fields; an adjustment adds
 * credit and debit columns and makes dataVenda nullable. BoaVistaConfiguracao matches codes by
 * exact string comparison and returns an empty string for any code it does not list.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class BoaVistaViewModel
    {
        /// <summary>
        /// pagamentos and ajustes use the same container type, so each can hold both kinds of rows.
        /// This class never creates them, so both are null until assigned.
        /// </summary>
        public BoaVistaViewModelPagamentos pagamentos { get; set; }
        public BoaVistaViewModelPagamentos ajustes { get; set; }
        /// <summary>
        /// paginaAtual and totalPaginas are plain integers; nothing here checks that the current
        /// page lies within the total.
        /// </summary>
        public int paginaAtual { get; set; }
        public int totalPaginas { get; set; }
        public bool rejeitado { get; set; }
    }

    public  class BoaVistaViewModelPagamentos
    {
        /// <summary>
        /// Creating both lists up front means a new container reports zero rows rather than null,
        /// so callers can add to them or count them at once.
        /// </summary>
        public BoaVistaViewModelPagamentos()
        {
            pagamentosV9 = new List<BoaVistaViewModelPagamento>();
            ajustesV9 = new List<BoaVistaViewModelAjuste>();
        }
        public List<BoaVistaViewModelPagamento> pagamentosV9 { get; set; }
        public List<BoaVistaViewModelAjuste> ajustesV9 { get; set; }
    }

    public class BoaVistaViewModelPagamento
    {
        /// <summary>
        /// dataVenda is a non-nullable DateTime here, so an unset payment row reports
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime dataVenda { get; set; }
        public string nsu { get; set; }
        public string autorizacao { get; set; }
        public string plano { get; set; }
        public string rede { get; set; }
        public string bandeira { get; set; }
        public string produto { get; set; }
        public string numeroLote { get; set; }
        public string areaCliente { get; set; }
        public string banco { get; set; }
        public string agencia { get; set; }
        public string conta { get; set; }
        public string codigoLojaErp { get; set; }
        public string codigoEstabelecimento { get; set; }
        public int statusConciliacao { get; set; }
        public decimal valorBruto { get; set; }
        public decimal taxaAdministracao { get; set; }
        public decimal valorAdministracao { get; set; }
        public decimal taxaAntecipacao { get; set; }
        public decimal valorAntecipacao { get; set; }
        public string modoCaptura { get; set; }
        /// <summary>
        /// horaVenda is a separate string, so the time of sale is not carried inside dataVenda;
        /// code that needs both must combine them itself.
        /// </summary>
        public string horaVenda { get; set; }
        public string tid { get; set; }
        public DateTime dataPagamento { get; set; }
        public decimal valorLiquido { get; set; }
        public decimal valorPago { get; set; }
        public string codigoProduto { get; set; }
        public int parcela { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Repeats the payment fields except dataPagamento, and adds dataCreditoDebito, mesReferencia,
    /// historico, credito, debito and tipoProduto.
    /// </summary>
    public class BoaVistaViewModelAjuste
    {
        /// <summary>
        /// Nullable here, unlike in the payment row, so an adjustment can carry no sale date at
        /// all.
        /// </summary>
        public DateTime? dataVenda { get; set; }
        public string nsu { get; set; }
        public string autorizacao { get; set; }
        public string plano { get; set; }
        public string rede { get; set; }
        public string bandeira { get; set; }
        public string produto { get; set; }
        public string numeroLote { get; set; }
        public string areaCliente { get; set; }
        public string banco { get; set; }
        public string agencia { get; set; }
        public string conta { get; set; }
        public string codigoLojaErp { get; set; }
        public string codigoEstabelecimento { get; set; }
        public int statusConciliacao { get; set; }
        public decimal valorBruto { get; set; }
        public decimal taxaAdministracao { get; set; }
        public decimal valorAdministracao { get; set; }
        public decimal taxaAntecipacao { get; set; }
        public decimal valorAntecipacao { get; set; }
        public string modoCaptura { get; set; }
        public string horaVenda { get; set; }
        public string tid { get; set; }
        public decimal valorLiquido { get; set; }
        public decimal valorPago { get; set; }
        public string codigoProduto { get; set; }
        public int parcela { get; set; }
        public string status { get; set; }
        public DateTime dataCreditoDebito { get; set; }
        public string mesReferencia { get; set; }
        /// <summary>
        /// historico is a byte, so it can only hold values from 0 to 255.
        /// </summary>
        public byte historico { get; set; }
        public decimal credito { get; set; }
        public decimal debito { get; set; }
        public string tipoProduto { get; set; }
    }

    /// <summary>
    /// Exposes the two strings PAG and ANT as public static string fields and has no other members.
    /// </summary>
    public static class BoaVistaStatusViewModel
    {
        public static string PAG = "PAG";
        public static string ANT = "ANT";
    }

    public static class BoaVistaConfiguracao
    {
        /// <summary>
        /// Maps a code string to a brand name with an exact, case-sensitive switch on the whole
        /// string. For example, "7" gives "ELO", while "07", " 7" or null fall to the default and
        /// give an empty string. "32" is not listed, so it also yields an empty string. The "5"
        /// result ends in a space, so any comparison against it must include that space.
        /// </summary>
        public static string GetBandeira(string codigo)
        {
            switch (codigo)
            {
                case "1":
                    return "VISA";
                case "2":
                    return "MASTERCARD";
                case "3":
                    return "HIPERCARD";
                case "4":
                    return "CREDISHOP";
                case "5":
                    return "DINERS CLUB ";
                case "6":
                    return "FORTBRASIL";
                case "7":
                    return "ELO";
                case "8":
                    return "CABAL";
                case "9":
                    return "AMEX";
                case "10":
                    return "AGIPLAN";
                case "11":
                    return "AURA";
                case "12":
                    return "AVISTA";
                case "13":
                    return "BANESECARD";
                case "14":
                    return "CREDSYSTEM";
                case "15":
                    return "CREDZ";
                case "16":
                    return "CUP";
                case "17":
                    return "DISCOVER";
                case "18":
                    return "ESPLANADA";
                case "19":
                    return "GOODCARD";
                case "20":
                    return "LIBERCARD";
                case "21":
                    return "SICREDI";
                case "22":
                    return "SODEXO";
                case "23":
                    return "SOROCRED";
                case "24":
                    return "TICKET RESTAURANTE";
                case "25":
                    return "TICKET CAR";
                case "26":
                    return "TRICARD";
                case "27":
                    return "DINERS";
                case "28":
                    return "BANESCARD";
                case "29":
                    return "VRBENEFICIOS";
                case "30":
                    return "PROTEGECARD";
                case "31":
                    return "FITCARD";
                case "33":
                    return "BANRICARD";
                case "34":
                    return "VERDECARD";
                case "35":
                    return "BANRICOMPRAS";
                case "36":
                    return "LOSANGO";
                case "37":
                    return "DACASA";
                case "38":
                    return "POLICARD";
                case "39":
                    return "COMPROCARD";
                case "40":
                    return "USACARD";
                case "41":
                    return "TICKET ALIMENTAÇÃO";
                case "42":
                    return "FANCARD";
                case "43":
                    return "ECXCARD";
                case "44":
                    return "VALECARD";
                case "45":
                    return "USECRED";
                case "46":
                    return "PLANVALE";
                case "47":
                    return "SENFF";
                case "48":
                    return "ABRAPETITE";
                case "49":
                    return "BNB";
                case "50":
                    return "TICKET CULTURA";
                case "51":
                    return "GREENCARD";
                // Any code not matched above, including null and empty input, returns an empty
                // string rather than throwing.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Recognises only the exact code "1", which returns "VISA"; every other input, null
        /// included, returns an empty string.
        /// </summary>
        public static string GetProduto(string codigo)
        {
            if (codigo == "1")
            {
                return "VISA";
            }
            return "";
        }
    }
}
