using System.Collections.Generic;

namespace ViewModels.Delphi
{
    /// <summary>
    /// Reply of the remote conversion service as it arrives in JSON: a list of results, each with its fields.
    /// </summary>
    public class RetornoObject
    {
        public List<RetornoObjectResult> result { get; set; }
    }

    public class RetornoObjectResult
    {
        public RetornoObjectFields fields { get; set; }
    }

    public class RetornoObjectFields
    {
        public int FCodigo { get; set; }
        public string FDescricao { get; set; }
        public string FTexto { get; set; }
    }
}
