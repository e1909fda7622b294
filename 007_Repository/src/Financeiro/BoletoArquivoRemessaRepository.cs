/*
 * Builds bank remittance (.rem) files for batches of boletos and keeps the batch record in step
 * with them. Salvar checks permission and copies the collector account's bank data onto the batch.
 * It then validates each boleto, marks it as sent and sums the total before calling
 * GerarArquivoRemessa. GerarArquivoRemessa turns the items into Boleto2Net titles, and
 * GeraArquivoRemessa writes them to disk. ExcluirArquivo reopens a batch's boletos and then
 * deletes the batch; both write methods run inside a transaction on the shared context.
 */
using Boleto2Net;
using FiscalBr.EFDFiscal;
using Models;
using Models.Financeiro;
using System;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using System.IO;

namespace Repository.Financeiro
{
    public class BoletoArquivoRemessaRepository : GenericRepository<BoletoArquivoRemessa>
    {
        public BoletoArquivoRemessaRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Converts the batch items into Boleto2Net titles and returns the name of the written
        /// file. It needs the batch's agency, account, check digits and
        /// ContaFinanceiraAgenteCobrador already set, and each item's Boleto loaded, as Salvar
        /// arranges before calling it.
        /// </summary>
        public string GerarArquivoRemessa(BoletoArquivoRemessa boletoArquivo, string caminho)
        {
            // An empty item collection stops here, before ElementAt(0) below would fail.
            if (!boletoArquivo.BoletoArquivoRemessaItem.Any())
            {
                throw new Exception("Nenhum boleto selecionado");
            }

            // The bank of the first item's boleto picks the Boleto2Net bank implementation for the
            // whole file; the banks of the other items are not compared.
            Models.dbo.Banco objBanco = boletoArquivo.BoletoArquivoRemessaItem.ToList().ElementAt(0).Boleto.Banco;
            IBanco banco = Boleto2Net.Banco.Instancia(Convert.ToInt32(objBanco.Codigo));

            Cedente cedente = null;
            Boletos boletos = new Boletos();

            BoletoRepository boletoRepository = new BoletoRepository(context);
            string carteira = "";

            // A fixed portfolio variation is used only when the bank code converts to 1; for every
            // other bank the variation stays empty.
            if (Convert.ToInt32(objBanco.Codigo) == 1)
            {
                carteira = "019";
            }

            // A new account and cedente are built for each item, but the IBanco instance is
            // shared, so each pass replaces banco.Cedente before that item's title is created from
            // it.
            foreach (BoletoArquivoRemessaItem item in boletoArquivo.BoletoArquivoRemessaItem)
            {
                ContaBancaria contaBancaria = new ContaBancaria();
                cedente = new Cedente();

                contaBancaria.Agencia = boletoArquivo.Agencia;
                contaBancaria.DigitoAgencia = boletoArquivo.AgenciaDV;
                contaBancaria.Conta = boletoArquivo.Conta;
                contaBancaria.DigitoConta = boletoArquivo.ContaDV;
                contaBancaria.CarteiraPadrao = boletoArquivo.ContaFinanceiraAgenteCobrador.Carteira;

                contaBancaria.VariacaoCarteiraPadrao = carteira;
                contaBancaria.TipoCarteiraPadrao = TipoCarteira.CarteiraCobrancaSimples;
                contaBancaria.TipoFormaCadastramento = TipoFormaCadastramento.ComRegistro;
                contaBancaria.TipoImpressaoBoleto = TipoImpressaoBoleto.Empresa;


                cedente.ContaBancaria = contaBancaria;
                cedente.CPFCNPJ = item.Boleto.CedenteDocumento;
                cedente.Nome = item.Boleto.CedenteNome;
                cedente.Codigo = boletoArquivo.ContaFinanceiraAgenteCobrador.Cedente;
                banco.Cedente = cedente;
                banco.FormataCedente();

                Boleto2Net.Boleto boleto = new Boleto2Net.Boleto(banco);

                boleto.DataProcessamento = item.Boleto.Emissao;
                boleto.DataVencimento = item.Boleto.Vencimento;
                boleto.Carteira = item.Boleto.Carteira;

                // Slashes and hyphens are removed, so a stored value such as 12/3456-7 becomes
                // 1234567; the same stripped text is also used as the document number. A null
                // NossoNumero throws here.
                boleto.NossoNumero = item.Boleto.NossoNumero.Replace("/", "").Replace("-", "");
                boleto.NumeroDocumento = item.Boleto.NossoNumero.Replace("/", "").Replace("-", "");

                boleto.Banco.FormataNossoNumero(boleto);

                boleto.EspecieDocumento = TipoEspecieDocumento.DM;

                boleto.Sacado = boletoRepository.GerarSacado(item.Boleto.Pessoa);
                boleto.ValorTitulo = item.Boleto.Valor;

                boleto.ValidarDados();
                boletos.Add(boleto);
            }

            // The cedente passed on is the one built in the last pass of the loop; the bank code
            // is converted again so it can become part of the file name.
            return GeraArquivoRemessa(banco, cedente, boletos, boletoArquivo.Layout, Convert.ToInt32(objBanco.Codigo), caminho);
        }

        /// <summary>
        /// Writes the titles in the layout named by layout and returns only the file name, not the
        /// full path. Any value other than exactly CNAB240, compared case-sensitively, selects
        /// CNAB400.
        /// </summary>
        public string GeraArquivoRemessa(IBanco banco, Cedente cedente, Boletos boletos, string layout, int bancoID, string caminho)
        {
            try
            {
                //Gravação do arquivo..
                TipoArquivo tipoArquivo = (layout.Equals("CNAB240") ? TipoArquivo.CNAB240 : TipoArquivo.CNAB400);
                // For layout CNAB240 and bank 1 the name is RemessaCNAB2401, then the local time
                // as fourteen digits (day, month, year, hour, minute, second), then .rem; two
                // calls in the same second for the same bank and layout get the same name.
                string nomeArquivo = string.Format("{0}{1}{2}.rem", (layout.Equals("CNAB240") ? "RemessaCNAB240" : "RemessaCNAB400"), bancoID, DateTime.Now.ToString("ddMMyyyyHHmmss"));

                // FileMode.Create replaces any existing file of that name, and the directory in
                // caminho must already exist.
                Stream arquivoRemessa = new FileStream(caminho + "\\" + nomeArquivo, FileMode.Create, FileAccess.ReadWrite);
                ArquivoRemessa arquivo = new ArquivoRemessa(banco, tipoArquivo, 1);
                arquivo.GerarArquivoRemessa(boletos, arquivoRemessa);

                return nomeArquivo;
            }
            catch (Exception ex)
            {
                // The caught exception is replaced by a new Exception that holds only the message
                // text built by InnerException.Exception, so the original type and stack trace are
                // not passed on.
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Validates and records a new remittance batch, then writes its file. Any exception before
        /// Commit leaves the database changes uncommitted. The file written by GerarArquivoRemessa
        /// is not removed when a later step fails.
        /// </summary>
        public void Salvar(BoletoArquivoRemessa boletoArquivoRemessa, string caminho, Models.Seguranca.Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    Seguranca.AutorizacaoRepository autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);

                    // Permission is checked against the creation route for the user's permission
                    // group before any data is changed.
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ArquivoRemessa/Novo"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    boletoArquivoRemessa.Empresa = usuario.Empresa;
                    boletoArquivoRemessa.EmpresaID = usuario.EmpresaID;
                    boletoArquivoRemessa.EstabelecimentoID = usuario.EstabelecimentoID;

                    if (boletoArquivoRemessa.BoletoArquivoRemessaItem.Count == 0)
                    {
                        throw new Exception("Nenhuma conta selecionada");
                    }

                    ContaFinanceiraAgenteCobradorRepository contaFinanceiraAgenteCobradorRepository = new ContaFinanceiraAgenteCobradorRepository(context);
                    ContaFinanceiraAgenteCobrador caa = contaFinanceiraAgenteCobradorRepository.ObterPorId(boletoArquivoRemessa.ContaFinanceiraAgenteCobradorID);

                    // A collector account whose financial account belongs to another company gets
                    // the same message as a missing one.
                    if (caa == null || caa.ContaFinanceira.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Forma de Pagamento não encontrado");
                    }

                    boletoArquivoRemessa.ContaFinanceiraAgenteCobrador = caa;

                    boletoArquivoRemessa.Agencia = caa.ContaFinanceira.ContaBancariaAgencia;
                    boletoArquivoRemessa.AgenciaDV = caa.ContaFinanceira.ContaBancariaAgenciaDV;
                    boletoArquivoRemessa.BancoID = caa.ContaFinanceira.BancoID.Value;
                    boletoArquivoRemessa.Conta = caa.ContaFinanceira.ContaBancariaConta;
                    boletoArquivoRemessa.ContaDV = caa.ContaFinanceira.ContaBancariaContaDV;
                    boletoArquivoRemessa.ContaFinanceiraID = caa.ContaFinanceiraID;

                    BoletoRepository boletoRepository = new BoletoRepository(context);

                    decimal total = new decimal();

                    foreach (BoletoArquivoRemessaItem item in boletoArquivoRemessa.BoletoArquivoRemessaItem)
                    {
                        // Each boleto is loaded again by ID rather than taken from the request. It
                        // must belong to both the user's company and the user's establishment.
                        Models.Financeiro.Boleto boleto = boletoRepository.ObterPorId(item.BoletoID);

                        if (boleto == null || boleto.EmpresaID != usuario.EmpresaID || boleto.EstabelecimentoID != usuario.EstabelecimentoID)
                        {
                            throw new Exception("Boleto não encontrado");
                        }
                        // Only open boletos can join a batch. The new situation set below stops
                        // the same boleto from entering a later batch.
                        if (boleto.Situacao != (byte)Enumerador.Financeiro.BoletoSituacao.Aberto)
                        {
                            throw new Exception("Boleto não se encontra aberta");
                        }

                        boleto.Situacao = (byte)Enumerador.Financeiro.BoletoSituacao.GeradoArquivoRemessa;
                        item.Boleto = boleto;

                        total = (total + boleto.Valor);
                    }

                    boletoArquivoRemessa.Total = total;
                    boletoArquivoRemessa.Arquivo = GerarArquivoRemessa(boletoArquivoRemessa, caminho);

                    Novo(boletoArquivoRemessa, usuario);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a remittance batch and returns its boletos to the open state so they can be sent
        /// again. The batch must arrive with its items and their Boleto loaded, because each
        /// boleto's situation is read and changed.
        /// </summary>
        public void ExcluirArquivo(BoletoArquivoRemessa boletoArquivoRemessa, Models.Seguranca.Usuario usuario)
        {
            using (var trans = context.Database.BeginTransaction())
            {
                try
                {
                    Seguranca.AutorizacaoRepository autorizacaoRepository = new Seguranca.AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ArquivoRemessa/Excluir"))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    foreach (BoletoArquivoRemessaItem boleto in boletoArquivoRemessa.BoletoArquivoRemessaItem)
                    {

                        // One paid boleto stops the whole deletion. Items reset earlier in the
                        // loop are never committed, because the transaction is not committed.
                        if (boleto.Boleto.Situacao == (byte)Enumerador.Financeiro.BoletoSituacao.Pago)
                        {
                            throw new Exception("Existe boleto com situação paga, por isso não é permitido excluir o arquivo remessa");
                        }

                        // Every boleto that is not paid goes back to Aberto, whatever its previous
                        // situation.
                        boleto.Boleto.Situacao = (byte)Enumerador.Financeiro.BoletoSituacao.Aberto;
                    }

                    Excluir(boletoArquivoRemessa, usuario);
                    context.SaveChanges();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }
    }
}
