using System;

namespace ViewModels.Bi
{
    /// <summary>A ready-made dashboard template offered to the user (DashboardRepository.GetModelos).</summary>
    public class ModeloBiViewModel
    {
        public Guid GUID { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public byte Tipo { get; set; }
        public byte ModuloID { get; set; }
    }
}
