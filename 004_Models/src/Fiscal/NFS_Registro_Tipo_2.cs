/*
 * Formats one type 2 detail record as a single line by plain concatenation. Numeric fields and the
 * two RPS identifiers go through FillWithZero, which removes '.' and ',' and left-pads to the
 * given width. Every other string is appended exactly as set, and a null adds nothing. The
 * StringLength attributes cap lengths during validation, but ToString pads none of those strings,
 * so columns stay aligned only when each string has its full length.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Fiscal
{
    public class NFS_Registro_Tipo_2 : RegistroBase
    {
        /// <summary>
        /// This is character 13, because 013 is a decimal literal in C#; it is appended last to end
        /// the line.
        /// </summary>
        private const char CarriageReturn = (char)013;
        private const char CarriageN = (char)10;

        public NFS_Registro_Tipo_2()
        {
            TipoRegistro = "2";
        }

        public string TipoRegistro { get; set; }

        [StringLength(7)]
        public string NUmeroRPS { get; set; }

        [StringLength(9)]
        public string VerificaoRPS { get; set; }

        [StringLength(8)]
        public string DataEmissao { get; set; }

        [StringLength(1)]
        public string SituacaoRPS { get; set; }

        public decimal ValorTotal { get; set; }

        public decimal ValorServico { get; set; }

        public decimal ValorDeducao { get; set; }

        public decimal BaseCalculo { get; set; }

        /// <summary>
        /// Written in 4 characters, with digits that follow the value's scale: 2.50m gives "250"
        /// and then "0250", but 2.5m gives "25" and then "0025".
        /// </summary>
        public decimal Aliquota { get; set; }

        public decimal ValorISS { get; set; }

        /// <summary>
        /// Given width 1, so the line keeps its fixed length only with a one-digit value that has
        /// no decimal places, such as 1m.
        /// </summary>
        public decimal ISSRettido { get; set; }

        public decimal ValorDescontoIncondicional { get; set; }

        public decimal ValorTotalLiquido { get; set; }

        [StringLength(5)]
        public string CodigoServico { get; set; }

        [StringLength(10)]
        public string CodigoCNAE { get; set; }

        [StringLength(1)]
        public string IndicadorCPFCNPJ { get; set; }

        [StringLength(14)]
        public string CPFCNPJ { get; set; }

        [StringLength(7)]
        public string IncricaoMunicipalTomador { get; set; }

        [StringLength(80)]
        public string NomeTomador { get; set; }

        [StringLength(50)]
        public string EnderecoTomador { get; set; }

        [StringLength(10)]
        public string NumeroTomador { get; set; }

        [StringLength(30)]
        public string ComplementoTomador { get; set; }

        [StringLength(50)]
        public string BairroTomador { get; set; }

        [StringLength(40)]
        public string CidadeTomador { get; set; }

        [StringLength(2)]
        public string UFTomador { get; set; }

        [StringLength(8)]
        public string CEPTomador { get; set; }

        [StringLength(80)]
        public string EmailTomador { get; set; }

        [StringLength(1024)]
        public string DescriminacaoServicos { get; set; }

        public override string ToString()
        {
            // The order of terms is the column order, so inserting or moving a term shifts every
            // later column. Decimals use ToString in the current culture, and because FillWithZero
            // strips both '.' and ',', either separator gives the same digits.
            return
            TipoRegistro +
            FillWithZero(NUmeroRPS, 7) +
            FillWithZero(VerificaoRPS, 9) +
            DataEmissao +
            SituacaoRPS +
            FillWithZero(ValorTotal, 15) +
            FillWithZero(ValorServico, 15) +
            FillWithZero(ValorDeducao, 15) +
            FillWithZero(BaseCalculo, 15) +
            FillWithZero(Aliquota, 4) +
            FillWithZero(ValorISS, 15) +
            FillWithZero(ISSRettido, 1) +
            FillWithZero(ValorDescontoIncondicional, 15) +
            FillWithZero(ValorTotalLiquido, 15) +
            CodigoServico +
            CodigoCNAE +
            IndicadorCPFCNPJ +
            CPFCNPJ +
            IncricaoMunicipalTomador +
            NomeTomador +
            EnderecoTomador +
            NumeroTomador +
            ComplementoTomador +
            BairroTomador +
            CidadeTomador +
            UFTomador +
            CEPTomador +
            EmailTomador +
            DescriminacaoServicos +
            string.Format("{0}", CarriageReturn);
        }
    }
}
