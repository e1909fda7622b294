// Stand-in for Boleto2Net's parties and code lists: the payee and its bank account, the payer, and the enums this program sets.
namespace Boleto2Net
{
    public enum TipoArquivo { CNAB240, CNAB400 }

    /// <summary>
    /// TipoCarteira and TipoEspecieDocumento hold only the members shown. Boleto2Net's enums of
    /// these names list more wallets and document species.
    /// </summary>
    public enum TipoCarteira { CarteiraCobrancaSimples }

    public enum TipoFormaCadastramento { ComRegistro, SemRegistro }

    public enum TipoImpressaoBoleto { Banco, Empresa }

    public enum TipoEspecieDocumento { DM, DS, NP, RC, OU }

    public class ContaBancaria
    {
        public string Agencia { get; set; }
        public string DigitoAgencia { get; set; }
        public string Conta { get; set; }
        public string DigitoConta { get; set; }
        public string CarteiraPadrao { get; set; }
        public string VariacaoCarteiraPadrao { get; set; }
        public TipoCarteira TipoCarteiraPadrao { get; set; }
        public TipoFormaCadastramento TipoFormaCadastramento { get; set; }
        public TipoImpressaoBoleto TipoImpressaoBoleto { get; set; }
    }

    public class Cedente
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string CodigoFormatado { get; set; }
        public ContaBancaria ContaBancaria { get; set; }
    }

    public class Endereco
    {
        public string LogradouroEndereco { get; set; }
        public string LogradouroNumero { get; set; }
        public string LogradouroComplemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
    }

    public class Sacado
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public Endereco Endereco { get; set; }
    }
}
