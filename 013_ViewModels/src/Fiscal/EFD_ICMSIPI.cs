/*
 * Shapes data for an EFD ICMS/IPI file. EFD_ICMSIPI and EFD_ICMSIPI_Bloco1 serve only as
 * containers for nested types: block K holds a list of ProdutoViewModel items, and record 1601
 * holds two participant codes with three totals. EFD_ICMSIPI_Qde gathers per-block record counters
 * and creates one object for every block in its constructor. EFD_ICMSIPI_Bloco1 and
 * EFD_ICMSIPI_BLoco1 differ only in the case of one letter, but they are separate types.
 */
using System.Collections.Generic;
using ViewModels.Movimentacao;

namespace ViewModels.Fiscal
{
    public class EFD_ICMSIPI
    {
        public EFD_ICMSIPI() { }

        /// <summary>
        /// Because it is nested, outside code names it EFD_ICMSIPI.EFD_ICMSIPI_BlocoK. It is a
        /// different type from the EFD_ICMSIPI_BLocoK that EFD_ICMSIPI_Qde uses. Its constructor
        /// creates Itens empty.
        /// </summary>
        public class EFD_ICMSIPI_BlocoK
        {
            public EFD_ICMSIPI_BlocoK()
            {
                Itens = new List<ProdutoViewModel>();
            }
            public List<ProdutoViewModel> Itens { get; set; }
        }
    }

    public class EFD_ICMSIPI_Bloco1
    {
        public EFD_ICMSIPI_Bloco1() { }

        /// <summary>
        /// Referenced as EFD_ICMSIPI_Bloco1.EFD_ICMSIPI_Bloco1_1601. It holds amounts and codes,
        /// whereas the top-level EFD_ICMSIPI_BLoco1 holds only counts.
        /// </summary>
        public class EFD_ICMSIPI_Bloco1_1601
        {
            public string COD_PART_IP { get; set; }
            public string COD_PART_IT { get; set; }
            public decimal TOT_VS { get; set; }
            public decimal TOT_ISS { get; set; }
            public decimal TOT_OUTROS { get; set; }
        }
    }

    #region Qde Registros
    public class EFD_ICMSIPI_Qde
    {
        /// <summary>
        /// Every block object is created up front, so callers can go straight to a counter such as
        /// EFD_ICMSIPI_BLoco0.qdeRegistro0150. A setter can still replace a block with null
        /// afterwards.
        /// </summary>
        public EFD_ICMSIPI_Qde()
        {
            EFD_ICMSIPI_BLoco0 = new EFD_ICMSIPI_BLoco0();
            EFD_ICMSIPI_BLocoB = new EFD_ICMSIPI_BLocoB();
            EFD_ICMSIPI_BLoco1 = new EFD_ICMSIPI_BLoco1();
            EFD_ICMSIPI_BLocoC = new EFD_ICMSIPI_BLocoC();
            EFD_ICMSIPI_BLocoD = new EFD_ICMSIPI_BLocoD();
            EFD_ICMSIPI_BLocoE = new EFD_ICMSIPI_BLocoE();
            EFD_ICMSIPI_BLocoG = new EFD_ICMSIPI_BLocoG();
            EFD_ICMSIPI_BLocoH = new EFD_ICMSIPI_BLocoH();
            EFD_ICMSIPI_BLocoK = new EFD_ICMSIPI_BLocoK();
            EFD_ICMSIPI_BLoco9 = new EFD_ICMSIPI_BLoco9();
        }

        public EFD_ICMSIPI_BLoco0 EFD_ICMSIPI_BLoco0 { get; set; }
        public EFD_ICMSIPI_BLocoB EFD_ICMSIPI_BLocoB { get; set; }
        public EFD_ICMSIPI_BLoco1 EFD_ICMSIPI_BLoco1 { get; set; }
        public EFD_ICMSIPI_BLocoC EFD_ICMSIPI_BLocoC { get; set; }
        public EFD_ICMSIPI_BLocoD EFD_ICMSIPI_BLocoD { get; set; }
        public EFD_ICMSIPI_BLocoE EFD_ICMSIPI_BLocoE { get; set; }
        public EFD_ICMSIPI_BLocoG EFD_ICMSIPI_BLocoG { get; set; }
        public EFD_ICMSIPI_BLocoH EFD_ICMSIPI_BLocoH { get; set; }
        public EFD_ICMSIPI_BLocoK EFD_ICMSIPI_BLocoK { get; set; }
        public EFD_ICMSIPI_BLoco9 EFD_ICMSIPI_BLoco9 { get; set; }
    }

    /// <summary>
    /// One int counter per block 0 register, each starting at zero.
    /// </summary>
    public class EFD_ICMSIPI_BLoco0
    {
        public int qdeRegistro0000 { get; set; }
        public int qdeRegistro0001 { get; set; }
        public int qdeRegistro0005 { get; set; }
        public int qdeRegistro0100 { get; set; }
        public int qdeRegistro0150 { get; set; }
        public int qdeRegistro0190 { get; set; }
        public int qdeRegistro0200 { get; set; }
        public int qdeRegistro0220 { get; set; }
        public int qdeRegistro0450 { get; set; }
        public int qdeRegistro0990 { get; set; }
    }

    public class EFD_ICMSIPI_BLocoB
    {
        public int qdeRegistroB001 { get; set; }
        public int qdeRegistroB990 { get; set; }
    }

    /// <summary>
    /// Counters only. The 1601 values themselves live in
    /// EFD_ICMSIPI_Bloco1.EFD_ICMSIPI_Bloco1_1601.
    /// </summary>
    public class EFD_ICMSIPI_BLoco1
    {
        public int qdeRegistro1001 { get; set; }
        public int qdeRegistro1010 { get; set; }
        public int qdeRegistro1601 { get; set; }
        public int qdeRegistro1990 { get; set; }
    }
    #endregion
}
