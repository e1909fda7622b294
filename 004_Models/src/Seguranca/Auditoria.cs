namespace Models.Seguranca
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Audit entry in the company's own database; when audits go to the separate audit database
    /// it is copied into a Models.Auditoria.Auditoria there (EntitiesAuditoriaContext.DePara).
    /// Tipo is an AuditoriaTipo.
    /// </summary>
    [Table("Seguranca.Auditoria")]
    public class Auditoria
    {
        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string UsuarioID { get; set; }
        public string UsuarioNome { get; set; }
        public byte Tipo { get; set; }
        public DateTime Data { get; set; }
        public DateTime Hora { get; set; }
        public string Tela { get; set; }
        public string Entidade { get; set; }
        public string Rota { get; set; }
        public string RegistroID { get; set; }

        [Required]
        public string Descricao { get; set; }
        public long? LogID { get; set; }
        public int? DispositivoID { get; set; }
        public long? CaixaID { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        [ForeignKey("CaixaID")]
        public virtual Models.Movimentacao.Caixa Caixa { get; set; }
        [ForeignKey("DispositivoID")]
        public virtual Models.Configuracao.Dispositivo Dispositivo { get; set; }
    }
}
