using Models;
using Models.Estoque;
using Models.Seguranca;
using System;
using System.Linq;

namespace Repository.Estoque
{
    /// <summary>
    /// Stock transfers between establishments and sectors: the next transfer code and the stock
    /// rows a transfer moves.
    /// </summary>
    public class TransferenciaEstoqueRepository : GenericRepository<TransferenciaEstoque>
    {
        public TransferenciaEstoqueRepository(EntitiesContext context) : base(context)
        {
        }

        public long ObterProximoCodigo(int empresaId)
        {
            return GetProximoCodigo(empresaId);
        }

        /// <summary>
        /// Adds to the transfer one stock exit per item from the origin sector and, with
        /// entregue, the matching entry in the destination sector (the authorized quantity). With
        /// validarEstoque, an item whose origin balance is short of that quantity stops the
        /// transfer with an exception. The rows are added to the context and saved with the transfer.
        /// </summary>
        public void TransfereEstoque(ref TransferenciaEstoque transferencia, Usuario usuario, bool entregue, bool validarEstoque)
        {
            foreach (var item in transferencia.TransferenciaEstoqueItem)
            {
                var quantidade = item.QuantidadeAutorizada;
                if (quantidade <= 0)
                    continue;

                var produto = item.Item ?? context.Item.FirstOrDefault(f => f.ID == item.ItemID);
                if (validarEstoque)
                {
                    var origem = transferencia;
                    var saldo = context.ItemEstoque.Where(w => w.ItemID == item.ItemID && w.EstabelecimentoID == origem.EstabelecimentoOrigemID && w.SetorID == origem.SetorOrigemID)
                        .Select(s => (decimal?)s.Qtde).Sum() ?? 0;
                    if (saldo < quantidade)
                        throw new Exception(string.Format("Estoque do produto {0} insuficiente, atual {1}, transferido {2}", produto != null ? produto.Nome : item.ItemID.ToString(), saldo.ToString("N"), quantidade.ToString("N")));
                }

                context.Estoque.Add(Linha(transferencia, item, produto, usuario, transferencia.EstabelecimentoOrigemID, transferencia.SetorOrigemID, (short)Enumerador.Movimentacao.MovimentoNatureza.Saida));
                if (entregue)
                    context.Estoque.Add(Linha(transferencia, item, produto, usuario, transferencia.EstabelecimentoDestinoID, transferencia.SetorDestinoID, (short)Enumerador.Movimentacao.MovimentoNatureza.Entrada));
            }
        }

        private static Models.Movimentacao.Estoque Linha(TransferenciaEstoque transferencia, TransferenciaEstoqueItem item, Models.Movimentacao.Item produto, Usuario usuario, long estabelecimentoId, long setorId, short natureza)
        {
            return new Models.Movimentacao.Estoque
            {
                GUID = Guid.NewGuid(),
                Inclusao = DateTime.Now,
                Edicao = DateTime.Now,
                EmpresaID = transferencia.EmpresaID,
                EstabelecimentoID = estabelecimentoId,
                SetorID = setorId,
                ItemID = item.ItemID,
                ItemNome = produto != null ? produto.Nome : null,
                Natureza = natureza,
                Qde = item.QuantidadeAutorizada,
                Fator = 1,
                Emissao = transferencia.Conclusao ?? DateTime.Now,
                Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal,
                Tipo = (byte)Enumerador.Estoque.EstoqueTipo.TransferenciaEstoque,
                PessoaID = usuario.PessoaID,
                PessoaNome = usuario.Pessoa != null ? usuario.Pessoa.Nome : null,
                TransferenciaEstoque = transferencia,
                TransacaoPaiGUID = transferencia.GUID,
                TransacaoGUID = item.GUID
            };
        }
    }
}
