using System;

namespace ViewModels.Delivery
{
    /// <summary>
    /// Category data carrier: numeric ID, GUID, image and name.
    /// </summary>
    public class ConfiguracaoDeliveryCategoriaViewModel
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Imagem { get; set; }
        public string Nome { get; set; }
    }
}
