/*
 * Maps an asset environment of a company with an optional establishment. Through
 * PatrimonioAmbienteID it can point to another environment, so environments form a parent chain.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Patrimonio
{
    [Table("Patrimonio.PatrimonioAmbiente")]
    public class PatrimonioAmbiente
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Display(Name = "Estabelecimento")]
        public long? EstabelecimentoID { get; set; }

        public int? PatrimonioAmbienteID { get; set; }

        [Required]
        public bool Ativo { get; set; }

        [Required]
        public string Nome { get; set; }


        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// ForeignKey ties this navigation to PatrimonioAmbienteID on the same table; a null id
        /// leaves it empty, making that environment a root.
        /// </summary>
        [ForeignKey("PatrimonioAmbienteID")]
        public virtual PatrimonioAmbiente PatrimonioAmbienteOrigem { get; set; }

    }
}
