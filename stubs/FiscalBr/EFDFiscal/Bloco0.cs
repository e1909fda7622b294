// Stand-in for FiscalBr's EFD ICMS/IPI block 0 registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.Bloco0
{
    public class Registro0000 : RegistroSped
    {
        public Registro0000() : base("0000", 15) { }

        [Campo(2, Digitos = 3)]
        public CodigoVersaoLeiaute CodVer { get; set; }

        [Campo(3)]
        public IndCodFinalidadeArquivo CodFin { get; set; }

        [Campo(4, Formato = "ddMMyyyy")]
        public DateTime DtIni { get; set; }

        [Campo(5, Formato = "ddMMyyyy")]
        public DateTime DtFin { get; set; }

        [Campo(6, Obrigatorio = true)]
        public string Nome { get; set; }

        [Campo(7)]
        public string Cnpj { get; set; }

        [Campo(8)]
        public string Cpf { get; set; }

        [Campo(9, Obrigatorio = true)]
        public string Uf { get; set; }

        [Campo(10)]
        public string Ie { get; set; }

        [Campo(11)]
        public string CodMun { get; set; }

        [Campo(12)]
        public string Im { get; set; }

        [Campo(13)]
        public string Suframa { get; set; }

        [Campo(14)]
        public IndPerfilArquivo IndPerfil { get; set; }

        [Campo(15)]
        public IndTipoAtividade IndAtiv { get; set; }
    }

    public class Registro0001 : RegistroSped
    {
        public Registro0001() : base("0001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class Registro0005 : RegistroSped
    {
        public Registro0005() : base("0005", 10) { }

        [Campo(2)]
        public string Fantasia { get; set; }

        [Campo(3)]
        public string Cep { get; set; }

        [Campo(4)]
        public string End { get; set; }

        [Campo(5)]
        public string Num { get; set; }

        [Campo(6)]
        public string Compl { get; set; }

        [Campo(7)]
        public string Bairro { get; set; }

        [Campo(8)]
        public string Fone { get; set; }

        [Campo(9)]
        public string Fax { get; set; }

        [Campo(10)]
        public string Email { get; set; }
    }

    public class Registro0100 : RegistroSped
    {
        public Registro0100() : base("0100", 14) { }

        [Campo(2, Obrigatorio = true)]
        public string Nome { get; set; }

        [Campo(3)]
        public string Cpf { get; set; }

        [Campo(4)]
        public string Crc { get; set; }

        [Campo(5)]
        public string Cnpj { get; set; }

        [Campo(6)]
        public string Cep { get; set; }

        [Campo(7)]
        public string End { get; set; }

        [Campo(8)]
        public string Num { get; set; }

        [Campo(9)]
        public string Compl { get; set; }

        [Campo(10)]
        public string Bairro { get; set; }

        [Campo(11)]
        public string Fone { get; set; }

        [Campo(12)]
        public string Fax { get; set; }

        [Campo(13)]
        public string Email { get; set; }

        [Campo(14)]
        public string CodMun { get; set; }
    }

    public class Registro0150 : RegistroSped
    {
        public Registro0150() : base("0150", 13) { }

        [Campo(2, Obrigatorio = true)]
        public string CodPart { get; set; }

        [Campo(3, Obrigatorio = true)]
        public string Nome { get; set; }

        [Campo(4)]
        public string CodPais { get; set; }

        [Campo(5)]
        public string Cnpj { get; set; }

        [Campo(6)]
        public string Cpf { get; set; }

        [Campo(7)]
        public string Ie { get; set; }

        [Campo(8)]
        public string CodMun { get; set; }

        [Campo(9)]
        public string Suframa { get; set; }

        [Campo(10)]
        public string End { get; set; }

        [Campo(11)]
        public string Num { get; set; }

        [Campo(12)]
        public string Compl { get; set; }

        [Campo(13)]
        public string Bairro { get; set; }
    }

    public class Registro0190 : RegistroSped
    {
        public Registro0190() : base("0190", 3) { }

        [Campo(2, Obrigatorio = true)]
        public string Unid { get; set; }

        [Campo(3)]
        public string Descr { get; set; }
    }

    /// <summary>
    /// Positions 5, 9, 11 and 13 (COD_ANT_ITEM, EX_IPI, COD_LST and CEST in the layout) have no
    /// property in this stub, so they are always written empty; FiscalBr's Registro0200 has
    /// properties for these fields that a caller can fill.
    /// </summary>
    public class Registro0200 : RegistroSped
    {
        public Registro0200() : base("0200", 13) { }

        [Campo(2, Obrigatorio = true)]
        public string CodItem { get; set; }

        [Campo(3)]
        public string DescrItem { get; set; }

        [Campo(4)]
        public string CodBarra { get; set; }

        [Campo(6, Obrigatorio = true)]
        public string UnidInv { get; set; }

        [Campo(7)]
        public string TipoItem { get; set; }

        [Campo(8)]
        public string CodNcm { get; set; }

        [Campo(10)]
        public string CodGen { get; set; }

        [Campo(12, Decimais = 2)]
        public decimal? AliqIcms { get; set; }
    }

    public class Registro0220 : RegistroSped
    {
        public Registro0220() : base("0220", 4) { }

        [Campo(2, Obrigatorio = true)]
        public string UnidConv { get; set; }

        [Campo(3, Decimais = 6)]
        public decimal FatConv { get; set; }
    }

    public class Registro0450 : RegistroSped
    {
        public Registro0450() : base("0450", 3) { }

        [Campo(2)]
        public string CodInf { get; set; }

        [Campo(3)]
        public string Txt { get; set; }
    }

    public class Registro0990 : RegistroSped
    {
        public Registro0990() : base("0990", 2) { }

        [Campo(2)]
        public int QtdLin0 { get; set; }
    }
}
