// Stand-in for FiscalBr's EFD ICMS/IPI block 9 registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.Bloco9
{
    public class Registro9001 : RegistroSped
    {
        public Registro9001() : base("9001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class Registro9900 : RegistroSped
    {
        public Registro9900() : base("9900", 3) { }

        [Campo(2, Obrigatorio = true)]
        public string RegBlc { get; set; }

        [Campo(3)]
        public int QtdRegBlc { get; set; }
    }

    public class Registro9990 : RegistroSped
    {
        public Registro9990() : base("9990", 2) { }

        [Campo(2)]
        public int QtdLin9 { get; set; }
    }

    public class Registro9999 : RegistroSped
    {
        public Registro9999() : base("9999", 2) { }

        [Campo(2)]
        public int QtdLin { get; set; }
    }
}
