/*
 * Plain data holders with no logic: one keeps untyped values for a named field, the other holds a
 * record flattened into string properties.
 */
namespace ViewModels
{
    public class DetalhesViewModel
    {
        public string campo { get; set; }
        /// <summary>
        /// Typed as object, so any value, including null, fits here and consumers must cast or
        /// format it themselves.
        /// </summary>
        public object anterior { get; set; }
        public object atual { get; set; }
        public object detalhe { get; set; }
    
    }
    public class AuditoriaViewModel
    {
        /// <summary>
        /// The only non-string property of this class.
        /// </summary>
        public long ID { get; set; }
        public string DataHora { get; set; }
        public string Estabelecimento { get; set; }
        public string Rota { get; set; }
        public string Tipo { get; set; }
        public string Tela { get; set; }


        public string Usuario { get; set; }
        public string Campo { get; set; }
        public string Anterior { get; set; }
        public string Atual { get; set; }        
    }
}
