// Stand-in for FiscalBr's EFD ICMS/IPI block D registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoD
{
    public class RegistroD001 : RegistroSped
    {
        public RegistroD001() : base("D001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroD990 : RegistroSped
    {
        public RegistroD990() : base("D990", 2) { }

        [Campo(2)]
        public int QtdLinD { get; set; }
    }
}
