/*
 * Two password-change input shapes, each with the current password and a new one entered twice;
 * the second also carries a person id. Nothing here compares the entries.
 */
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Seguranca
{
    public class PortalUsuarioViewModel
    {
        public string Senha { get; set; }
        public string SenhaNova { get; set; }
        public string SenhaNovaNovamente { get; set; }
    }

    public class SenhaViewModel
    {
        public long PessoaID { get; set; }

        public string SenhaAtual { get; set; }

        public string NovaSenha { get; set; }

        public string RepetirSenha { get; set; }
    }
}
