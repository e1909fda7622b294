/*
 * Team entity and its membership join. An Equipe belongs to one Empresa and lists EquipePessoa
 * rows, each tying one Pessoa to the team by EquipeID and PessoaID with a Principal flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models.dbo
{
    public class Equipe
    {
        /// <summary>
        /// Starts with an empty list, so members can be added to a new team right away without a
        /// null check.
        /// </summary>
        public Equipe() {
            EquipePessoa = new List<EquipePessoa>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual ICollection<EquipePessoa> EquipePessoa { get; set; }
    }

    public class EquipePessoa
    {
        /// <summary>
        /// The blank line does not detach the attribute, so Key still marks ID as the primary key.
        /// </summary>
        [Key]

        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long EquipeID { get; set; }
        public long PessoaID { get; set; }
        public bool Principal { get; set; }
        public virtual Equipe Equipe { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string PessoaGuid { get; set; }
    }
}
