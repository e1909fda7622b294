/*
 * Shapes production-tracking data for display. A product row carries raw order fields and derives
 * text from them: formatted dates, a countdown to its estimated ready time, a marketplace
 * abbreviation and a list of assembly entries parsed from a delimited string. The login and filter
 * classes hold the chosen type, sector, category and modality. The assembly class is the element
 * type of both Itens and the parsed Montagens.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    //Produto
    public class AcompanhamentoProducaoProdutoViewModel
    {
        public AcompanhamentoProducaoProdutoViewModel()
        {
            // Itens starts as an empty list, so callers can add to it without a null check. It is
            // separate from Montagens, which is rebuilt from the Montagem text.
            Itens = new List<AcompanhamentoProducaoProdutoMontagemViewModel>();
        }

        public string Codigo { get; set; }
        public DateTime Emissao { get; set; }
        public string Identificador { get; set; }
        public decimal TempoEstimado { get; set; }
        public byte Situacao { get; set; }
        public byte SituacaoPedido { get; set; }
        public string ItemNome { get; set; }
        public string Observacao { get; set; }
        public string Montagem { get; set; }
        public DateTime? ConclusaoPedido { get; set; }
        public byte MarketPlaceTipo { get; set; }
        public string PessoaNome { get; set; }
        public byte Modalidade { get; set; }
        public string Agrupador { get; set; }
        public decimal Qtde { get; set; }
        public List<AcompanhamentoProducaoProdutoMontagemViewModel> Itens { get; set; }

        public string EmissaoFormatado
        {
            get
            {
                return this.Emissao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        public string TempoRestante
        {
            get
            {
                // The deadline is Emissao plus TempoEstimado minutes; for example, emitted at
                // 10:00 with 30 minutes gives 10:30.
                DateTime tempoEstimado = this.Emissao.AddMinutes(Convert.ToDouble(this.TempoEstimado));
                    
                // Once the deadline has passed, the result stays at a fixed zero text instead of
                // going negative.
                if (DateTime.Now > tempoEstimado)
                {
                    return "00:00:00";
                }

                TimeSpan res = tempoEstimado.Subtract(DateTime.Now);

                // Each part is padded to two digits here; at 10:12:15 with a 10:30 deadline the
                // span is 17 minutes 45 seconds and the result is 17:45.
                string minutos = res.Minutes.ToString("D2");
                string segundos = res.Seconds.ToString("D2");

                return String.Format("{0:D2}:{1:D2}", minutos, segundos);
            }
        }

        public string ConclusaoPedidoFormatado
        {
            get
            {
                // An order with no completion time shows empty text; otherwise it uses the same
                // day-first format as EmissaoFormatado.
                if (!this.ConclusaoPedido.HasValue)
                {
                    return "";
                }

                return this.ConclusaoPedido.Value.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        public string MarketPlaceTipoSigla
        {
            get
            {
                // The description comes from the marketplace enum for the stored byte. When
                // present, its first two letters are upper-cased inside parentheses after three
                // spaces, so a description Abcde becomes "   (AB)"; otherwise the result is empty.
                string descricao = Enumerador.GenericEnum<Enumerador.Movimentacao.MarketPlaceTipo>.GetDescription((int)this.MarketPlaceTipo);
                if (!string.IsNullOrEmpty(descricao))
                {
                    return "   ("+descricao.Substring(0,2).ToUpper()+")";
                }
                else
                {
                    return "";
                }
            }
        }

        public List<AcompanhamentoProducaoProdutoMontagemViewModel> Montagens
        {
            get
            {
                // Built anew on every read from Montagem: entries are split on '|' and each entry
                // on ';' into name, quantity and an optional note. For example, "A;2|B;1;x" yields
                // A with quantity 2, and B with quantity 1 and note x. Quantity stays text and
                // Identificador is left unset.
                List <AcompanhamentoProducaoProdutoMontagemViewModel> retorno = new List<AcompanhamentoProducaoProdutoMontagemViewModel>();
                if(!string.IsNullOrEmpty(this.Montagem))
                {
                    var montagens = this.Montagem.Split('|');
                    foreach(var mo in montagens)
                    {
                        var dados = mo.Split(';');
                        AcompanhamentoProducaoProdutoMontagemViewModel novo = new AcompanhamentoProducaoProdutoMontagemViewModel();
                        novo.Nome = dados[0];
                        novo.Quantidade = dados[1];

                        if(dados.Length > 2)
                        {
                            novo.Observacao = dados[2];
                        }

                        retorno.Add(novo);
                    }
                }

                return retorno;
            }
        }

        public string ModalidadeNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Movimentacao.VendaModalidade>.GetDescription((int)this.Modalidade);
            }
        }
    }

    public class AcompanhamentoProducaoLoginViewModel
    {
        public string Senha { get; set; }
        public byte Tipo { get; set; }
        public byte Por { get; set; }
        public long SetorId { get; set; }
        public long CategoriaId { get; set; }
        public byte Modalidade { get; set; }

        public string TipoNome
        {
            get
            {
                // Tipo 0 maps to Cozinha; every other value maps to Cliente Final.
                if(this.Tipo == 0)
                {
                    return "Cozinha";
                }

                return "Cliente Final";
            }
        }
    }

    public class AcompanhamentoProducaoFiltroViewModel
    {
        public string Hash { get; set; }
        public string EstabelecimentoHash { get; set; }
        public byte Tipo { get; set; }
        public long SetorId { get; set; }
        public long CategoriaId { get; set; }
        public byte Modalidade { get; set; }
       
    }

    public class AcompanhamentoProducaoProdutoMontagemViewModel
    {
        public string Identificador { get; set; }
        public string Nome { get; set; }
        public string Quantidade { get; set; }
        public string Observacao { get; set; }
    }
}
