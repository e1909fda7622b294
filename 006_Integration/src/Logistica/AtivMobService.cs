/*
 * Converts a Movimento into an AtivMob order with one package holding the deadline, invoice date,
 * shipping cost, recipient phone and address, and one volume listing every item. The result is
 * wrapped in a GenericResult, and Success is set only after the whole order is built. A missing
 * address returns early with a message, and any exception becomes the Message through the catch.
 * Nothing is sent: the caller receives the built order.
 */
using AtivMob.Domain;
using Infra.Extensions;
using Infra.Resource;
using Models.Movimentacao;
using System;
using System.Linq;

namespace Integration.Logistica
{
    public class AtivMobService
    {
        /// <summary>
        /// Static and stateless; the order id and the package id both come from movimento.Codigo.
        /// </summary>
        public static GenericResult<AtivMob.Domain.order> MovimentoParaPedido(Movimento movimento)
        {
             GenericResult<AtivMob.Domain.order> retorno = new GenericResult<AtivMob.Domain.order>();

            try
            {
                AtivMob.Domain.order ativmobOrder = new AtivMob.Domain.order();
                ativmobOrder.id = movimento.Codigo;
                ativmobOrder.sale = new AtivMob.Domain.sale();
                ativmobOrder.sale.place = new AtivMob.Domain.place();
                ativmobOrder.sale.place.description = "Fisico";

                // The deadline and the invoice issue date both start as the emission time in
                // yyyy-MM-dd HH:mm, and the deadline may be replaced below.
                AtivMob.Domain.packages package = new AtivMob.Domain.packages();
                package.id = ativmobOrder.id;
                package.deadline = new AtivMob.Domain.deadline();
                package.deadline.date = movimento.Emissao.ToString("yyyy-MM-dd HH:mm");

                package.invoice = new AtivMob.Domain.invoice();
                package.invoice.issueDate = movimento.Emissao.ToString("yyyy-MM-dd HH:mm");

                // Only the day of month is compared. Issued on day 4 with a forecast on day 5, the
                // deadline becomes the forecast time; with both on day 4, the emission time stays.
                if (movimento.PrevisaoEntrega != null && ((DateTime)movimento.PrevisaoEntrega).Day != movimento.Emissao.Day)
                {
                    package.deadline = new AtivMob.Domain.deadline();
                    package.deadline.date = ((DateTime)movimento.PrevisaoEntrega).ToString("yyyy-MM-dd HH:mm");
                }

                package.shipping = new AtivMob.Domain.shipping();
                package.shipping.cost = movimento.Total;
                package.destination = new AtivMob.Domain.destination();

                package.destination.deliveryPlace = new AtivMob.Domain.deliveryPlace();
                package.destination.deliveryPlace.customer = new AtivMob.Domain.customer();
                package.destination.deliveryPlace.customer.name = movimento.Pessoa.Nome;

                // The first Celular contact wins, else the first Telefone; whichever is chosen is
                // labelled cellphone.
                var celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular);
                if (celular == null)
                {
                    celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone);
                }
                if (celular != null)
                {
                    // Non-digits are stripped first. A value with no digits leaves an empty string
                    // and no phone is added, while a digit run too long for Int64 throws and ends
                    // in the catch.
                    string number = celular.Descricao.SomenteNumero();
                    if (!string.IsNullOrEmpty(number))
                    {
                        package.destination.phones.Add(new phones()
                        {
                            number = Convert.ToInt64(number),
                            type = "cellphone"
                        });
                    }
                }

                // Checked before any address field is read; returning here leaves Result unset and
                // skips Success = true.
                var pessoaEndereco = movimento.Pessoa.EnderecoEntregaOuPrincipalObjeto;
                if (pessoaEndereco == null)
                {
                    retorno.Message = "Endereço do participante não encontrado";
                    return retorno;
                }

                package.destination.address = new AtivMob.Domain.address();
                package.destination.address.country = "Brasil";

                // An empty Bairro is replaced by S/ Bairro, so district is never blank.
                if (string.IsNullOrEmpty(pessoaEndereco.Bairro))
                {
                    package.destination.address.district = "S/ Bairro";
                }
                else
                {
                    package.destination.address.district = pessoaEndereco.Bairro;
                }

                package.destination.address.number = pessoaEndereco.Numero;
                package.destination.address.state = pessoaEndereco.Municipio.UF.Sigla;
                package.destination.address.street = pessoaEndereco.Logradouro;
                package.destination.address.complement = pessoaEndereco.Complemento;
                // An empty CEP leaves zipcode unset rather than sending a filler value.
                if (!string.IsNullOrEmpty(pessoaEndereco.CEP))
                {
                    package.destination.address.zipcode = Caracteres.RemoverCaracteresEspeciais(pessoaEndereco.CEP, true);
                }
                package.destination.address.city = pessoaEndereco.Municipio.Nome;

                // All items go into this single volume in Sequencial order, each with its name and
                // line total; quantity is not sent.
                volumes volume = new AtivMob.Domain.volumes();
                foreach (var movimentoItem in movimento.MovimentoItem.OrderBy(o => o.Sequencial))
                {
                    products item = new AtivMob.Domain.products();
                    item.description = movimentoItem.Item.Nome;
                    item.price = movimentoItem.ValorTotal;
                    volume.products.Add(item);
                }

                package.volumes.Add(volume);
                ativmobOrder.packages.Add(package);

                retorno.Result = ativmobOrder;
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }
    }
}
