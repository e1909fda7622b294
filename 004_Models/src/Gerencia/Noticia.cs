/*
 * Entity for table Gerencia.Noticia: a titled news item per company, with a description, a link
 * and an active flag that is shown as yes or no text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Noticia")]
    public class Noticia
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public bool Ativo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Link { get; set; }

        #region Não mapeados
        /// <summary>
        /// Returns "Não" when Ativo is false and "Sim" otherwise. It is not a column.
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
