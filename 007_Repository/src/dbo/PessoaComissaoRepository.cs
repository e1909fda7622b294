/*
 * Calculates the commission entries for a sale. CalculaComissao picks the seller's rule for the
 * weekday of the movement's emission and checks the rule's establishment list. It then derives a
 * base from commissioned items, reads a value tier through GetComissaoPorTabela and adds per-item
 * bonuses. Optionally, GetComissaoRatear splits part of the result to other people or team
 * members. GetPorDia maps a 1 to 7 day number to a rule, and GetTotalTirandoCategoriaEItem removes
 * category and item-rule sales from the base. Results are new MovimentoComissao objects, and
 * nothing here saves them.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using static Models.Financeiro.ComissaoTabela;
using static Models.Movimentacao.Movimento;

namespace Repository.dbo
{    
    public class PessoaComissaoRepository : GenericRepository<PessoaComissao>
    {
        public PessoaComissaoRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Obtém a comissão configurada para uma determinada pessoa
        /// </summary>
        /// <param name="diaSemana">Domingo = 1, Segunda = 2, ... Sábado = 7</param>
        /// <param name="vendedor">Pessoa Object</param>
        /// <returns></returns>
        public PessoaComissao GetPorDia(byte diaSemana, Models.dbo.Pessoa vendedor)
        {
            // Only 1 to 7 map to a day flag, and any other value returns null. When several rules
            // are flagged for the same day, the first in the seller's PessoaComissao collection
            // wins.
            if (diaSemana == 1)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Domingo);
            }
            else if (diaSemana == 2)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Segunda);
            }
            else if (diaSemana == 3)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Terca);
            }
            else if (diaSemana == 4)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Quarta);
            }
            else if (diaSemana == 5)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Quinta);
            }
            else if (diaSemana == 6)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Sexta);
            }
            else if (diaSemana == 7)
            {
                return vendedor.PessoaComissao.FirstOrDefault(x => x.Sabado);
            }

            return null;
        }

        public decimal GetTotalTirandoCategoriaEItem(Comissao comissao, decimal valorTotalVenda, List<MovimentoItem> itens)
        {
            // Subtracts the lines covered by category rules first, then those covered by item
            // rules. Example: a total of 100, with 30 in a listed category and 20 of a listed
            // item, gives 50. A line counted under a category has already left itens, so an item
            // rule cannot subtract it again.
            foreach(var item in comissao.ComissaoCategoria)
            {
                // Items of each category are subtracted once and removed from itens, so later
                // rules only see the remaining items.
                var itensCategoria = itens.Where(x => x.Item.CategoriaID.HasValue && x.Item.CategoriaID.Value == item.CategoriaID).ToList();
                valorTotalVenda -= itensCategoria.Sum(x => x.ValorTotal);
                itens = itens.Except(itensCategoria).ToList();
            }

            // se já retornou o total inicial, significa que não tem mais itens restantes na venda
            // retorna 0
            if (valorTotalVenda == 0)
            {
                return 0;
            }

            foreach (var item in comissao.ComissaoItem)
            {
                var itensItem = itens.Where(x => x.ItemID == item.ItemID).ToList();
                valorTotalVenda -= itensItem.Sum(x => x.ValorTotal);
                itens = itens.Except(itensItem).ToList();
            }

            return valorTotalVenda;
        }

        public decimal GetComissaoPorItem(Comissao comissao, Movimento movimento)
        {
            decimal retorno = 0;

            // For each item rule, only the first movement line with that ItemID counts. Tipo 1
            // adds the line's whole ValorTotal, and any other Tipo adds Valor percent of it; for
            // example, 10 percent of 80 adds 8.
            foreach (var comissaoItem in comissao.ComissaoItem)
            {
                var item = movimento.MovimentoItem.FirstOrDefault(x => x.ItemID == comissaoItem.ItemID);
                if (item != null)
                {
                    if (comissaoItem.Tipo == 1)
                    {
                        retorno += item.ValorTotal;
                    }
                    else
                    {
                        retorno += item.ValorTotal * comissaoItem.Valor / 100;
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Método que obtém a comissão pela tabela de faixas de valor
        /// </summary>
        /// <param name="comissao"></param>
        /// <param name="valorVenda"></param>
        /// <param name="modalidade">Tipo do movimento (testa com o tipo específico ou Geral)</param>
        /// <returns></returns>
        public decimal GetComissaoPorTabela(Comissao comissao, decimal valorVenda, byte modalidade)
        {
            decimal retorno = 0;

            // Verifica se tem comissão por realizado
            var porTabelaFixo = comissao.ComissaoTabela
                // Filtra por tipo
                .FirstOrDefault(x => (x.MovimentoTipo == modalidade || x.MovimentoTipo == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Todos)
                    && x.De <= valorVenda && x.Ate >= valorVenda && x.Tipo == (byte)Enumerador.Financeiro.TipoValor.Valor
                );
            
            if (porTabelaFixo != null)
            {
                retorno = porTabelaFixo.Valor;
            }
            else
            {
                #region Realizado percentual
                var porTabelaPercentual = comissao.ComissaoTabela
                .FirstOrDefault(x => (x.MovimentoTipo == modalidade || x.MovimentoTipo == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Todos)
                    && x.De <= valorVenda && x.Ate >= valorVenda && x.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem);
                if (porTabelaPercentual != null)
                {
                    retorno = valorVenda * porTabelaPercentual.Valor / 100;
                }
                #endregion
            }
            return retorno;
        }

        /// <summary>
        /// Returns an empty list when nothing is commissionable, no rule exists for that day, the
        /// establishment is excluded or the computed value is not positive. When criaRateamento is
        /// true, split entries come first and the seller's own entry, if still positive, is added
        /// last.
        /// </summary>
        public List<MovimentoComissao> CalculaComissao(Movimento movimento, Pessoa vendedor, bool criaRateamento = false)
        {
            try
            {
                // Faz validações iniciais
                var resultado = new List<MovimentoComissao>();

                // Verifica se tem item que é comissionado.
                // Se tiver nenhum nem setar a propriedade VendedorID == null
                if (!movimento.MovimentoItem.Any(a => a.Item != null && a.Item.Comissionado.HasValue && a.Item.Comissionado.Value))
                {
                    return resultado;
                }

                // Obtém todos os itens comissionados no movimento
                var itens = movimento.MovimentoItem.Where(a => a.Item.Comissionado.HasValue && a.Item.Comissionado.Value);
                if (!itens.Any())
                {
                    return resultado;
                }

                // Total dos itens comissionados no movimento
                var valorTotalVenda = itens.Sum(s => s.ValorTotal);

                // Obtém o vendedor
                if (vendedor is null || vendedor.ID == 0)
                {
                    // A null seller, or one with ID 0, is reloaded untracked by the movement's
                    // VendedorID, which must then have a value.
                    vendedor = context.Pessoa.AsNoTracking().FirstOrDefault(p => p.ID == movimento.VendedorID.Value);
                }

                // Obtém o dia da semana
                var diaSemana = Data.DiaSemana((byte)movimento.Emissao.DayOfWeek);

                // Obtém a comissão do vendedor
                var comissao = GetPorDia(diaSemana, vendedor);

                // Without a rule for that weekday, no entries are produced.
                if (comissao != null)
                {
                    // Verifica se é comissao do Matriz ou só da Filial                    
                    if (comissao.Comissao.ComissaoEstabelecimento.Any())
                    {
                        // An empty establishment list means the rule applies everywhere. Otherwise
                        // the movement's establishment must be listed, or the empty result is
                        // returned.
                        if (comissao.Comissao.ComissaoEstabelecimento.FirstOrDefault(f => f.EstabelecimentoID == movimento.EstabelecimentoID) is null)
                        {
                            return resultado;
                        }
                    }

                    // Verifica o valor por tabela
                    decimal valorComissaoVendedor = 0;

                    // Only the four modalities tested below remove category and item-rule sales
                    // before the tier lookup. Every other modality uses the full commissioned
                    // total.
                    decimal valorTotalSemCategoriaNemItem = 0;
                    // #0 Dinheiro
                    // #2 Boleto
                    // #5 PagCotacao
                    // #3 Doacao
                    if (movimento.Modalidade == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Balcao ||
                        movimento.Modalidade == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Comanda ||
                        movimento.Modalidade == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Mesa ||
                        movimento.Modalidade == (byte)Enumerador.Movimentacao.ComissaoMovimentoModalidade.Encomenda)
                    {
                        // GetTotalTirandoCategoriaEItem works on a new list, so itens is unchanged
                        // for the bonus loop below.
                        valorTotalSemCategoriaNemItem = GetTotalTirandoCategoriaEItem(comissao.Comissao, valorTotalVenda, itens.ToList());
                    }
                    else
                    {
                        valorTotalSemCategoriaNemItem = valorTotalVenda;
                    }

                    // The tier is looked up with the reduced base. That same base is later the
                    // denominator of Percentual.
                    valorComissaoVendedor = GetComissaoPorTabela(comissao.Comissao, valorTotalSemCategoriaNemItem, movimento.Modalidade);

                    // Verifica se tem item com comissão para somar.
                    foreach (var comissaoItem in comissao.Comissao.ComissaoItem.Where(x => x.Calcula).ToList())
                    {
                        // Item rules marked Calcula add to the tier value over every commissioned
                        // line of that item. Example: a base of 200 at a 5 percent tier gives 10,
                        // and a 10 percent rule on lines worth 50 adds 5. The total is 15, so
                        // Percentual becomes 15 * 100 / 200 = 7.5.
                        decimal valorItem = itens.Where(x => x.ItemID == comissaoItem.ItemID).Sum(x => x.ValorTotal);
                        if (valorItem > 0)
                        {
                            if (comissaoItem.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem)
                            {
                                valorComissaoVendedor += (valorItem * comissaoItem.Valor / 100);
                            }
                            else // Caso não for percentual vai um valor fixo
                            {
                                // A fixed bonus is added once per rule, however many lines of the
                                // item were sold.
                                valorComissaoVendedor += comissaoItem.Valor;
                            }
                        }
                    }

                    if (valorComissaoVendedor > 0)
                    {
                        var comissaoVendedor = new MovimentoComissao();
                        comissaoVendedor.Inclusao = DateTime.Now;
                        comissaoVendedor.Edicao = DateTime.Now;
                        comissaoVendedor.GUID = Guid.NewGuid();
                        comissaoVendedor.Data = movimento.Emissao;
                        comissaoVendedor.PessoaID = vendedor.ID;
                        comissaoVendedor.PessoaNome = vendedor.Nome;
                        comissaoVendedor.Valor = valorComissaoVendedor;
                        // This divides by the tier base. When that base is 0 the percentage is 0.
                        comissaoVendedor.Percentual = valorTotalSemCategoriaNemItem != 0 ? decimal.Round(valorComissaoVendedor * 100 / valorTotalSemCategoriaNemItem, 2) : 0;

                        if (criaRateamento)
                        {
                            // Splits are computed from the seller's full value, and their total is
                            // then taken out of the seller's entry.
                            var comissaoRatear = GetComissaoRatear(vendedor, movimento.Emissao, valorComissaoVendedor, comissaoVendedor.Percentual);
                            if (comissaoRatear.Success)
                            {
                                if (comissaoRatear.Result.Any())
                                {
                                    var valorRatear = comissaoRatear.Result.Sum(s => s.Valor);
                                    var percentualRatear = comissaoRatear.Result.Sum(s => s.Percentual);
                                    // The split total is rounded to 5 places, while each split
                                    // Valor was already rounded to 2. Example: a seller value of
                                    // 15 with splits of 3 leaves 12, and with a base of 200
                                    // Percentual becomes 12 * 100 / 200 = 6.
                                    comissaoVendedor.Valor -= decimal.Round(valorRatear, 5);

                                    comissaoVendedor.Percentual = valorTotalSemCategoriaNemItem != 0 ? decimal.Round(comissaoVendedor.Valor * 100 / valorTotalSemCategoriaNemItem, 2) : 0;

                                    resultado.AddRange(comissaoRatear.Result);
                                }
                            }
                            else
                            {
                                // A failed split aborts the whole calculation through the catch
                                // below.
                                throw new Exception(comissaoRatear.Message);
                            }
                        }

                        // If the splits use up the whole value, only the split entries are
                        // returned.
                        if (comissaoVendedor.Valor > 0)
                        {
                            resultado.Add(comissaoVendedor);
                        }
                    }
                }

                return resultado;
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the text built by InnerException.Exception,
                // with the original exception not attached as its inner exception.
                throw new Exception(InnerException.Exception(ex, false));
            }            
        }

        public GenericResult<List<MovimentoComissao>> GetComissaoRatear(Pessoa vendedor, DateTime data, decimal valorComissaoVendedor, decimal percentualComissaoVendedor)
        {
            // Errors inside the try are not thrown. They set Message and return without Success
            // being set to true.
            var retorno = new GenericResult<List<MovimentoComissao>>();

            try
            {
                List<MovimentoComissao> resultado = new List<MovimentoComissao>();

                // Obtém o dia da semana
                var diaSemana = Data.DiaSemana((byte)data.DayOfWeek);

                // This is the seller's commission value, and the split percentages apply to that.
                decimal valorFixoComissaoVendedor = valorComissaoVendedor;

                // Obtém a comissão do vendedor
                var comissao = GetPorDia(diaSemana, vendedor);

                // Verifica se existe ratear na comissão
                if (comissao != null && comissao.Comissao.ComissaoRatear.Any())
                {
                    // Team members are gathered here and valued after the loop, once every team
                    // rule has been read.
                    var equipesPessoas = new List<ComissaoRatear>();

                    foreach (var item in comissao.Comissao.ComissaoRatear)
                    {
                        // Por 0 pays one named person and Por 1 pays each team member. Any other
                        // value is ignored.
                        if (item.Por == 0) // Por Pessoa
                        {
                            var comissaoVendedor = new MovimentoComissao()
                            {
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                GUID = Guid.NewGuid(),
                                Data = data
                            };

                            // Atribui a comissão de acordo com o tipo configurado
                            if (item.Pessoa.ID != vendedor.ID)
                            {
                                // A seller named in their own per-person split gets no entry.
                                // Example: a seller value of 20 with a 10 percent split gives
                                // Valor 2 and Percentual 10, and a fixed split of 3 gives Valor 3
                                // and Percentual 15.
                                comissaoVendedor.PessoaID = item.Pessoa.ID;
                                comissaoVendedor.PessoaNome = item.Pessoa.Nome;

                                decimal valor = 0;

                                if (item.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem)
                                {
                                    valor = ((valorFixoComissaoVendedor) * item.Valor / 100);
                                }
                                else
                                {
                                    valor = item.Valor;
                                }

                                comissaoVendedor.Valor = decimal.Round((valor), 2);
                                // Percentual uses the unrounded value and is not rounded. It
                                // divides by the seller value, which must be non-zero;
                                // CalculaComissao calls this only with a positive value.
                                comissaoVendedor.Percentual = ((valor * 100) / valorFixoComissaoVendedor);

                                resultado.Add(comissaoVendedor);
                            }
                        }
                        else if (item.Por == 1) // Por Equipe
                        {
                            // A team rule without a loaded team stops the whole split, and entries
                            // already built are not returned.
                            if (item.Equipe is null)
                            {
                                retorno.Message = "Erro ao buscar equipe";
                                return retorno;
                            }

                            foreach (var equipePessoa in item.Equipe.EquipePessoa)
                            {
                                // Each member becomes a ComissaoRatear copy carrying the team
                                // rule's Tipo and Valor. Unlike per-person rules, the seller is
                                // not skipped here.
                                var ratear = new ComissaoRatear();
                                ratear.EquipeID = equipePessoa.EquipeID;
                                ratear.PessoaID = equipePessoa.PessoaID;
                                ratear.Pessoa = equipePessoa.Pessoa;
                                ratear.Tipo = item.Tipo;
                                ratear.Valor = item.Valor;

                                equipesPessoas.Add(ratear);
                            }
                        }
                    }

                    if (equipesPessoas.Any())
                    {
                        // Members are grouped by EquipeID, which must have a value. Example: a
                        // seller value of 100 and two members at 10 percent give a base of 50, so
                        // each gets 5 with Percentual 5.
                        foreach (var equipe in equipesPessoas.GroupBy(s => s.EquipeID))
                        {
                            // Only percentage-type members are counted for the division. A team
                            // listed in two rules has its members added, and counted, twice.
                            var contEquipe = equipesPessoas.Where(w => w.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem && w.EquipeID.Value == equipe.Key).Count();

                            var valorComissaoVenda = valorFixoComissaoVendedor;

                            if (contEquipe > 1)
                            {
                                valorComissaoVenda /= contEquipe;
                            }

                            foreach (var equipePessoa in equipesPessoas.Where(w => w.EquipeID.Value == equipe.Key))
                            {
                                var comissaoVendedor = new MovimentoComissao()
                                {
                                    Inclusao = DateTime.Now,
                                    Edicao = DateTime.Now,
                                    GUID = Guid.NewGuid(),
                                    Data = data
                                };

                                comissaoVendedor.PessoaID = equipePessoa.Pessoa.ID;
                                comissaoVendedor.PessoaNome = equipePessoa.Pessoa.Nome;

                                decimal valor = 0;

                                if (equipePessoa.Tipo == (byte)Enumerador.Financeiro.TipoValor.Porcentagem)
                                {
                                    valor = ((valorComissaoVenda) * equipePessoa.Valor / 100);
                                }
                                else
                                {
                                    // Fixed-value members receive the full amount, and the divided
                                    // base does not affect them.
                                    valor = equipePessoa.Valor;
                                }

                                comissaoVendedor.Valor = decimal.Round((valor), 2);
                                // Percentual stays relative to the undivided seller value, not to
                                // the team's divided base.
                                comissaoVendedor.Percentual = ((valor * 100) / valorFixoComissaoVendedor);

                                resultado.Add(comissaoVendedor);
                            }
                        }
                    }
                }

                // Result and Success are set only after every rule has been processed.
                retorno.Result = resultado;
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // Result is not assigned on this path, and the caller reads the error from
                // Message.
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }
    }
}
