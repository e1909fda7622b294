/*
 * Input carrying a company hash and a user's email and password as plain strings.
 */
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Seguranca
{
    public class SincronizaViewModel
    {
        public string empresaHash { get; set; }
        public string usuarioEmail { get; set; }
        public string usuarioSenha { get; set; }
    }
}
