/*
 * Groups DispositivoId, FrenteCaixaCodigo, Cancelar, CCeID and Chave into one object that is
 * passed as a unit.
 */
namespace ViewModels.Fiscal
{
    public class DFeParametrosConverteViewModel
    {
        public long DispositivoId { get; set; }
        public string FrenteCaixaCodigo { get; set; }
        public bool Cancelar { get; set; }
        public long CCeID { get; set; }
        public string Chave { get; set; }
    }
}
