namespace ViewModels.Cadastro
{
    /// <summary>
    /// One row of the participant search. The names match the columns the SQL searches select, so
    /// SqlQuery fills them.
    /// </summary>
    public class ParticipanteViewModel
    {
        public long ID { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public byte Tipo { get; set; }
        public bool Cliente { get; set; }
        public bool Fornecedor { get; set; }
        public bool Colaborador { get; set; }
        public bool Transportador { get; set; }
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        public string Municipio { get; set; }
        public string UF { get; set; }
        public string ContatoTelefone { get; set; }
    }
}
