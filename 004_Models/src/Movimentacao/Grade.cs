/*
 * Maps the Movimentacao.Grade table and its GradeItem rows to entity classes. Each GradeItem
 * points back to its Grade through GradeID. The parent's NotMapped properties format its dates as
 * text and parse them back with pt-BR, day-first rules.
 */
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Grade")]
    [TrackChanges("Grade", "Movimentacao/Grade")]
    public class Grade
    {
        /// <summary>
        /// The item collection starts empty, so items can be added to a new Grade before anything
        /// is loaded.
        /// </summary>
        public Grade()
        {
            GradeItem = new HashSet<GradeItem>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        public virtual ICollection<GradeItem> GradeItem { get; set; }
        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Both setters parse day first whatever the current culture, so "03/04/2024 10:00:00"
        /// becomes 3 April, and the getters write the same pattern back.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }

        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
    }

    [Table("Movimentacao.GradeItem")]
    public class GradeItem
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int GradeID { get; set; }

        [Required]
        public String Nome { get; set; }

        /// <summary>
        /// Required on a non-nullable byte never fails validation, since the default 0 is still a
        /// value. This applies to Sequencia too.
        /// </summary>
        [Required]
        public Byte Tipo { get; set; }

        /// <summary>
        /// Stored as a byte, so the order value ranges from 0 to 255.
        /// </summary>
        [Required]
        public Byte Sequencia { get; set; }
        public Byte Status { get; set; }

        public virtual Grade Grade { get; set; }
    }
}
