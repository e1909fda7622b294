/*
 * Menu data for delivery, built as a tree. A product holds assembly steps, each step holds
 * selectable items, and each item holds sub-items. The product's price text depends on its steps.
 * For "starting from" products with no base price, it is taken from the cheapest item of a
 * required single-choice step. Each step builds its own instruction line from its fractioning and
 * quantity limits. Constructors create every child list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Delivery
{
    public class ConfiguracaoDeliveryProdutoViewModel
    {
        public ConfiguracaoDeliveryProdutoViewModel()
        {
            this.Montagens = new List<ConfiguracaoDeliveryProdutoMontagemViewModel>();
        }

        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Imagem { get; set; }
        public byte ProdutoTipo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public long CategoriaID { get; set; }
        public string Categoria { get; set; }
        public string CategoriaImagem { get; set; }
        public Guid CategoriaGUID { get; set; }
        public decimal Preco { get; set; }
        /// <summary>
        /// With Preco at zero, this flag makes PrecoFormatado derive a starting price instead of
        /// printing zero.
        /// </summary>
        public bool APartirDe { get; set; }
        public decimal APartirDePreco { get; set; }
        public byte MiSequencia { get; set; }
        public short MisSequencia { get; set; }
        public List<ConfiguracaoDeliveryProdutoMontagemViewModel> Montagens { get; set; }

        /// <summary>
        /// Chooses among three sources. A product not marked APartirDe, or with a non-zero Preco,
        /// shows Preco. Otherwise the first step that is required, allows one choice and has a
        /// priced item gives the lowest item price. Failing that, APartirDePreco is used. Example:
        /// items priced 0, 12.50 and 15.00 give a minimum of 0, because Min includes zero-priced
        /// items.
        /// </summary>
        public string PrecoFormatado
        {
            get
            {
                if (this.APartirDe && this.Preco == 0M)
                {
                    // Only the first matching step is used; later qualifying steps are ignored
                    // even if cheaper.
                    var montagem = this.Montagens.FirstOrDefault(f => f.Obrigatorio && f.QtdeMaxima == 1 && f.Itens.Any(a => a.Preco > 0));
                    if (montagem != null)
                    {
                        try
                        {
                            var preco = montagem.Itens.Min(m => m.Preco);
                            return preco.ToString("N");
                        }
                        catch
                        {
                            // In this branch Preco is zero, so this returns zero formatted.
                            return this.Preco.ToString("N");
                        }
                    }
                    return this.APartirDePreco.ToString("N");
                }

                return this.Preco.ToString("N");
            }
        }
    }

    public class ConfiguracaoDeliveryProdutoMontagemViewModel
    {
        public ConfiguracaoDeliveryProdutoMontagemViewModel()
        {
            this.Itens = new List<ConfiguracaoDeliveryProdutoMontagemItemViewModel>();
        }

        public Guid GUID { get; set; }
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public bool Obrigatorio { get; set; }
        public short QtdeMinima { get; set; }
        public short QtdeMaxima { get; set; }
        public bool Fracionar { get; set; }
        public byte QtdePartes { get; set; }
        public List<ConfiguracaoDeliveryProdutoMontagemItemViewModel> Itens { get; set; }

        /// <summary>
        /// Fracionar takes precedence over every quantity rule. QtdePartes 4 gives "Escolha entre
        /// um a 4 partes.". Without fractioning, QtdeMaxima 1 gives a single-option text, with
        /// "(obrigatório)" when required. QtdeMinima 1 and QtdeMaxima 3 give "Escolha entre 1 e 3
        /// opções". Both zero give an empty string.
        /// </summary>
        public string SubTitulo
        {
            get
            {
                if (this.Fracionar)
                    return $"Escolha entre um a {this.QtdePartes} partes.";
                else
                {
                    if (this.Obrigatorio && this.QtdeMaxima == 1)
                        return "Escolha uma opção (obrigatório)";
                    else if (this.QtdeMaxima == 1)
                        return "Escolha uma opção";
                    else
                    {
                        // Zero for both limits yields no subtitle rather than "between 0 and 0".
                        if (this.QtdeMinima == 0 && this.QtdeMaxima == 0)
                            return "";
                        return $"Escolha entre {this.QtdeMinima} e {this.QtdeMaxima} opções";
                    }
                }
            }
        }

        public long ItemID { get; set; }
        public bool EtapaObrigatoriaNaoNoIPOS { get; set; }
        public bool NaoMostrarValorClienteFinal { get; set; }
    }

    public class ConfiguracaoDeliveryProdutoMontagemItemViewModel
    {
        public ConfiguracaoDeliveryProdutoMontagemItemViewModel()
        {
            this.SubItens = new List<ConfiguracaoDeliveryProdutoMontagemItemSubItemViewModel>();
        }

        public Guid GUID { get; set; }
        public Guid ItemGUID { get; set; }
        public Guid ProdutoGUID { get; set; }
        public string NomeExibir { get; set; }
        public decimal Preco { get; set; }
        public int Quantidade { get; set; }
        public long ItemID { get; set; }
        public decimal EstoqueFator { get; set; }

        /// <summary>
        /// Culture-dependent "N" formatting, the same as the product price.
        /// </summary>
        public string PrecoFormatado => this.Preco.ToString("N");
        public List<ConfiguracaoDeliveryProdutoMontagemItemSubItemViewModel> SubItens { get; set; }
    }

    public class ConfiguracaoDeliveryProdutoMontagemItemSubItemViewModel
    {
        public Guid GUID { get; set; }
        public Guid ItemGUID { get; set; }
        public string NomeExibir { get; set; }
        public bool Selecionado { get; set; }
        public long ItemID { get; set; }
    }
}
