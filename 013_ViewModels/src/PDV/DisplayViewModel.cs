/*
 * A message object for a display, built through one of five constructors that each fill a
 * different subset of id, type, title, message, user, payload and total. Fields a constructor does
 * not take stay null or zero.
 */
using Newtonsoft.Json;

namespace ViewModels.PDV
{
    public class DisplayViewModel
    {
        public DisplayViewModel(string id, byte tipo)
        {
            this.Id = id;
            this.Tipo = tipo;
        }
        public DisplayViewModel(string id, byte tipo, string mensagem)
        {
            this.Id = id;
            this.Tipo = tipo;
            this.Mensagem = mensagem;
        }
        public DisplayViewModel(string id, byte tipo, string titulo, string mensagem)
        {
            this.Id = id;
            this.Tipo = tipo;
            this.Titulo = titulo;
            this.Mensagem = mensagem;
        }
        public DisplayViewModel(string usuario, string id, byte tipo, object retorno, decimal total)
        {
            this.Usuario = usuario;
            this.Id = id;
            this.Tipo = tipo;
            this.Retorno = retorno;
            this.Total = total;
        }
        public DisplayViewModel(string usuario, string id, byte tipo, object retorno, string mensagem, decimal total)
        {
            this.Usuario = usuario;
            this.Id = id;
            this.Tipo = tipo;
            this.Retorno = retorno;
            this.Mensagem = mensagem;
            this.Total = total;
        }
        public string Usuario { get; set; }
        public string Id { get; set; }
        public byte Tipo { get; set; }
        public object Retorno { get; set; }
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
        /// <summary>
        /// Newtonsoft.Json leaves the raw decimal out of serialized output, so JSON consumers
        /// receive only TotalFormatado. That is the total in the current culture's "N" format, for
        /// example 1234.5 as 1,234.50 under en-US.
        /// </summary>
        [JsonIgnore]
        public decimal Total { get; set; }
        public string TotalFormatado
        {
            get
            {
                return this.Total.ToString("N");
            }
        }
    }
}
