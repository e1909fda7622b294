// Stand-in for FiscalBr's EFD ICMS/IPI block 1 registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.Bloco1
{
    public class Registro1001 : RegistroSped
    {
        public Registro1001() : base("1001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class Registro1010 : RegistroSped
    {
        public Registro1010() : base("1010", 14) { }

        [Campo(2)]
        public SimOuNao IndExp { get; set; }

        [Campo(3)]
        public SimOuNao IndCcrf { get; set; }

        [Campo(4)]
        public SimOuNao IndComb { get; set; }

        [Campo(5)]
        public SimOuNao IndUsina { get; set; }

        [Campo(6)]
        public SimOuNao IndVa { get; set; }

        [Campo(7)]
        public SimOuNao IndEe { get; set; }

        [Campo(8)]
        public SimOuNao IndCart { get; set; }

        [Campo(9)]
        public SimOuNao IndForm { get; set; }

        [Campo(10)]
        public SimOuNao IndAer { get; set; }

        [Campo(11)]
        public SimOuNao IndGiaf1 { get; set; }

        [Campo(12)]
        public SimOuNao IndGiaf3 { get; set; }

        [Campo(13)]
        public SimOuNao IndGiaf4 { get; set; }

        [Campo(14)]
        public SimOuNao IndRestRessarcComplIcms { get; set; }
    }

    public class Registro1601 : RegistroSped
    {
        public Registro1601() : base("1601", 6) { }

        [Campo(2)]
        public string CodPartIp { get; set; }

        [Campo(3)]
        public string CodPartIt { get; set; }

        [Campo(4, Decimais = 2)]
        public decimal TotVs { get; set; }

        [Campo(5, Decimais = 2)]
        public decimal TotIss { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal TotOutros { get; set; }
    }

    public class Registro1990 : RegistroSped
    {
        public Registro1990() : base("1990", 2) { }

        [Campo(2)]
        public int QtdLin1 { get; set; }
    }
}
