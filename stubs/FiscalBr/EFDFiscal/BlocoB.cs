// Stand-in for FiscalBr's EFD ICMS/IPI block B registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoB
{
    public class RegistroB001 : RegistroSped
    {
        public RegistroB001() : base("B001", 2) { }

        [Campo(2)]
        public IndMovimento IndDad { get; set; }
    }

    public class RegistroB990 : RegistroSped
    {
        public RegistroB990() : base("B990", 2) { }

        [Campo(2)]
        public int QtdLinB { get; set; }
    }
}
