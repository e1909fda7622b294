/*
 * Response shape whose property names match lowercase and snake_case keys by name; error is a
 * boolean while success and error_msg are strings.
 */
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Seguranca
{
    public class UsuarioApiViewModel
    {
        public bool error { get; set; }
        public string uid { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string tag { get; set; }
        public string success { get; set; }
        public string error_msg { get; set; }
    }
}
