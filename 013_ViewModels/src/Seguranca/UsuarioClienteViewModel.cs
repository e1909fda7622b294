/*
 * Client user data: name, nickname, email, and flags for active status and for being the company's
 * responsible person.
 */
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Seguranca
{
    public class UsuarioClienteViewModel
    {
        public bool ResponsavelEmpresa { get; set; }
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        public string Apelido { get; set; }
        public string Email { get; set; }
    }
}
