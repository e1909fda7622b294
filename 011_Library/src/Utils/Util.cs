/*
 * Converts numeric and string codes held by the application into ACBrLib enum values used when
 * building NF-e documents, and adds two small helpers: one cuts a string to a field length, the
 * other makes sure a folder exists. Every method is static and stateless, and each mapper is a
 * single switch, so the methods can be called independently and in any order. A non-null value
 * with no matching case falls to a fixed default member, so an unexpected code silently yields
 * that default rather than an error. The string and byte mappers are extension methods, callable
 * as "102".StrToCsosn().
 */
#region

using ACBrLib.Core;
using ACBrLib.Core.NFe;
using ACBrLib.Core.Sat;
using System;
using System.Security.Cryptography;
using VersaoNFe = ACBrLib.Core.NFe.VersaoNFe;
using CRT = ACBrLib.Core.NFe.CRT;
using TipoNFe = ACBrLib.Core.NFe.TipoNFe;
using CSOSNIcms = ACBrLib.Core.DFe.CSOSNIcms;
using CSTIcms = ACBrLib.Core.DFe.CSTIcms;
using CSTPIS = ACBrLib.Core.DFe.CSTPIS;
using CSTCofins = ACBrLib.Core.DFe.CSTCofins;
using CSTIPI = ACBrLib.NFe.CSTIPI;
using IndicadorPagamento = ACBrLib.NFe.IndicadorPagamento;
using MotivoDesoneracaoICMS = ACBrLib.NFe.MotivoDesoneracaoICMS;

#endregion

namespace Library.Utils
{
    public static class Util
    {
        #region Public Methods

        /// <summary>
        /// Only 4 selects layout 4.00; every other number, including 3, 0 or 5, falls back to
        /// ve310.
        /// </summary>
        public static VersaoNFe GetVersaoNFe(int versao)
        {
            switch (versao)
            {
                case 4:
                    return VersaoNFe.ve400;

                default:
                    return VersaoNFe.ve310;
            }
        }

        /// <summary>
        /// Regime code 2 gives SimplesNacional and 1 gives RegimeNormal; any other byte, such as 0
        /// or 3, yields SimplesNacionalExcessoSublimite, so an unset value of 0 lands on that
        /// member.
        /// </summary>
        public static CRT GetCRT(byte regime)
        {
            switch (regime)
            {
                case 2:
                    return CRT.SimplesNacional;

                case 1:
                    return CRT.RegimeNormal;

                default:
                    return CRT.SimplesNacionalExcessoSublimite;
            }
        }

        /// <summary>
        /// Matches the code text exactly, with no padding or trimming: "101" gives CSOSN101, while
        /// " 101", "0101" and null all reach the default. "900" has no case of its own and reaches
        /// CSOSN900 through that default.
        /// </summary>
        public static CSOSNIcms StrToCsosn(this string cst)
        {
            switch (cst)
            {
                case "101":
                    return CSOSNIcms.CSOSN101;

                case "102":
                    return CSOSNIcms.CSOSN102;

                case "103":
                    return CSOSNIcms.CSOSN103;

                case "201":
                    return CSOSNIcms.CSOSN201;

                case "202":
                    return CSOSNIcms.CSOSN202;

                case "203":
                    return CSOSNIcms.CSOSN203;

                case "300":
                    return CSOSNIcms.CSOSN300;

                case "400":
                    return CSOSNIcms.CSOSN400;

                case "500":
                    return CSOSNIcms.CSOSN500;

                default:
                    return CSOSNIcms.CSOSN900;
            }
        }

        public static CSTIcms StrToCstIcms(this string cst)
        {
            // Padding to two characters lets a single digit match its two-digit case, so "0"
            // becomes "00" and maps to cst00. Longer text is left as it is, so a three-character
            // code such as "100" falls to cst90, as does "90". PadLeft is called on the argument,
            // so a null code throws NullReferenceException instead of reaching the default.
            switch (cst.PadLeft(2, '0'))
            {
                case "00":
                    return CSTIcms.cst00;

                case "10":
                    return CSTIcms.cst10;

                case "20":
                    return CSTIcms.cst20;

                case "30":
                    return CSTIcms.cst30;

                case "40":
                    return CSTIcms.cst40;

                case "41":
                    return CSTIcms.cst41;

                case "50":
                    return CSTIcms.cst50;

                case "51":
                    return CSTIcms.cst51;

                case "60":
                    return CSTIcms.cst60;

                case "70":
                    return CSTIcms.cst70;

                default:
                    return CSTIcms.cst90;
            }
        }

        /// <summary>
        /// No padding is applied here, so each code from 01 to 09 is listed twice, with and without
        /// its leading zero. Matching is exact: "1" and "01" both give Pis01, but "001" or " 1"
        /// falls to Pis99, as do "99" and null, because a switch on a null string goes to default.
        /// </summary>
        public static CSTPIS StrToCstPis(this string cst)
        {
            switch (cst)
            {
                case "1":
                case "01":
                    return CSTPIS.Pis01;

                case "2":
                case "02":
                    return CSTPIS.Pis02;

                case "3":
                case "03":
                    return CSTPIS.Pis03;

                case "4":
                case "04":
                    return CSTPIS.Pis04;

                case "5":
                case "05":
                    return CSTPIS.Pis05;

                case "6":
                case "06":
                    return CSTPIS.Pis06;

                case "7":
                case "07":
                    return CSTPIS.Pis07;

                case "8":
                case "08":
                    return CSTPIS.Pis08;

                case "9":
                case "09":
                    return CSTPIS.Pis09;

                case "49":
                    return CSTPIS.Pis49;

                case "50":
                    return CSTPIS.Pis50;

                case "51":
                    return CSTPIS.Pis51;

                case "52":
                    return CSTPIS.Pis52;

                case "53":
                    return CSTPIS.Pis53;

                case "54":
                    return CSTPIS.Pis54;

                case "55":
                    return CSTPIS.Pis55;

                case "56":
                    return CSTPIS.Pis56;

                case "60":
                    return CSTPIS.Pis60;

                case "61":
                    return CSTPIS.Pis61;

                case "62":
                    return CSTPIS.Pis62;

                case "63":
                    return CSTPIS.Pis63;

                case "64":
                    return CSTPIS.Pis64;

                case "65":
                    return CSTPIS.Pis65;

                case "66":
                    return CSTPIS.Pis66;

                case "67":
                    return CSTPIS.Pis67;

                case "70":
                    return CSTPIS.Pis70;

                case "71":
                    return CSTPIS.Pis71;

                case "72":
                    return CSTPIS.Pis72;

                case "73":
                    return CSTPIS.Pis73;

                case "74":
                    return CSTPIS.Pis74;

                case "75":
                    return CSTPIS.Pis75;

                case "98":
                    return CSTPIS.Pis98;

                default:
                    return CSTPIS.Pis99;
            }
        }

        /// <summary>
        /// Mirrors StrToCstPis case for case with the Cofins enum: the same codes, the same one-
        /// and two-digit spellings, and the same fall-through to Cof99 for "99", null or any
        /// unlisted text. Keeping the two lists identical keeps a given code mapping to matching
        /// PIS and Cofins members.
        /// </summary>
        public static CSTCofins StrToCstCofins(this string cst)
        {
            switch (cst)
            {
                case "1":
                case "01":
                    return CSTCofins.Cof01;

                case "2":
                case "02":
                    return CSTCofins.Cof02;

                case "3":
                case "03":
                    return CSTCofins.Cof03;

                case "4":
                case "04":
                    return CSTCofins.Cof04;

                case "5":
                case "05":
                    return CSTCofins.Cof05;

                case "6":
                case "06":
                    return CSTCofins.Cof06;

                case "7":
                case "07":
                    return CSTCofins.Cof07;

                case "8":
                case "08":
                    return CSTCofins.Cof08;

                case "9":
                case "09":
                    return CSTCofins.Cof09;

                case "49":
                    return CSTCofins.Cof49;

                case "50":
                    return CSTCofins.Cof50;

                case "51":
                    return CSTCofins.Cof51;

                case "52":
                    return CSTCofins.Cof52;

                case "53":
                    return CSTCofins.Cof53;

                case "54":
                    return CSTCofins.Cof54;

                case "55":
                    return CSTCofins.Cof55;

                case "56":
                    return CSTCofins.Cof56;

                case "60":
                    return CSTCofins.Cof60;

                case "61":
                    return CSTCofins.Cof61;

                case "62":
                    return CSTCofins.Cof62;

                case "63":
                    return CSTCofins.Cof63;

                case "64":
                    return CSTCofins.Cof64;

                case "65":
                    return CSTCofins.Cof65;

                case "66":
                    return CSTCofins.Cof66;

                case "67":
                    return CSTCofins.Cof67;

                case "70":
                    return CSTCofins.Cof70;

                case "71":
                    return CSTCofins.Cof71;

                case "72":
                    return CSTCofins.Cof72;

                case "73":
                    return CSTCofins.Cof73;

                case "74":
                    return CSTCofins.Cof74;

                case "75":
                    return CSTCofins.Cof75;

                case "98":
                    return CSTCofins.Cof98;

                default:
                    return CSTCofins.Cof99;
            }
        }

        public static CSTIPI StrToCstIpi(this string cst)
        {
            // After padding, "1" is matched as "01" and gives ipi01, and "0" becomes "00" and
            // gives ipi00. A null code throws NullReferenceException from PadLeft, and any text
            // without a case, such as "99" or "100", gives ipi99.
            switch (cst.PadLeft(2, '0'))
            {
                case "00":
                    return CSTIPI.ipi00;

                case "01":
                case "1":
                    return CSTIPI.ipi01;

                case "02":
                case "2":
                    return CSTIPI.ipi02;

                case "03":
                case "3":
                    return CSTIPI.ipi03;

                case "04":
                case "4":
                    return CSTIPI.ipi04;

                case "05":
                case "5":
                    return CSTIPI.ipi05;

                case "49":
                    return CSTIPI.ipi49;

                case "50":
                    return CSTIPI.ipi50;

                case "51":
                    return CSTIPI.ipi51;

                case "52":
                    return CSTIPI.ipi52;

                case "53":
                    return CSTIPI.ipi53;

                case "54":
                    return CSTIPI.ipi54;

                case "55":
                    return CSTIPI.ipi55;

                default:
                    return CSTIPI.ipi99;
            }
        }

        /// <summary>
        /// Only the value -1 marks an outgoing document (tnSaida); 0, 1 and every other short give
        /// tnEntrada, so a caller must pass exactly -1 to get an exit.
        /// </summary>
        public static TipoNFe GetTipoNFe(short natureza)
        {
            switch (natureza)
            {
                case -1:
                    return TipoNFe.tnSaida;

                default:
                    return TipoNFe.tnEntrada;
            }
        }

        /// <summary>
        /// 1 maps to ipVista, both 2 and 3 map to ipPrazo, and anything else, including 0, maps to
        /// ipOutras.
        /// </summary>
        public static IndicadorPagamento GetIndicadorPagamento(byte indicador)
        {
            switch (indicador)
            {
                case 1:
                    return IndicadorPagamento.ipVista;

                case 2:
                case 3:
                    return IndicadorPagamento.ipPrazo;

                default:
                    return IndicadorPagamento.ipOutras;
            }
        }

        /// <summary>
        /// Code 2 maps to the disabled-person reason and 3 to the farm-producer reason; unlisted values such as 0 or 14
        /// become Other, the same result as 9.
        /// </summary>
        public static MotivoDesoneracaoICMS byteToMotivoDesoneracaoICMS(this byte motivoDesoneracao)
        {
            switch (motivoDesoneracao)
            {
                case 1:
                    return MotivoDesoneracaoICMS.mdiTaxi;

                case 2:
                    return MotivoDesoneracaoICMS.mdiDeficienteFisico;

                case 3:
                    return MotivoDesoneracaoICMS.mdiProdutorAgropecuario;

                case 4:
                    return MotivoDesoneracaoICMS.mdiFrotistaLocadora;

                case 5:
                    return MotivoDesoneracaoICMS.mdiDiplomaticoConsular;

                case 6:
                    return MotivoDesoneracaoICMS.mdiAmazoniaLivreComercio;

                case 7:
                    return MotivoDesoneracaoICMS.mdiSuframa;

                case 8:
                    return MotivoDesoneracaoICMS.mdiVendaOrgaosPublicos;

                case 9:
                    return MotivoDesoneracaoICMS.mdiOutros;

                case 10:
                    return MotivoDesoneracaoICMS.mdiDeficienteCondutor;

                case 11:
                    return MotivoDesoneracaoICMS.mdiDeficienteNaoCondutor;

                case 12:
                    return MotivoDesoneracaoICMS.mdiOrgaoFomento;

                case 13:
                    return MotivoDesoneracaoICMS.mdiOlimpiadaRio2016;

                // 90 is the only code outside 1 to 13 given its own member; 91 and higher fall to
                // the default like other unlisted values.
                case 90:
                    return MotivoDesoneracaoICMS.mdiSolicitadoFisco;

                default:
                    return MotivoDesoneracaoICMS.mdiOutros;
            }
        }

        /// <summary>
        /// Cuts valor to at most tamanho characters taken from the start: ("ABCDEF", 4) gives
        /// "ABCD", and ("AB", 4) returns "AB" unchanged. Null and empty input both give an empty
        /// string, so the result is never null. A tamanho of 0 gives "", while a negative tamanho
        /// with non-empty text reaches Substring with a negative length, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string RetornaTamanhoCampo(string valor, int tamanho)
        {
            if (!string.IsNullOrEmpty(valor))
            {
                if (valor.Length > tamanho)
                    return valor.Substring(0, tamanho);

                return valor;
            }
            return "";
        }

        /// <summary>
        /// Makes sure the directory exists. Directory.CreateDirectory also builds any missing
        /// parent folders, so a path such as a/b/c is created in one call. Any exception, from an
        /// invalid path to denied access, is caught and discarded, so the method returns normally
        /// whether or not the folder exists afterwards, and success is never reported back.
        /// </summary>
        public static void ValidaPastas(String caminho)
        {
            try
            {
                // Returns early when the path is already there; CreateDirectory would also succeed
                // on an existing folder, so this check only skips that call.
                if (System.IO.Directory.Exists(caminho))
                {
                    return;
                }

                var dir = System.IO.Directory.CreateDirectory(caminho);
            }
            catch
            {
            }
        }

        #endregion Public Methods
    }
}
