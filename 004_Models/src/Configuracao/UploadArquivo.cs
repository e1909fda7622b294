/*
 * Plain data holder with no table attribute and no behavior: int IDArquivo and Tamanho, and string
 * Nome, Tipo and Caminho.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Models.Financeiro;

namespace Models.Configuracao
{
    public class UploadArquivo
    {
        public int IDArquivo { get; set; }
        public string Nome { get; set; }
        public int Tamanho { get; set; }
        public string Tipo { get; set; }
        public string Caminho { get; set; }
    }
}
