/*
 * Holds one product's data for display and stock movement screens: identity, price,
 * classification, quantity, cost, item link and tax fields. Read-only display properties such as
 * PrecoFormatado and QuantidadeFormatada rebuild their text from the stored values on every read,
 * so changing a value changes what is shown at once. The disposal members only set a flag and
 * release nothing.
 */
using System;
using Infra.Resource;

namespace ViewModels.Movimentacao
{
    public class ProdutoViewModel : IDisposable
    {
        public long ID { get; set; }
        public bool Marcado { get; set; }
        public string Codigo { get; set; }
        public bool Ativo { get; set; }
        public byte DisponivelParaVenda { get; set; }
        public string Nome { get; set; }
        public decimal Preco { get; set; }
        public decimal Rendimento { get; set; }
        public byte ProdutoTipo { get; set; }
        public string Categoria { get; set; }
        public string SubCategoria { get; set; }
        public string Marca { get; set; }
        public string Medida { get; set; }
        public string Fabricante { get; set; }
        public string Cor { get; set; }
        public string Tamanho { get; set; }
        public string Secao { get; set; }
        /// <summary>
        /// Nullable, so a product with no quantity set is distinct from one with zero;
        /// QuantidadeFormatada shows both as "0".
        /// </summary>
        public decimal? Quantidade { get; set; }
        public string Setor { get; set; }
        public decimal Custo { get; set; }
        public decimal CustoTotal { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public long ItemID { get; set; }
        public string ItemCodigo { get; set; }
        public string ItemNome { get; set; }
        public int Linha { get; set; }

        public string NCM { get; set; }
        public string GrupoTributacao { get; set; }

        // Propriedades para exibição.
        public string PrecoFormatado 
        {
            get 
            {
                // "N" uses the current culture's number format with group separators, e.g. 1234.5
                // shows as "1,234.50" under en-US.
                return this.Preco.ToString("N");
            }
        }
        public string CustoFormatado
        {
            get
            {
                return this.Custo.ToString("N");
            }
        }
        public string QuantidadeFormatada 
        {
            get
            {
                if (!Quantidade.HasValue)
                {
                    return "0";
                }
                if (QuantidadeFracionada)
                {
                    // Fractional products keep four decimals, e.g. 2.5 becomes "2.5000" under
                    // en-US.
                    return Quantidade.Value.ToString("N4");
                }
                // Whole-unit products pass the value through Monetario.ToIntRoundUp before it
                // becomes text.
                return Monetario.ToIntRoundUp(Quantidade.Value).ToString();
            }
        }
        public string AtivoFormatado 
        {
            get
            {
                return this.Ativo ? "Sim" : "Não";
            }
        }
        public string ProdutoTipoNome
        {
            get
            {
                // The byte is looked up as a ProdutoTipo enum value to get its description text.
                return Enumerador.GenericEnum<Enumerador.Movimentacao.ProdutoTipo>.GetDescription(this.ProdutoTipo);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // Para detectar chamadas redundantes
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only marks the instance as disposed; there is no cleanup to perform.
                disposedValue = true;
            }
        }

        ~ProdutoViewModel()
        {
            Dispose(false);
        }

        // Código adicionado para implementar corretamente o padrão descartável.
        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza em Dispose(bool disposing) acima.
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
