namespace Models.Seguranca
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>A module of the system (Enumerador Modulo), as listed in the menus.</summary>
    [Table("Seguranca.Modulo")]
    public class Modulo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Cor { get; set; }
        public string Icone { get; set; }
        public short Ordem { get; set; }
    }
}
