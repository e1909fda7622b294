// Stand-in for the Cobranca billing-service client: the credentials, the operator and action codes, and the
// listing of charges. The billing service itself is not rebuilt: the listing answers that the service is not
// reachable from this build, with no charges.
using System;
using System.Collections.Generic;

namespace Cobranca.Enum
{
    public enum Tipo { Gerar, Consultar, Baixar, Cancelar }

    public enum Operadora { Asaas }
}

namespace Cobranca.Domain
{
    public class Credenciais
    {
        public Cobranca.Enum.Tipo tipo { get; set; }
        public Cobranca.Enum.Operadora operadora { get; set; }
        public string chave { get; set; }
    }

    /// <summary>One charge as the service lists it.</summary>
    public class CobrancaItem
    {
        public string id { get; set; }
        public string status { get; set; }
        public string clienteNome { get; set; }
        public string clienteChave { get; set; }
        public string clienteDocumento { get; set; }
        public string descricao { get; set; }
        public decimal valor { get; set; }
        public decimal valor_taxa { get; set; }
        public decimal valor_liquido { get; set; }
        public DateTime dataEmissao { get; set; }
        public DateTime dataVencimento { get; set; }
        public DateTime dataRecebimento { get; set; }
    }

    public class Retorno<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
    }
}

namespace Cobranca.Service
{
    using Cobranca.Domain;

    public class CobrancaService
    {
        private readonly Credenciais credenciais;

        public CobrancaService(Credenciais credenciais)
        {
            if (credenciais == null) throw new ArgumentNullException(nameof(credenciais));
            this.credenciais = credenciais;
        }

        /// <summary>Lists the charges matching the query string filter.</summary>
        public Retorno<List<CobrancaItem>> CobrarBoletoListar(string filtro, bool todasPaginas)
        {
            return new Retorno<List<CobrancaItem>>
            {
                Success = false,
                Message = string.Format("Serviço de cobrança {0} indisponível.", credenciais.operadora),
                Result = new List<CobrancaItem>()
            };
        }
    }
}
