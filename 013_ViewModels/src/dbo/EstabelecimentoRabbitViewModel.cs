namespace ViewModels.dbo
{
    /// <summary>
    /// Estabelecimento Rabbit
    /// </summary>
    public class EstabelecimentoRabbitViewModel
    {
        /// <summary>
        /// Estabelecimento Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Nome
        /// </summary>
        public string Nome { get; set; }
        /// <summary>
        /// Flat de Rabbit
        /// </summary>
        public bool Rabbit { get; set; }
    }
}
