/*
 * Entity mapped to Gerencia.AssinaturaUsuario. GetNomeBanco and GetPorEmail match on UsuarioEmail,
 * and GetNomeBanco looks up AssinaturaID as EmpresaCentral.ID.
 */
namespace Models.Central
{
	using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Gerencia.AssinaturaUsuario")]
    public partial class UsuarioCentral
    {
        [Key]
        public long ID { get; set; }
        public long AssinaturaID { get; set; }
        public string UsuarioEmail { get; set; }
    }
}
