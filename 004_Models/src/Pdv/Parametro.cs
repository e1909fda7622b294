/*
 * Entity for the Pdv.Parametro table. It holds start-up flags, hash and user strings, and a
 * schedule made of a Horario code, a minute count and 144 slot flags. It also holds two Int16
 * quantities, monitoring options, a nullable Iniciado and an optional link to a FrenteCaixa. The
 * class has no logic of its own: every member is a stored column or the FrenteCaixa navigation.
 * Its key is a byte, so the table can hold at most 256 distinct IDs.
 */
using Models.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Pdv
{
    [Table("Pdv.Parametro")]
    public class Parametro
    {
        /// <summary>
        /// The database assigns this key on insert, so a value set on a new object is not the one
        /// stored. As a byte it only ranges from 0 to 255.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public byte ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// IniciarComWindows and IniciarAoAbrir are two independent flags, and nothing here makes
        /// one depend on the other.
        /// </summary>
        public bool IniciarComWindows { get; set; }
        public bool IniciarAoAbrir { get; set; }
        /// <summary>
        /// EmpresaHash, EstabelecimentoHash and EnderecoHash are plain strings that this class
        /// neither computes nor checks.
        /// </summary>
        public string EmpresaHash { get; set; }
        public string EstabelecimentoHash { get; set; }
        public string EnderecoHash { get; set; }
        public string UsuarioEmail { get; set; }
        public string UsuarioSenha { get; set; }
        /// <summary>
        /// Horario is a byte code and HorarioMinutos a separate int. This class does not tie either
        /// of them to the slot flags below or check that they agree.
        /// </summary>
        public byte Horario { get; set; }
        public int HorarioMinutos { get; set; }
        /// <summary>
        /// This starts 144 boolean flags, Horario0000 through Horario2350: the first two digits run
        /// from 00 to 23 and the last two step 00, 10, 20, 30, 40, 50. Each flag is its own column,
        /// so code that picks a flag from a time must build or switch on the property name. Adding
        /// a slot means changing both this class and the table.
        /// </summary>
        public bool Horario0000 { get; set; }
        public bool Horario0010 { get; set; }
        public bool Horario0020 { get; set; }
        public bool Horario0030 { get; set; }
        public bool Horario0040 { get; set; }
        public bool Horario0050 { get; set; }
        public bool Horario0100 { get; set; }
        public bool Horario0110 { get; set; }
        public bool Horario0120 { get; set; }
        public bool Horario0130 { get; set; }
        public bool Horario0140 { get; set; }
        public bool Horario0150 { get; set; }
        public bool Horario0200 { get; set; }
        public bool Horario0210 { get; set; }
        public bool Horario0220 { get; set; }
        public bool Horario0230 { get; set; }
        public bool Horario0240 { get; set; }
        public bool Horario0250 { get; set; }
        public bool Horario0300 { get; set; }
        public bool Horario0310 { get; set; }
        public bool Horario0320 { get; set; }
        public bool Horario0330 { get; set; }
        public bool Horario0340 { get; set; }
        public bool Horario0350 { get; set; }
        public bool Horario0400 { get; set; }
        public bool Horario0410 { get; set; }
        public bool Horario0420 { get; set; }
        public bool Horario0430 { get; set; }
        public bool Horario0440 { get; set; }
        public bool Horario0450 { get; set; }
        public bool Horario0500 { get; set; }
        public bool Horario0510 { get; set; }
        public bool Horario0520 { get; set; }
        public bool Horario0530 { get; set; }
        public bool Horario0540 { get; set; }
        public bool Horario0550 { get; set; }
        public bool Horario0600 { get; set; }
        public bool Horario0610 { get; set; }
        public bool Horario0620 { get; set; }
        public bool Horario0630 { get; set; }
        public bool Horario0640 { get; set; }
        public bool Horario0650 { get; set; }
        public bool Horario0700 { get; set; }
        public bool Horario0710 { get; set; }
        public bool Horario0720 { get; set; }
        public bool Horario0730 { get; set; }
        public bool Horario0740 { get; set; }
        public bool Horario0750 { get; set; }
        public bool Horario0800 { get; set; }
        public bool Horario0810 { get; set; }
        public bool Horario0820 { get; set; }
        public bool Horario0830 { get; set; }
        public bool Horario0840 { get; set; }
        public bool Horario0850 { get; set; }
        public bool Horario0900 { get; set; }
        public bool Horario0910 { get; set; }
        public bool Horario0920 { get; set; }
        public bool Horario0930 { get; set; }
        public bool Horario0940 { get; set; }
        public bool Horario0950 { get; set; }
        public bool Horario1000 { get; set; }
        public bool Horario1010 { get; set; }
        public bool Horario1020 { get; set; }
        public bool Horario1030 { get; set; }
        public bool Horario1040 { get; set; }
        public bool Horario1050 { get; set; }
        public bool Horario1100 { get; set; }
        public bool Horario1110 { get; set; }
        public bool Horario1120 { get; set; }
        public bool Horario1130 { get; set; }
        public bool Horario1140 { get; set; }
        public bool Horario1150 { get; set; }
        public bool Horario1200 { get; set; }
        public bool Horario1210 { get; set; }
        public bool Horario1220 { get; set; }
        public bool Horario1230 { get; set; }
        public bool Horario1240 { get; set; }
        public bool Horario1250 { get; set; }
        public bool Horario1300 { get; set; }
        public bool Horario1310 { get; set; }
        public bool Horario1320 { get; set; }
        public bool Horario1330 { get; set; }
        public bool Horario1340 { get; set; }
        public bool Horario1350 { get; set; }
        public bool Horario1400 { get; set; }
        public bool Horario1410 { get; set; }
        public bool Horario1420 { get; set; }
        public bool Horario1430 { get; set; }
        public bool Horario1440 { get; set; }
        public bool Horario1450 { get; set; }
        public bool Horario1500 { get; set; }
        public bool Horario1510 { get; set; }
        public bool Horario1520 { get; set; }
        public bool Horario1530 { get; set; }
        public bool Horario1540 { get; set; }
        public bool Horario1550 { get; set; }
        public bool Horario1600 { get; set; }
        public bool Horario1610 { get; set; }
        public bool Horario1620 { get; set; }
        public bool Horario1630 { get; set; }
        public bool Horario1640 { get; set; }
        public bool Horario1650 { get; set; }
        public bool Horario1700 { get; set; }
        public bool Horario1710 { get; set; }
        public bool Horario1720 { get; set; }
        public bool Horario1730 { get; set; }
        public bool Horario1740 { get; set; }
        public bool Horario1750 { get; set; }
        public bool Horario1800 { get; set; }
        public bool Horario1810 { get; set; }
        public bool Horario1820 { get; set; }
        public bool Horario1830 { get; set; }
        public bool Horario1840 { get; set; }
        public bool Horario1850 { get; set; }
        public bool Horario1900 { get; set; }
        public bool Horario1910 { get; set; }
        public bool Horario1920 { get; set; }
        public bool Horario1930 { get; set; }
        public bool Horario1940 { get; set; }
        public bool Horario1950 { get; set; }
        public bool Horario2000 { get; set; }
        public bool Horario2010 { get; set; }
        public bool Horario2020 { get; set; }
        public bool Horario2030 { get; set; }
        public bool Horario2040 { get; set; }
        public bool Horario2050 { get; set; }
        public bool Horario2100 { get; set; }
        public bool Horario2110 { get; set; }
        public bool Horario2120 { get; set; }
        public bool Horario2130 { get; set; }
        public bool Horario2140 { get; set; }
        public bool Horario2150 { get; set; }
        public bool Horario2200 { get; set; }
        public bool Horario2210 { get; set; }
        public bool Horario2220 { get; set; }
        public bool Horario2230 { get; set; }
        public bool Horario2240 { get; set; }
        public bool Horario2250 { get; set; }
        public bool Horario2300 { get; set; }
        public bool Horario2310 { get; set; }
        public bool Horario2320 { get; set; }
        public bool Horario2330 { get; set; }
        public bool Horario2340 { get; set; }
        public bool Horario2350 { get; set; }
        /// <summary>
        /// These two quantities are Int16, so each tops out at 32767. A wider value must be checked
        /// before it is assigned.
        /// </summary>
        public Int16 ParticipanteQuantidade { get; set; }
        public Int16 ProdutoQuantidade { get; set; }
        /// <summary>
        /// The ID is nullable, so the FrenteCaixa link is optional. By name convention it is the
        /// foreign key for the FrenteCaixa navigation at the end.
        /// </summary>
        public int? FrenteCaixaID { get; set; }
        /// <summary>
        /// Monitoramento, MonitoramentoHash and MonitoramentoXML are separate columns. The class
        /// does not require a hash when the flag is set.
        /// </summary>
        public bool Monitoramento { get; set; }
        public string MonitoramentoHash { get; set; }
        public bool MonitoramentoXML { get; set; }
        /// <summary>
        /// The value is nullable, so readers must treat null as a third state besides true and
        /// false. For example, Iniciado == true is false for null.
        /// </summary>
        public bool? Iniciado { get; set; }
        public virtual FrenteCaixa FrenteCaixa { get; set; }
    }
}
