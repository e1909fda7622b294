/*
 * Holds one audit record: who acted (user ID and names), for which company and establishment
 * (GUIDs, ID, names), what was affected (Descricao, Entidade, Rota, Tela, RegistroID) and when
 * (Data, Hora), with a byte Tipo whose readable text TipoNome gets from the AuditoriaTipo enum
 * description.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Enumerador;

namespace Models.Auditoria
{
    using System;

    public class Auditoria
    {
        [Key]
        public long ID { get; set; }
        public string UsuarioID { get; set; }
        public Guid EmpresaGUID { get; set; }
        public Guid EstabelecimentoGUID { get; set; }
        public string EmpresaNome { get; set; }
        public string EstabelecimentoNome { get; set; }
        public long EstabelecimentoID { get; set; }
        [Required]
        public string Descricao { get; set; }
        public string Rota { get; set; }
        public string RegistroID { get; set; }
        public byte Tipo { get; set; }
        [Required]
        public DateTime Data { get; set; }
        public DateTime Hora { get; set; }
        [Required]
        public string Entidade { get; set; }
        public string Tela { get; set; }
        /// <summary>
        /// Nullable, so a record can be stored without any LogID value.
        /// </summary>
        public long? LogID { get; set; }
        public string UsuarioNome { get; set; }
        public string PessoaNome { get; set; }
        /// <summary>
        /// NotMapped keeps this computed text out of the table; it is recomputed on every read,
        /// widening Tipo to int before the description lookup.
        /// </summary>
        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<Enumerador.Seguranca.AuditoriaTipo>.GetDescription((int)Tipo);
            }
        }
    }
}
