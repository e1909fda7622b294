namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// An administrator id (as the card-reconciliation service knows it) that a person marked as
    /// Administradora answers for.
    /// </summary>
    public class PessoaAdministradora
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public int Administradora { get; set; }

        public virtual Pessoa Pessoa { get; set; }
    }
}
