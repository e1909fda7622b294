/*
 * Plain authorization shapes: one links a group, key, boolean permission and authorizable id; the
 * other carries just a key.
 */
namespace ViewModels.Seguranca
{
    public class AutorizacaoViewModel
    {
        public int id { get; set; }
        public string GrupoId { get; set; }
        public string AutorizacaoChave { get; set; }
        public bool Permissao { get; set; }
        public int AutorizavelId { get; set; }
    }

    public class AutorizacaoPermissaoViewModel
    {
        public string AutorizavelChave { get; set; }
    }
}
