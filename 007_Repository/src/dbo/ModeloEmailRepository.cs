/*
 * Manages e-mail templates and fills them for sending. It lists a company's templates for a combo
 * box and saves a template inside a database transaction after a permission check. It also lists
 * the parameter names for a template type and replaces the "#...#" tokens in a template's HTML
 * content with data from a business record. Each GetModelo method first passes the content to
 * GetConteudoEmpresa for the company tokens, then runs its own chain of String.Replace calls on
 * the same string and returns the result. Text values go through CodificarHtml, while numbers and
 * dates are formatted with the current culture. The "#Exibir ...#" tokens are expanded into HTML
 * tables only when they appear in the content.
 */
using Enumerador;
using Enumerador.Email;
using Infra.Resource;
using Models;
using Models.Contratos;
using Models.dbo;
using Models.Estoque;
using Models.Financeiro;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ViewModels.Componente;

namespace Repository.dbo
{
    /// <summary>
    /// Código de repositório.
    /// </summary>
    public class ModeloEmailRepository : GenericRepository<ModeloEmail>
    {
        /// <summary>
        /// Hands the context to GenericRepository; the inherited context field is what
        /// ObterComboBox and Salvar query and save through.
        /// </summary>
        public ModeloEmailRepository(EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Retorna a lista para o COMBOBOX
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            // Filters by company, projects each template to id and name, and sorts by name. The
            // LINQ query is deferred, so it runs against the database only when the caller
            // enumerates the result, and the context must still be usable at that point.
            return context.ModeloEmail.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxGrandeID()
            {
                id = s.ID,
                nome = s.Nome
            }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Salva o registro.
        /// </summary>
        public void Salvar(ModeloEmail modelo, Usuario usuario)
        {
            // One transaction covers the permission check and either the insert or the update, so
            // nothing is committed unless the whole branch completes.
            using (var transaction = context.Database.BeginTransaction())
            {
                // Every failure inside, including a refused authorization, ends up in the catch
                // below and is rethrown as a new exception.
                try
                {
                    // The authorization repository is built on the same context, so its queries
                    // run within the transaction opened above.
                    var HomeAutorizacaoRepository = new AutorizacaoRepository(context);

                    // An ID of zero marks a new record; any other value is treated as an edit of
                    // an existing row. Each case checks a different permission route.
                    if (modelo.ID == 0)
                    {
                        // Without the "Novo" permission an exception is thrown before Novo runs,
                        // so nothing is inserted.
                        if (!HomeAutorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/ModeloEmail/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        Novo(modelo, usuario);
                    }
                    else
                    {
                        // The edit path needs the "Editar" permission, checked before the stored
                        // record is loaded.
                        if (!HomeAutorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/ModeloEmail/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Loads the stored record by ID and copies only Nome, Conteudo and Tipo
                        // onto it. Any other value on the incoming model, such as EmpresaID, is
                        // ignored on edit.
                        ModeloEmail localModelo = ObterPorId(modelo.ID);
                        localModelo.Nome = modelo.Nome;
                        localModelo.Conteudo = modelo.Conteudo;
                        localModelo.Tipo = modelo.Tipo;
                        // Changes are saved with the user passed to SaveChanges, and this happens
                        // before the commit below.
                        context.SaveChanges(usuario);
                    }
                    // Reached only when the chosen branch finished without throwing.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // The transaction is ended without a commit before the error leaves the
                    // method.
                    transaction.Dispose();
                    // The new exception carries only the message built by
                    // InnerException.Exception. The caught exception is not attached as its inner
                    // exception.
                    throw new Exception(InnerException.Exception(e));
                }
            }
        }

        /// <summary>
        /// Obter parametros
        /// </summary>
        /// <param name="tipo">Modelo de Email Tipo</param>
        public List<string> GetParametros(byte tipo)
        {
            // Starts empty, so a tipo that matches none of the branches below returns an empty
            // list instead of throwing.
            List<string> parametros = new List<string>();
            // Each branch compares the byte against one ModeloEmailTipo value and returns the
            // member names of the matching enum. For example, tipo equal to
            // (byte)ModeloEmailTipo.Venda yields the names listed by
            // GenericEnum<ModeloEmailTipoVenda>.EnumList(false).
            if (tipo == (byte)ModeloEmailTipo.Contas_a_Pagar)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoContaPagar>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Contas_a_Receber)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoContaReceber>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Contrato)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoContrato>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.DFe)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoDFe>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Orcamento)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoOrcamento>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Venda)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoVenda>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Encomenda)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoEncomenda>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.OrdemServico)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoOrdemServico>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.Proposta)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoProposta>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.PedidoCompra)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoPedidoCompra>.EnumList(false).Select(x => x.Name).ToList();
            }
            else if (tipo == (byte)ModeloEmailTipo.CotacaoCompra)
            {
                parametros = Enumerador.GenericEnum<ModeloEmailTipoCotacaoCompra>.EnumList(false).Select(x => x.Name).ToList();
            }

            // The list is new on each call, so callers may change it freely.
            return parametros;
        }

        /// <summary>
        /// Replaces the company tokens in the caller's string through the ref parameter; every
        /// GetModelo method calls it before its own replacements. String.Replace is ordinal and
        /// case-sensitive and replaces every occurrence, so a token must match exactly, including
        /// accents and spaces.
        /// </summary>
        public void GetConteudoEmpresa(ref string conteudo, Estabelecimento estabelecimento, string logoEmpresa)
        {
            // With MultiEmpresa set, only the establishment name is used. Otherwise the company
            // and establishment are joined: company "Alfa" with establishment "Matriz" gives "Alfa
            // (Matriz )", with a space before the closing parenthesis.
            string nomeEmpresa = estabelecimento.Empresa.MultiEmpresa ? estabelecimento.Nome : estabelecimento.Empresa.Nome + " (" + estabelecimento.Nome + " )";

            conteudo = conteudo.Replace("#Nome Empresa#", CodificarHtml(nomeEmpresa));

            // The same flag chooses between the establishment's CNPJ and its CNPJCompleto value.
            string cnpjEmpresa = estabelecimento.Empresa.MultiEmpresa ? estabelecimento.CNPJ : estabelecimento.CNPJCompleto;

            conteudo = conteudo.Replace("#CNPJ Empresa#", CodificarHtml(cnpjEmpresa));

            // CodificarHtml turns a null IE or address into an empty string, so the token is
            // removed rather than left in the text.
            conteudo = conteudo.Replace("#IE Empresa#", CodificarHtml(estabelecimento.IE));
            conteudo = conteudo.Replace("#Endereço Empresa#", CodificarHtml(estabelecimento.EnderecoCompleto));
            // The logo string is inserted as given, without HTML encoding, so any markup it
            // contains reaches the content unchanged. A null value removes the token.
            conteudo = conteudo.Replace("#Logo Empresa#", logoEmpresa);
        }

        /// <summary>
        /// Converts any value to text and HTML-encodes it; for example "A &amp; B &lt;x&gt;"
        /// becomes "A &amp;amp; B &amp;lt;x&amp;gt;". Convert.ToString returns an empty string for
        /// null, so a null field comes out as "". Non-string values are converted with the current
        /// culture.
        /// </summary>
        private static string CodificarHtml(object valor)
        {
            return WebUtility.HtmlEncode(Convert.ToString(valor));
        }

        /// <summary>
        /// Fills a sale template from a Movimento record. The company tokens are handled first,
        /// then the header fields, then the optional product and payment tables.
        /// </summary>
        public string GetModeloVenda(string conteudo, Movimento objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            // Dates use ToShortDateString, and amounts use the "N" format: two decimals with group
            // separators from the current culture. For example, 1234.5 becomes "1,234.50" under
            // en-US and "1.234,50" under pt-BR. These values are not HTML-encoded.
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            // "#Total#" is not a substring of "#SubTotal#", so replacing "#Total#" first leaves
            // this token intact.
            conteudo = conteudo.Replace("#SubTotal#", objeto.SubTotal.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));

            // The table is built only when the token is present. Every occurrence of the token
            // receives the same table.
            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                // Styles are inline on each element. Column order here is product, unit value,
                // quantity and line total.
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Total</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                // One row per MovimentoItem, in collection order. With no items, the table keeps
                // its header and an empty body.
                foreach (var item in objeto.MovimentoItem)
                {
                    // In this table the border style of the first cell is set on the row element,
                    // while the other cells carry it on the cell itself.
                    produtos.Append("<tr style='border: 1px solid black;border-collapse: collapse;'><td>");
                    // The item's code and name text is encoded. The three numeric cells below are
                    // formatted with "N" and aligned right.
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Valor.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Qde.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.ValorTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }
            // The payment table lists one row per MovimentoFormaPagamento, with the form name, the
            // condition name and the amount.
            if (conteudo.Contains("#Exibir Financeiro#"))
            {
                StringBuilder financeiro = new StringBuilder();
                financeiro.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                financeiro.Append("<thead><tr>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Forma Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Condição Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                financeiro.Append("</tr></thead>");
                financeiro.Append("<tbody>");
                foreach (var item in objeto.MovimentoFormaPagamento)
                {
                    financeiro.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(CodificarHtml(item.FormaPagamento.Nome));
                    financeiro.Append("</td>");
                    financeiro.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    // A payment without a CondicaoPagamento gets an empty cell instead of a null
                    // dereference.
                    financeiro.Append(item.CondicaoPagamento != null ? CodificarHtml(item.CondicaoPagamento.Nome) : "");
                    financeiro.Append("</td>");
                    financeiro.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.Valor.ToString("N"));
                    financeiro.Append("</td></tr>");
                }
                financeiro.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Financeiro#", financeiro.ToString());
            }

            return conteudo;
        }
        /// <summary>
        /// Same steps as GetModeloVenda, but the subtotal fills "#Valor#" instead of "#SubTotal#".
        /// A "#SubTotal#" token in an order template is therefore left as it is.
        /// </summary>
        public string GetModeloEncomenda(string conteudo, Movimento objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            // "#Valor#" takes SubTotal here; a template written for sales with "#SubTotal#" would
            // not match this token.
            conteudo = conteudo.Replace("#Valor#", objeto.SubTotal.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));

            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                // The last column header reads "Sub-Valor" here, unlike the "Sub-Total" header in
                // the sale table.
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Valor</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                // Every item of the movement is listed, with no filter by item type.
                foreach (var item in objeto.MovimentoItem)
                {
                    produtos.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Valor.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Qde.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.ValorTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }
            if (conteudo.Contains("#Exibir Financeiro#"))
            {
                StringBuilder financeiro = new StringBuilder();
                financeiro.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                financeiro.Append("<thead><tr>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Forma Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Condição Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                financeiro.Append("</tr></thead>");
                financeiro.Append("<tbody>");
                // Payment rows are built the same way as in the sale template, with an empty
                // condition cell when none is set.
                foreach (var item in objeto.MovimentoFormaPagamento)
                {
                    financeiro.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(CodificarHtml(item.FormaPagamento.Nome));
                    financeiro.Append("</td>");
                    financeiro.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.CondicaoPagamento != null ? CodificarHtml(item.CondicaoPagamento.Nome) : "");
                    financeiro.Append("</td>");
                    financeiro.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.Valor.ToString("N"));
                    financeiro.Append("</td></tr>");
                }
                financeiro.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Financeiro#", financeiro.ToString());
            }

            return conteudo;
        }
        /// <summary>
        /// Fills a contract template. It has no tables, only single-value tokens after the company
        /// ones.
        /// </summary>
        public string GetModeloContrato(string conteudo, Contrato objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            // Numero goes through CodificarHtml, so it is converted to text and encoded whatever
            // its type.
            conteudo = conteudo.Replace("#Numero#", CodificarHtml(objeto.Numero));
            conteudo = conteudo.Replace("#Pessoa#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Inicio#", objeto.Inicio.ToShortDateString());
            // Fim is nullable; a contract without an end date gets an empty string in place of the
            // token.
            conteudo = conteudo.Replace("#Fim#", objeto.Fim.HasValue ? objeto.Fim.Value.ToShortDateString() : "");
            conteudo = conteudo.Replace("#Responsavel#", CodificarHtml(objeto.Responsavel));
            // A missing situation also produces an empty string instead of a dereference of null.
            conteudo = conteudo.Replace("#ContratoSituacao#", objeto.ContratoSituacao != null ? CodificarHtml(objeto.ContratoSituacao.Nome) : "");

            conteudo = conteudo.Replace("#Observacao#", CodificarHtml(objeto.Observacao));

            return conteudo;
        }

        /// <summary>
        /// Fills a service order template. Unlike the sale template, products and services are
        /// split by Item.Tipo into separate totals and tables, and the order's objects get a table
        /// of their own.
        /// </summary>
        public string GetModeloOrdemServico(string conteudo, Movimento objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            // Priority and expected delivery date are optional; when either is missing its token
            // becomes an empty string.
            conteudo = conteudo.Replace("#Prioridade#", objeto.Prioridade != null ? CodificarHtml(objeto.Prioridade.Nome) : "");
            conteudo = conteudo.Replace("#Previsão Prazo#", objeto.PrevisaoEntrega == null ? "" : objeto.PrevisaoEntrega.Value.ToShortDateString());
            conteudo = conteudo.Replace("#Defeito Relatado#", CodificarHtml(objeto.Motivo));
            conteudo = conteudo.Replace("#Observação#", CodificarHtml(objeto.Observacao));
            // Sums ValorTotal separately for product items and for service items. For example,
            // products of 10 and 20 plus one service of 5 give "#Total Itens/Pecas#" = 30.00 and
            // "#Total Servicos#" = 5.00 under en-US. With no matching items the sum is zero, and
            // items of any other type count in neither total.
            conteudo = conteudo.Replace("#Total Itens/Pecas#", objeto.MovimentoItem.Where(x => x.Item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto).Sum(x => x.ValorTotal).ToString("N"));
            conteudo = conteudo.Replace("#Total Servicos#", objeto.MovimentoItem.Where(x => x.Item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Servico).Sum(x => x.ValorTotal).ToString("N"));
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            // As in the order template, "#Valor#" receives SubTotal.
            conteudo = conteudo.Replace("#Valor#", objeto.SubTotal.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));

            // Only items typed as Produto appear in this table, and its columns run quantity
            // before unit value.
            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Valor</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                foreach (var item in objeto.MovimentoItem.Where(x => x.Item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Produto))
                {
                    produtos.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Qde.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Valor.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.ValorTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }
            // The service table uses the same filter as its total above and puts unit value before
            // quantity, the reverse of the product table.
            if (conteudo.Contains("#Exibir Serviços#"))
            {
                StringBuilder servicos = new StringBuilder();
                servicos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                servicos.Append("<thead><tr>");
                servicos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Serviço</th>");
                servicos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                servicos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                servicos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Valor</th>");
                servicos.Append("</tr></thead>");
                servicos.Append("<tbody>");
                foreach (var item in objeto.MovimentoItem.Where(x => x.Item.Tipo == (byte)Enumerador.Movimentacao.ItemTipo.Servico))
                {
                    servicos.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    servicos.Append(CodificarHtml(item.Item.CodigoNome));
                    servicos.Append("</td>");
                    servicos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    servicos.Append(item.Valor.ToString("N"));
                    servicos.Append("</td>");
                    servicos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    servicos.Append(item.Qde.ToString("N"));
                    servicos.Append("</td>");
                    servicos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    servicos.Append(item.ValorTotal.ToString("N"));
                    servicos.Append("</td></tr>");
                }
                servicos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Serviços#", servicos.ToString());
            }

            // One row per MovimentoObjeto. All four cells are encoded text, with no numeric
            // formatting.
            if (conteudo.Contains("#Exibir Objetos#"))
            {
                StringBuilder objetos = new StringBuilder();
                objetos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                objetos.Append("<thead><tr>");
                objetos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Objeto</th>");
                objetos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Identificação</th>");
                objetos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Período</th>");
                objetos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Resolvido</th>");
                objetos.Append("</tr></thead>");
                objetos.Append("<tbody>");
                foreach (var item in objeto.MovimentoObjeto)
                {
                    objetos.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    objetos.Append(CodificarHtml(item.Objeto));
                    objetos.Append("</td>");
                    objetos.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    objetos.Append(CodificarHtml(item.Identificacao));
                    objetos.Append("</td>");
                    objetos.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    objetos.Append(CodificarHtml(item.Periodo));
                    objetos.Append("</td>");
                    objetos.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    // ResolvidoFormatado is passed through CodificarHtml like the other text
                    // fields.
                    objetos.Append(CodificarHtml(item.ResolvidoFormatado));
                    objetos.Append("</td></tr>");
                }
                objetos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Objetos#", objetos.ToString());
            }

            // The payment table follows the same layout as the sale template's.
            if (conteudo.Contains("#Exibir Financeiro#"))
            {
                StringBuilder financeiro = new StringBuilder();
                financeiro.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                financeiro.Append("<thead><tr>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Forma Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Condição Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                financeiro.Append("</tr></thead>");
                financeiro.Append("<tbody>");
                foreach (var item in objeto.MovimentoFormaPagamento)
                {
                    financeiro.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(CodificarHtml(item.FormaPagamento.Nome));
                    financeiro.Append("</td>");
                    financeiro.Append("<td style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.CondicaoPagamento != null ? CodificarHtml(item.CondicaoPagamento.Nome) : "");
                    financeiro.Append("</td>");
                    financeiro.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.Valor.ToString("N"));
                    financeiro.Append("</td></tr>");
                }
                financeiro.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Financeiro#", financeiro.ToString());
            }

            return conteudo;
        }

        /// <summary>
        /// Fills a quote template from an Orcamento. Validade takes the place of the issue date,
        /// and items and payments come from the quote's own collections.
        /// </summary>
        public string GetModeloOrcamento(string conteudo, Orcamento objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            // "#Validade#" is filled from the quote's validity date with ToShortDateString.
            conteudo = conteudo.Replace("#Validade#", objeto.Validade.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            // "#Valor#" receives SubTotal, as in the order and service order templates.
            conteudo = conteudo.Replace("#Valor#", objeto.SubTotal.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));

            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Total</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                // Rows come from OrcamentoItem. The columns are quantity, unit value and line
                // total, in that order.
                foreach (var item in objeto.OrcamentoItem)
                {
                    produtos.Append("<tr style='border: 1px solid black;border-collapse: collapse;'><td>");
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Qde.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Valor.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.ValorTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }
            if (conteudo.Contains("#Exibir Financeiro#"))
            {
                StringBuilder financeiro = new StringBuilder();
                financeiro.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                financeiro.Append("<thead><tr>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Forma Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Condição Pagamento</th>");
                financeiro.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                financeiro.Append("</tr></thead>");
                financeiro.Append("<tbody>");
                // Payment rows come from OrcamentoFormaPagamento. In this table the condition cell
                // is aligned right and left empty when there is no condition.
                foreach (var item in objeto.OrcamentoFormaPagamento)
                {
                    financeiro.Append("<tr style='border: 1px solid black;border-collapse: collapse;'><td>");
                    financeiro.Append(CodificarHtml(item.FormaPagamento.Nome));
                    financeiro.Append("</td>");
                    financeiro.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    if (item.CondicaoPagamento != null)
                    {
                        financeiro.Append(CodificarHtml(item.CondicaoPagamento.Nome));
                    }
                    financeiro.Append("</td>");
                    financeiro.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    financeiro.Append(item.Valor.ToString("N"));
                    financeiro.Append("</td></tr>");
                }
                financeiro.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Financeiro#", financeiro.ToString());
            }

            return conteudo;
        }

        /// <summary>
        /// Fills a purchase order template. Besides the common totals it adds sector, number,
        /// requester and approver tokens, and it builds only a product table.
        /// </summary>
        public string GetModeloPedidoCompra(string conteudo, PedidoCompra objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            conteudo = conteudo.Replace("#SubTotal#", objeto.SubTotal.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));
            // Setor and Solicitante are read without a null test. Aprovado is tested, and an order
            // without an approver gets an empty "#Aprovador#".
            conteudo = conteudo.Replace("#Setor#", CodificarHtml(objeto.Setor.Nome));
            // Codigo fills the "#Nº#" token and is encoded like any text.
            conteudo = conteudo.Replace("#Nº#", CodificarHtml(objeto.Codigo));
            conteudo = conteudo.Replace("#Solicitador#", CodificarHtml(objeto.Solicitante.ApelidoOuNome));
            conteudo = conteudo.Replace("#Aprovador#", objeto.Aprovado != null ? CodificarHtml(objeto.Aprovado.ApelidoOuNome) : "");

            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Preço</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Preço Total</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                // Rows come from PedidoCompraItem, showing price, quantity and total price.
                foreach (var item in objeto.PedidoCompraItem)
                {
                    produtos.Append("<tr style='border: 1px solid black;border-collapse: collapse;'><td>");
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Preco.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Quantidade.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.PrecoTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }

            return conteudo;
        }

        /// <summary>
        /// Fills a purchase quotation template with sector, validity date and the responsible
        /// person's nickname or name. It builds no tables.
        /// </summary>
        public string GetModeloCotacaoCompra(string conteudo, CotacaoCompra objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Setor#", CodificarHtml(objeto.Setor.Nome));
            conteudo = conteudo.Replace("#Validade#", objeto.Validade.ToShortDateString());
            conteudo = conteudo.Replace("#Responsavel#", CodificarHtml(objeto.Pessoa.ApelidoOuNome));

            return conteudo;
        }

        /// <summary>
        /// Fills a receivable template from a Conta. Besides the amounts it shows the authorized
        /// payments as "#Valor Pago#" and the result of Saldo() as "#Saldo#".
        /// </summary>
        public string GetModeloContaReceber(string conteudo, Conta objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Vencimento#", objeto.Vencimento.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            // "#Valor#" is replaced before "#Valor Pago#". The shorter token is not a substring of
            // the longer one, so the longer one survives this step.
            conteudo = conteudo.Replace("#Valor#", objeto.Valor.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));
            // The amount paid comes from PagamentosAutorizados, and the balance is computed by the
            // Conta's Saldo method.
            conteudo = conteudo.Replace("#Valor Pago#", objeto.PagamentosAutorizados.ToString("N"));
            conteudo = conteudo.Replace("#Saldo#", objeto.Saldo().ToString("N"));

            return conteudo;
        }

        /// <summary>
        /// The payable template fills exactly the same tokens, from the same Conta fields, as the
        /// receivable one.
        /// </summary>
        public string GetModeloContaPagar(string conteudo, Conta objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Vencimento#", objeto.Vencimento.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.Total.ToString("N"));
            conteudo = conteudo.Replace("#Valor#", objeto.Valor.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.Desconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.Acrescimo.ToString("N"));
            // As in the receivable template, "#Valor Pago#" is filled from PagamentosAutorizados.
            conteudo = conteudo.Replace("#Valor Pago#", objeto.PagamentosAutorizados.ToString("N"));
            conteudo = conteudo.Replace("#Saldo#", objeto.Saldo().ToString("N"));

            return conteudo;
        }

        /// <summary>
        /// Fills a fiscal document template. The common amount tokens are mapped to the document's
        /// own totals: TotalNota to "#Total#", TotalItens to "#Valor#", TotalDesconto to
        /// "#Desconto#" and TotalOutrasDespesas to "#Acrescimo#".
        /// </summary>
        public string GetModeloDFe(string conteudo, Documento objeto, Estabelecimento estabelecimento, string logoEmpresa)
        {
            GetConteudoEmpresa(ref conteudo, estabelecimento, logoEmpresa);

            conteudo = conteudo.Replace("#Participante#", CodificarHtml(objeto.Pessoa.Nome));
            conteudo = conteudo.Replace("#Emissão#", objeto.Emissao.ToShortDateString());
            conteudo = conteudo.Replace("#Situação#", CodificarHtml(objeto.SituacaoNome));
            conteudo = conteudo.Replace("#Total#", objeto.TotalNota.ToString("N"));
            conteudo = conteudo.Replace("#Valor#", objeto.TotalItens.ToString("N"));
            conteudo = conteudo.Replace("#Desconto#", objeto.TotalDesconto.ToString("N"));
            conteudo = conteudo.Replace("#Acrescimo#", objeto.TotalOutrasDespesas.ToString("N"));
            // The access key is encoded like any text value.
            conteudo = conteudo.Replace("#Chave de Acesso#", CodificarHtml(objeto.Chave));

            if (conteudo.Contains("#Exibir Produtos#"))
            {
                StringBuilder produtos = new StringBuilder();
                produtos.Append("<table style='border: 1px solid black;border-collapse: collapse; width: 100%'>");
                produtos.Append("<thead><tr>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Produto</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Quantidade</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Valor</th>");
                produtos.Append("<th style='border: 1px solid black;border-collapse: collapse;'>Sub-Valor</th>");
                produtos.Append("</tr></thead>");
                produtos.Append("<tbody>");
                // One row per DocumentoItem, showing quantity, price and total price.
                foreach (var item in objeto.DocumentoItem)
                {
                    produtos.Append("<tr><td style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(CodificarHtml(item.Item.CodigoNome));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Quantidade.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.Preco.ToString("N"));
                    produtos.Append("</td>");
                    produtos.Append("<td align='right' style='border: 1px solid black;border-collapse: collapse;'>");
                    produtos.Append(item.PrecoTotal.ToString("N"));
                    produtos.Append("</td></tr>");
                }
                produtos.Append("</tbody></table>");
                conteudo = conteudo.Replace("#Exibir Produtos#", produtos.ToString());
            }

            return conteudo;
        }

        /// <summary>
        /// Projects each template to an anonymous object with seven fields, including the full
        /// content, for the caller to serialize. The projection is deferred until enumeration. A
        /// null list throws ArgumentNullException from Select as soon as this method is called.
        /// </summary>
        public object GetJson(List<ModeloEmail> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Nome,
                i.Tipo,
                i.Conteudo
            });
        }

    }
}
