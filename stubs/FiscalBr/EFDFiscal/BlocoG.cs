// Stand-in for FiscalBr's EFD ICMS/IPI block G registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoG
{
    public class RegistroG001 : RegistroSped
    {
        public RegistroG001() : base("G001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroG990 : RegistroSped
    {
        public RegistroG990() : base("G990", 2) { }

        [Campo(2)]
        public int QtdLinG { get; set; }
    }
}
