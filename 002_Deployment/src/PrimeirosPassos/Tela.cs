/*
 * Plain data holder filled by Paginas: number, title, description, view path, help link.
 */
namespace Deployment.PrimeirosPassos
{
    public class Tela
    {
        public byte Numero { get; set; }

        public string Titulo { get; set; }

        public string Descricao { get; set; }

        public string Url { get; set; }

        public string UrlHelp { get; set; }
    }

}
