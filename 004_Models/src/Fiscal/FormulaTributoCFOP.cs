/*
 * Entity Framework mapping of the link table Fiscal.FormulaTributoCFOP, joining one FormulaTributo
 * to one CFOP through their keys. The Principal flag marks the chosen link, and
 * FormulaTributo.Validate requires exactly one such flag when its TipoTributo is 1.
 */
using Models.Sped;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    /// <summary>
    /// Summary description for FormulaTributoCFOP
    /// </summary>
    [Table("Fiscal.FormulaTributoCFOP")]
    public class FormulaTributoCFOP
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [SkipTracking(false)]
        public int FormulaTributoID { get; set; }

        [SkipTracking(false)]
        public int CFOPID { get; set; }
        public bool Principal { get; set; }

        public virtual FormulaTributo FormulaTributo { get; set; }
        public virtual CFOP CFOP { get; set; }
    }
}
