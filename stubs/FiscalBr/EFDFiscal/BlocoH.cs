// Stand-in for FiscalBr's EFD ICMS/IPI block H registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoH
{
    /// <summary>
    /// RegistroH010 declares 11 positions but its properties stop at position 10, so position 11
    /// has no property and goes out empty.
    /// </summary>
    public class RegistroH001 : RegistroSped
    {
        public RegistroH001() : base("H001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroH005 : RegistroSped
    {
        public RegistroH005() : base("H005", 4) { }

        [Campo(2, Formato = "ddMMyyyy")]
        public DateTime DtInv { get; set; }

        [Campo(3, Decimais = 2)]
        public decimal VlInv { get; set; }

        [Campo(4, Digitos = 2)]
        public int MotInv { get; set; }
    }

    public class RegistroH010 : RegistroSped
    {
        public RegistroH010() : base("H010", 11) { }

        [Campo(2, Obrigatorio = true)]
        public string CodItem { get; set; }

        [Campo(3, Obrigatorio = true)]
        public string Unid { get; set; }

        [Campo(4, Decimais = 3)]
        public decimal Qtd { get; set; }

        [Campo(5, Decimais = 6)]
        public decimal VlUnit { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlItem { get; set; }

        [Campo(7)]
        public int IndProp { get; set; }

        [Campo(8, Obrigatorio = true)]
        public string CodPart { get; set; }

        [Campo(9)]
        public string TxtCompl { get; set; }

        [Campo(10)]
        public string CodCta { get; set; }
    }

    public class RegistroH990 : RegistroSped
    {
        public RegistroH990() : base("H990", 2) { }

        [Campo(2)]
        public int QtdLinH { get; set; }
    }
}
