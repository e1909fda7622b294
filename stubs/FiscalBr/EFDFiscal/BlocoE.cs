// Stand-in for FiscalBr's EFD ICMS/IPI block E registers: the fields this program fills, at their position in the
// layout (a position with no property is written empty) and with their format.
using System;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal.BlocoE
{
    /// <summary>
    /// Each class passes its register code and field count to RegistroSped and tags its properties
    /// with Campo positions. Every amount in RegistroE110 and RegistroE210 is a plain decimal, not
    /// a nullable one, so none of those positions can be left null and an amount that is never set
    /// holds 0.
    /// </summary>
    public class RegistroE001 : RegistroSped
    {
        public RegistroE001() : base("E001", 2) { }

        [Campo(2)]
        public IndMovimento IndMov { get; set; }
    }

    public class RegistroE100 : RegistroSped
    {
        public RegistroE100() : base("E100", 3) { }

        [Campo(2, Formato = "ddMMyyyy")]
        public DateTime DtIni { get; set; }

        [Campo(3, Formato = "ddMMyyyy")]
        public DateTime DtFin { get; set; }
    }

    public class RegistroE110 : RegistroSped
    {
        public RegistroE110() : base("E110", 15) { }

        [Campo(2, Decimais = 2)]
        public decimal VlTotDebitos { get; set; }

        [Campo(3, Decimais = 2)]
        public decimal VlAjDebitos { get; set; }

        [Campo(4, Decimais = 2)]
        public decimal VlTotAjDebitos { get; set; }

        [Campo(5, Decimais = 2)]
        public decimal VlEstornosCred { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlTotCreditos { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal VlAjCreditos { get; set; }

        [Campo(8, Decimais = 2)]
        public decimal VlTotAjCreditos { get; set; }

        [Campo(9, Decimais = 2)]
        public decimal VlEstornosDeb { get; set; }

        [Campo(10, Decimais = 2)]
        public decimal VlSldCredorAnt { get; set; }

        [Campo(11, Decimais = 2)]
        public decimal VlSldApurado { get; set; }

        [Campo(12, Decimais = 2)]
        public decimal VlTotDed { get; set; }

        [Campo(13, Decimais = 2)]
        public decimal VlIcmsRecolher { get; set; }

        [Campo(14, Decimais = 2)]
        public decimal VlSldCredorTransportar { get; set; }

        [Campo(15, Decimais = 2)]
        public decimal DebEsp { get; set; }
    }

    public class RegistroE200 : RegistroSped
    {
        public RegistroE200() : base("E200", 4) { }

        [Campo(2, Obrigatorio = true)]
        public string Uf { get; set; }

        [Campo(3, Formato = "ddMMyyyy")]
        public DateTime DtIni { get; set; }

        [Campo(4, Formato = "ddMMyyyy")]
        public DateTime DtFin { get; set; }
    }

    public class RegistroE210 : RegistroSped
    {
        public RegistroE210() : base("E210", 15) { }

        [Campo(2)]
        public int IndMovSt { get; set; }

        [Campo(3, Decimais = 2)]
        public decimal VlSldCredAntSt { get; set; }

        [Campo(4, Decimais = 2)]
        public decimal VlDevolSt { get; set; }

        [Campo(5, Decimais = 2)]
        public decimal VlRessarcSt { get; set; }

        [Campo(6, Decimais = 2)]
        public decimal VlOutCredSt { get; set; }

        [Campo(7, Decimais = 2)]
        public decimal VlAjCreditosSt { get; set; }

        [Campo(8, Decimais = 2)]
        public decimal VlRetencaoSt { get; set; }

        [Campo(9, Decimais = 2)]
        public decimal VlOutDebSt { get; set; }

        [Campo(10, Decimais = 2)]
        public decimal VlAjDebitosSt { get; set; }

        [Campo(11, Decimais = 2)]
        public decimal VlSldDevAntSt { get; set; }

        [Campo(12, Decimais = 2)]
        public decimal VlDeducoesSt { get; set; }

        [Campo(13, Decimais = 2)]
        public decimal VlIcmsRecolSt { get; set; }

        [Campo(14, Decimais = 2)]
        public decimal VlSldCredStTransportar { get; set; }

        [Campo(15, Decimais = 2)]
        public decimal DebEspSt { get; set; }
    }

    public class RegistroE990 : RegistroSped
    {
        public RegistroE990() : base("E990", 2) { }

        [Campo(2)]
        public int QtdLinE { get; set; }
    }
}
