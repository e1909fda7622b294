namespace ViewModels.Delphi
{
    /// <summary>
    /// Code, description and text read from the conversion service's reply.
    /// </summary>
    public class ObjetoRetorno
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public string Texto { get; set; }
    }

    /// <summary>
    /// Body sent to the conversion service: the document's XML in Parametro.
    /// </summary>
    public class ObjetoCFe
    {
        public string Parametro { get; set; }
    }
}
