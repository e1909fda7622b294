namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Tax regime of the establishment over a period; the open entry (Conclusao null) is the current one.
    /// </summary>
    public class EstabelecimentoHistorico
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        public byte Regime { get; set; }
        public bool ContribuinteICMS { get; set; }
        public bool ContribuinteIPI { get; set; }
        public bool ContribuinteISS { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
    }
}
