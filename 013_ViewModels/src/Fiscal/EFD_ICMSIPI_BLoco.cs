/*
 * Holds line counts per register for the blocks of an EFD ICMS/IPI file, one class per block
 * letter and one int property per register code. The counters are plain settable ints that start
 * at zero. Nothing here increments them or checks one total against another.
 */
namespace ViewModels.Fiscal
{
    /// <summary>
    /// The letter in the class name matches the register prefix of its properties, e.g. this class
    /// holds the qdeRegistroC counters; keep that match when adding a register.
    /// </summary>
    public class EFD_ICMSIPI_BLocoC
    {
        public int qdeRegistroC001 { get; set; }
        public int qdeRegistroC100 { get; set; }
        public int qdeRegistroC170 { get; set; }
        public int qdeRegistroC190 { get; set; }
        public int qdeRegistroC800 { get; set; }
        public int qdeRegistroC850 { get; set; }
        public int qdeRegistroC990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoD
    {
        public int qdeRegistroD001 { get; set; }
        public int qdeRegistroD990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoE
    {
        public int qdeRegistroE001 { get; set; }
        public int qdeRegistroE100 { get; set; }
        public int qdeRegistroE110 { get; set; }
        public int qdeRegistroE200 { get; set; }
        public int qdeRegistroE210 { get; set; }
        public int qdeRegistroE990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoG
    {
        public int qdeRegistroG001 { get; set; }
        public int qdeRegistroG990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoH
    {
        public int qdeRegistroH001 { get; set; }
        public int qdeRegistroH005 { get; set; }
        public int qdeRegistroH010 { get; set; }
        public int qdeRegistroH990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoK
    {
        public int qdeRegistroK001 { get; set; }
        public int qdeRegistroK010 { get; set; }
        public int qdeRegistroK100 { get; set; }
        public int qdeRegistroK200 { get; set; }
        public int qdeRegistroK990 { get; set; }
    }

    /// <summary>
    /// Block 9 is the only block whose register codes are all digits, so its property names carry
    /// no letter.
    /// </summary>
    public class EFD_ICMSIPI_BLoco9
    {
        public int qdeRegistro9001 { get; set; }
        public int qdeRegistro9900 { get; set; }
        public int qdeRegistro9990 { get; set; }
        public int qdeRegistro9999 { get; set; }
    }
}
