// Stand-in for FiscalBr's EFD ICMS/IPI block C registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoC
{
    /// <summary>
    /// Each class passes its register code and field count to RegistroSped and tags every property
    /// with Campo, giving its position and, where set, Digitos, Decimais, Formato or Obrigatorio.
    /// Nullable properties such as the C100 amounts and dates can be left null, while the plain int
    /// and decimal ones, such as C190 VlOpr or C800 VlCfe, always hold a value, 0 when never set.
    /// RegistroC170 declares 38 positions but its properties stop at position 37, so position 38
    /// has no property and goes out empty.
    /// </summary>
    public class RegistroC001 : RegistroSped
    {
        public RegistroC001() : base("C001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroC100 : RegistroSped
    {
        public RegistroC100() : base("C100", 29) { }

        [Campo(2)]
        public int IndOper { get; set; }

        [Campo(3)]
        public int IndEmit { get; set; }

        [Campo(4, Obrigatorio = true)]
        public string CodPart { get; set; }

        [Campo(5, Obrigatorio = true)]
        public string CodMod { get; set; }

        [Campo(6, Digitos = 2)]
        public int CodSit { get; set; }

        [Campo(7)]
        public string Ser { get; set; }

        [Campo(8)]
        public string NumDoc { get; set; }

        [Campo(9)]
        public string ChvNfe { get; set; }

        [Campo(10, Formato = "ddMMyyyy")]
        public DateTime? DtDoc { get; set; }

        [Campo(11, Formato = "ddMMyyyy")]
        public DateTime? DtEs { get; set; }

        [Campo(12, Decimais = 2)]
        public decimal? VlDoc { get; set; }

        [Campo(13)]
        public int? IndPgto { get; set; }

        [Campo(14, Decimais = 2)]
        public decimal? VlDesc { get; set; }

        [Campo(15, Decimais = 2)]
        public decimal? VlAbatNt { get; set; }

        [Campo(16, Decimais = 2)]
        public decimal? VlMerc { get; set; }

        [Campo(17)]
        public int? IndFrt { get; set; }

        [Campo(18, Decimais = 2)]
        public decimal? VlFrt { get; set; }

        [Campo(19, Decimais = 2)]
        public decimal? VlSeg { get; set; }

        [Campo(20, Decimais = 2)]
        public decimal? VlOutDa { get; set; }

        [Campo(21, Decimais = 2)]
        public decimal? VlBcIcms { get; set; }

        [Campo(22, Decimais = 2)]
        public decimal? VlIcms { get; set; }

        [Campo(23, Decimais = 2)]
        public decimal? VlBcIcmsSt { get; set; }

        [Campo(24, Decimais = 2)]
        public decimal? VlIcmsSt { get; set; }

        [Campo(25, Decimais = 2)]
        public decimal? VlIpi { get; set; }

        [Campo(26, Decimais = 2)]
        public decimal? VlPis { get; set; }

        [Campo(27, Decimais = 2)]
        public decimal? VlCofins { get; set; }

        [Campo(28, Decimais = 2)]
        public decimal? VlPisSt { get; set; }

        [Campo(29, Decimais = 2)]
        public decimal? VlCofinsSt { get; set; }
    }

    public class RegistroC170 : RegistroSped
    {
        public RegistroC170() : base("C170", 38) { }

        [Campo(2)]
        public int NumItem { get; set; }

        [Campo(3, Obrigatorio = true)]
        public string CodItem { get; set; }

        [Campo(4)]
        public string DescrCompl { get; set; }

        [Campo(5, Decimais = 5)]
        public decimal Qtd { get; set; }

        [Campo(6, Obrigatorio = true)]
        public string Unid { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal VlItem { get; set; }

        [Campo(8, Decimais = 2)]
        public decimal? VlDesc { get; set; }

        [Campo(9)]
        public IndMovFisicaItem IndMov { get; set; }

        [Campo(10, Digitos = 3)]
        public int CstIcms { get; set; }

        [Campo(11, Digitos = 4)]
        public int Cfop { get; set; }

        [Campo(12)]
        public string CodNat { get; set; }

        [Campo(13, Decimais = 2)]
        public decimal? VlBcIcms { get; set; }

        [Campo(14, Decimais = 2)]
        public decimal? AliqIcms { get; set; }

        [Campo(15, Decimais = 2)]
        public decimal? VlIcms { get; set; }

        [Campo(16, Decimais = 2)]
        public decimal? VlBcIcmsSt { get; set; }

        [Campo(17, Decimais = 2)]
        public decimal? AliqSt { get; set; }

        [Campo(18, Decimais = 2)]
        public decimal? VlIcmsSt { get; set; }

        [Campo(19)]
        public IndPeriodoApuracaoIpi? IndApur { get; set; }

        [Campo(20)]
        public string CstIpi { get; set; }

        [Campo(21)]
        public string CodEnq { get; set; }

        [Campo(22, Decimais = 2)]
        public decimal? VlBcIpi { get; set; }

        [Campo(23, Decimais = 2)]
        public decimal? AliqIpi { get; set; }

        [Campo(24, Decimais = 2)]
        public decimal? VlIpi { get; set; }

        [Campo(25, Digitos = 2)]
        public int? CstPis { get; set; }

        [Campo(26, Decimais = 2)]
        public decimal? VlBcPis { get; set; }

        [Campo(27, Decimais = 4)]
        public decimal? AliqPis { get; set; }

        [Campo(28, Decimais = 3)]
        public decimal? QuantBcPis { get; set; }

        [Campo(29, Decimais = 4)]
        public decimal? AliqPisReais { get; set; }

        [Campo(30, Decimais = 2)]
        public decimal? VlPis { get; set; }

        [Campo(31, Digitos = 2)]
        public int? CstCofins { get; set; }

        [Campo(32, Decimais = 2)]
        public decimal? VlBcCofins { get; set; }

        [Campo(33, Decimais = 4)]
        public decimal? AliqCofins { get; set; }

        [Campo(34, Decimais = 3)]
        public decimal? QuantBcCofins { get; set; }

        [Campo(35, Decimais = 4)]
        public decimal? AliqCofinsReais { get; set; }

        [Campo(36, Decimais = 2)]
        public decimal? VlCofins { get; set; }

        [Campo(37)]
        public string CodCta { get; set; }
    }

    public class RegistroC190 : RegistroSped
    {
        public RegistroC190() : base("C190", 12) { }

        [Campo(2, Digitos = 3)]
        public int CstIcms { get; set; }

        [Campo(3, Digitos = 4)]
        public int Cfop { get; set; }

        [Campo(4, Decimais = 2)]
        public decimal? AliqIcms { get; set; }

        [Campo(5, Decimais = 2)]
        public decimal VlOpr { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlBcIcms { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal VlIcms { get; set; }

        [Campo(8, Decimais = 2)]
        public decimal VlBcIcmsSt { get; set; }

        [Campo(9, Decimais = 2)]
        public decimal VlIcmsSt { get; set; }

        [Campo(10, Decimais = 2)]
        public decimal VlRedBc { get; set; }

        [Campo(11, Decimais = 2)]
        public decimal VlIpi { get; set; }

        [Campo(12)]
        public string CodObs { get; set; }
    }

    public class RegistroC800 : RegistroSped
    {
        public RegistroC800() : base("C800", 17) { }

        [Campo(2, Obrigatorio = true)]
        public string CodMod { get; set; }

        [Campo(3, Digitos = 2)]
        public int CodSit { get; set; }

        [Campo(4, Digitos = 6)]
        public int NumCfe { get; set; }

        [Campo(5, Formato = "ddMMyyyy")]
        public DateTime DtDoc { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlCfe { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal? VlPis { get; set; }

        [Campo(8, Decimais = 2)]
        public decimal? VlCofins { get; set; }

        [Campo(9)]
        public string CnpjCpf { get; set; }

        [Campo(10)]
        public string NrSat { get; set; }

        [Campo(11)]
        public string ChvCfe { get; set; }

        [Campo(12, Decimais = 2)]
        public decimal? VlDesc { get; set; }

        [Campo(13, Decimais = 2)]
        public decimal? VlMerc { get; set; }

        [Campo(14, Decimais = 2)]
        public decimal? VlOutDa { get; set; }

        [Campo(15, Decimais = 2)]
        public decimal? VlIcms { get; set; }

        [Campo(16, Decimais = 2)]
        public decimal? VlPisSt { get; set; }

        [Campo(17, Decimais = 2)]
        public decimal? VlCofinsSt { get; set; }
    }

    public class RegistroC850 : RegistroSped
    {
        public RegistroC850() : base("C850", 8) { }

        [Campo(2, Digitos = 3)]
        public int CstIcms { get; set; }

        [Campo(3, Digitos = 4)]
        public int Cfop { get; set; }

        [Campo(4, Decimais = 2)]
        public decimal? AliqIcms { get; set; }

        [Campo(5, Decimais = 2)]
        public decimal VlOpr { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlBcIcms { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal VlIcms { get; set; }

        [Campo(8)]
        public string CodObs { get; set; }
    }

    public class RegistroC990 : RegistroSped
    {
        public RegistroC990() : base("C990", 2) { }

        [Campo(2)]
        public int QtdLinC { get; set; }
    }
}
