// Stand-in for FiscalBr's register base and field attribute: each register knows its code (the REG field that
// opens its line) and how many fields its layout has; each property says its position and format.
using System;

namespace FiscalBr.Common.Sped
{
    public abstract class RegistroSped
    {
        protected RegistroSped(string reg, int quantidadeCampos)
        {
            Reg = reg;
            QuantidadeCampos = quantidadeCampos;
        }

        public string Reg { get; private set; }

        public int QuantidadeCampos { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CampoAttribute : Attribute
    {
        public CampoAttribute(int ordem) { Ordem = ordem; }

        /// <summary>Position of the field in the line; REG is 1.</summary>
        public int Ordem { get; private set; }

        /// <summary>Decimal places of a numeric field (written with a comma).</summary>
        public int Decimais { get; set; }

        /// <summary>Width of a numeric code written with leading zeros (CST, CFOP, COD_VER).</summary>
        public int Digitos { get; set; }

        /// <summary>Date format of a date field.</summary>
        public string Formato { get; set; }

        public bool Obrigatorio { get; set; }
    }
}
