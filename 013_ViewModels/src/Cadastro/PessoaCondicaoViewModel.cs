namespace ViewModels.Cadastro
{
    /// <summary>
    /// Filters of the participant search, read by the SQL and the indexed searches. TipoParticipante
    /// picks one role: 1 client, 2 supplier, 3 carrier, 4 accountant; any other value, none.
    /// </summary>
    public class PessoaCondicaoViewModel
    {
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public bool Ativo { get; set; }
        public bool TodosAtivosInativos { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public byte TipoParticipante { get; set; }
        public bool Cliente { get; set; }
        public bool Fornecedor { get; set; }
        public bool Transportador { get; set; }
        public bool Contador { get; set; }
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public string Logradouro { get; set; }
        public string Cep { get; set; }
        public string Municipio { get; set; }
        public string ContatoTelefone { get; set; }
        public string ContatoTelefoneNormal { get; set; }
    }
}
