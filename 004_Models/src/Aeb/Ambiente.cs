/*
 * Entity Framework entity mapped to the Aeb.Ambiente table, holding a room's name, print copies
 * and two order timers, and linking it to its establishment and, optionally, a printer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Configuracao;

namespace Models.Aeb
{
    /// <summary>
    /// A room of an establishment, with its printer and the timers of its orders.
    /// </summary>
    [Table("Aeb.Ambiente")]
    public class Ambiente
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string Codigo { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// Nullable, so a room may have no printer; when it has none, Impressora is null.
        /// </summary>
        public int? ImpressoraID { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// A byte, so the copy count ranges from 0 to 255.
        /// </summary>
        public byte NumeroVias { get; set; }
        public short? TemporizadorAlerta { get; set; }
        public short? TemporizadorCritico { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Impressora Impressora { get; set; }

        /// <summary>
        /// The two NotMapped strings are not stored in the table and carry the related records'
        /// GUIDs as text while the object is in memory.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string ImpressoraGuid { get; set; }
    }
}
