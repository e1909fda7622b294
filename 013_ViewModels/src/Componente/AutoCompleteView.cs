/*
 * Pairs a long Id with a Name string for lookup lists.
 */
namespace ViewModels.Componente {
    public class AutoCompleteView {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
