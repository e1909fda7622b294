namespace Models.Seguranca
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>One session of a user: entry on login, exit (null while open) on logout.</summary>
    [Table("Seguranca.Log")]
    public class Log
    {
        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }
        public DateTime DataEntrada { get; set; }
        public TimeSpan HoraEntrada { get; set; }
        public DateTime? DataSaida { get; set; }
        public TimeSpan? HoraSaida { get; set; }

        [ForeignKey("UsuarioID")]
        public virtual Usuario Usuario { get; set; }
    }
}
