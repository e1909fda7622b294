/*
 * Entity for table Gerencia.Banner: a named, ordered link per company with an active flag, plus a
 * yes/no label for display.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Banner")]
    public class Banner
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// As a byte, Ordem ranges from 0 to 255.
        /// </summary>
        public byte Ordem { get; set; }
        public string Link { get; set; }

        #region Não mapeados
        /// <summary>
        /// Maps Ativo to "Sim" or "Não" for display. It is computed on read and not stored.
        /// </summary>
        [NotMapped]
        public string AtivoFormatado
        {
            get
            {
                if (!Ativo)
                {
                    return "Não";
                }
                return "Sim";
            }
        }
        #endregion
    }
}
