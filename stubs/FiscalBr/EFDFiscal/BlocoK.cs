// Stand-in for FiscalBr's EFD ICMS/IPI block K registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoK
{
    public class RegistroK001 : RegistroSped
    {
        public RegistroK001() : base("K001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroK010 : RegistroSped
    {
        public RegistroK010() : base("K010", 2) { }

        [Campo(2)]
        public int IndTpLeiaute { get; set; }
    }

    public class RegistroK100 : RegistroSped
    {
        public RegistroK100() : base("K100", 3) { }

        [Campo(2, Formato = "ddMMyyyy")]
        public DateTime DtIni { get; set; }

        [Campo(3, Formato = "ddMMyyyy")]
        public DateTime DtFin { get; set; }
    }

    public class RegistroK200 : RegistroSped
    {
        public RegistroK200() : base("K200", 6) { }

        [Campo(2, Formato = "ddMMyyyy")]
        public DateTime DtEst { get; set; }

        [Campo(3, Obrigatorio = true)]
        public string CodItem { get; set; }

        [Campo(4, Decimais = 3)]
        public decimal Qtd { get; set; }

        [Campo(5)]
        public int IndEst { get; set; }
    }

    public class RegistroK990 : RegistroSped
    {
        public RegistroK990() : base("K990", 2) { }

        [Campo(2)]
        public int QtdLinK { get; set; }
    }
}
