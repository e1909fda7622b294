/*
 * Formats the type 1 record as one fixed-layout line. The string fields are written exactly as
 * set, and the four decimals are zero-padded to 15 characters by RegistroBase.FillWithZero after
 * '.' and ',' are removed.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Fiscal
{
    public class NFS_Registro_Tipo_1 : RegistroBase
    {
        /// <summary>
        /// 013 is a decimal literal in C#, so this is character 13, the carriage return that ends
        /// the record.
        /// </summary>
        private const char CarriageReturn = (char)013;
        private const char CarriageN = (char)10;

        public NFS_Registro_Tipo_1()
        {
            TipoRegistro = "1";
        }

        public string TipoRegistro { get; set; }

        [StringLength(3)]
        public string Versao { get; set; }

        [StringLength(7)]
        public string InscricaoMunicipalPrestador { get; set; }

        [StringLength(8)]
        public string DataInicial { get; set; }

        [StringLength(8)]
        public string DataFinal { get; set; }

        public decimal QuantidadeRPS { get; set; }

        public decimal ValorTotalServicos { get; set; }

        public decimal ValorTotalDeducoes { get; set; }

        public decimal ValorTotalISS { get; set; }

        [StringLength(1)]
        public string TipoProcessamento { get; set; }

        public override string ToString()
        {
            // A null string field formats as empty, which shortens the line. Example:
            // ValorTotalISS 37.50m becomes "3750", then "000000000003750".
            return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}",
            TipoRegistro,
            Versao,
            InscricaoMunicipalPrestador,
            DataInicial,
            DataFinal,
            FillWithZero(QuantidadeRPS, 15),
            FillWithZero(ValorTotalServicos, 15),
            FillWithZero(ValorTotalDeducoes, 15),
            FillWithZero(ValorTotalISS, 15),
            TipoProcessamento,
            CarriageReturn);
        }
    }
}
