/*
 * Generates an EFD ICMS/IPI text file for one establishment and one month, and records the run
 * inside a single database transaction. Salvar validates the request and gathers the period's
 * documents, positive stock balances and the chosen inventory. It then calls the block builders in
 * file order: 0, B (end year 2019 or later), C, D, E, G, H, K, 1 and 9. Each builder appends one
 * line per register to the shared EFD_ICMSIPI list and raises that register's counter in qdeSPED.
 * Closing records sum their block's counters, and block 9 reads every counter, so it must run
 * last. Block C collects payment totals that block 1 writes as 1601 records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using FiscalBr.EFDFiscal.Bloco0;
using FiscalBr.EFDFiscal.BlocoB;
using FiscalBr.EFDFiscal.BlocoC;
using FiscalBr.EFDFiscal.BlocoD;
using FiscalBr.EFDFiscal.BlocoE;
using FiscalBr.EFDFiscal.BlocoG;
using FiscalBr.EFDFiscal.BlocoH;
using FiscalBr.EFDFiscal.BlocoK;
using FiscalBr.EFDFiscal.Bloco1;
using FiscalBr.EFDFiscal.Bloco9;
using FiscalBr.Common;
using FiscalBr.Common.Sped;
using Infra.Extensions;
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using Models.Sped;
using Repository.Movimentacao;
using Repository.Estoque;
using ViewModels.Fiscal;
using Repository.dbo;
using Models.dbo;
using ViewModels.Movimentacao;
using Repository.Seguranca;
using Repository.Sped;
using NLog;
using EFD_ICMSIPI_Bloco1_1601 = ViewModels.Fiscal.EFD_ICMSIPI_Bloco1.EFD_ICMSIPI_Bloco1_1601;

namespace Repository.Fiscal
{
    /// <summary>
    /// Each Salvar call rebuilds EFD_ICMSIPI, errosEncontrados and qdeSPED, and the private block
    /// builders read and write them as they go. Two Salvar calls on the same instance must
    /// therefore not overlap, and no builder may run before Salvar and CriaBloco0 have set that
    /// state up.
    /// </summary>
    public class SPEDFiscalRepository : GenericRepository<SPEDFiscal>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the file's lines in output order. CriaBloco0 replaces it with a new list, every
        /// later builder appends to it, and Salvar writes it to disk unchanged, so the order of
        /// builder calls is the order of blocks in the file.
        /// </summary>
        private List<string> EFD_ICMSIPI;
        /// <summary>
        /// Receives the out value of every EscreverCampos call. Each call replaces the previous
        /// value, so after a run it holds only what the last written register reported. CriaBloco0
        /// resets it to empty at the start.
        /// </summary>
        private string errosEncontrados;
        /// <summary>
        /// Holds per-register line counters, grouped by block. A counter is raised once for every
        /// line of that register that is appended. The closing records (0990, C990, the 9900 lines,
        /// 9999 and the others) are computed from these counts, so a line added without its
        /// increment, or an increment without its line, makes the totals disagree with the file.
        /// Salvar creates a fresh instance for each run.
        /// </summary>
        private EFD_ICMSIPI_Qde qdeSPED;

        public SPEDFiscalRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Validates the request, builds the whole file in memory, writes it under sped.Caminho and
        /// persists the SPEDFiscal record, all before committing. An exception in validation,
        /// document loading or a block builder (such as the missing-CFOP check in block C) happens
        /// before File.WriteAllLines, so no file is written and nothing is committed. A failure in
        /// Novo or Commit happens after the file is already on disk.
        /// </summary>
        public void Salvar(SPEDFiscal sped, Usuario usuario)
        {
            // The transaction covers the reads made through the other repositories that share this
            // context, and the Novo call. Commit is reached only after every block has been built
            // and the file written.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository CredencialRepository = new AutorizacaoRepository(this.context);

                    // The checks run in this order, and the first failure ends the call: both
                    // dates set (DateTime.MinValue counts as unset), an accountant chosen, start
                    // not after end, same month, and an inventory chosen when GerarInventario is
                    // on. The accountant ID is required because CriaBloco0 loads that person for
                    // register 0100.
                    if (sped.Inicio == DateTime.MinValue)
                    {
                        throw new Exception("Campo Inicio Obrigatório");
                    }

                    if (sped.Fim == DateTime.MinValue)
                    {
                        throw new Exception("Campo Término Obrigatório");
                    }

                    if (sped.ContadorID == 0)
                    {
                        throw new Exception("Campo Contador Obrigatório");
                    }

                    if (sped.Inicio > sped.Fim)
                    {
                        throw new Exception("A data de término deve ser maior que a data de início. Verifique esta informação e depois tente novamente.");
                    }

                    // Only the Month components of the two dates are compared. Together with the
                    // earlier Inicio <= Fim check, a period from the 1st to the 31st of one month
                    // passes, while the 25th of one month to the 5th of the next is rejected.
                    if (sped.Inicio.Month != sped.Fim.Month)
                    {
                        throw new Exception("Os período selecionado estão em meses diferentes. Verifique a informação e depois tente novamente.");
                    }

                    // An InventarioID that is null or 0 counts as not chosen. Blocks 0 and H load
                    // the inventory from InventarioID whatever GerarInventario says, so this check
                    // only makes the flag require an ID.
                    if (sped.GerarInventario && (!sped.InventarioID.HasValue || sped.InventarioID == 0))
                    {
                        throw new Exception("Seleciona o inventário");
                    }

                    DocumentoRepository repDocumento = new DocumentoRepository(this.context);

                    List<Documento> documentos = new List<Documento>();

                    // Entradas and Saidas choose which repository query supplies the documents.
                    // Both flags use the combined fiscal-movement query; a single flag uses either
                    // the entry-only query or the exit query. With neither flag the list stays
                    // empty, so block 0 lists no document participants and block C writes no C100
                    // or C800 and marks C001 as having no data.
                    if (sped.Entradas && sped.Saidas)
                    {
                        documentos = repDocumento.GetPeriodoPorMovimentoFiscalSPED(sped.Inicio, sped.Fim, sped.EmpresaID, sped.EstabelecimentoID).ToList();
                    }
                    else if (sped.Entradas)
                    {
                        documentos = repDocumento.GetPeriodoPorMovimentoFiscalSPEDEntrada(sped.Inicio, sped.Fim, sped.EmpresaID, sped.EstabelecimentoID).ToList();
                    }
                    else if (sped.Saidas)
                    {
                        documentos = repDocumento.GetPeriodoPorEmissaoSPEDSaida(sped.Inicio, sped.Fim, sped.EmpresaID, sped.EstabelecimentoID).ToList();
                    }

                    FechamentoRepository repFechamento = new FechamentoRepository(context);

                    ItemRepository repProduto = new ItemRepository(context);
                    // Builds the block K stock snapshot. For every active, stock-moving product of
                    // the company, the stock at the end date is queried one product at a time.
                    // Only positive balances are kept, and each one twice: as the full Item for
                    // the 0200 product list in block 0, and as a ProdutoViewModel with code and
                    // quantity for K200. With BlocoK off both lists stay empty, and block K is
                    // written without data.
                    var produtos = repProduto.ObterTodosProdutosAtivosMovimentaEstoque(sped.EmpresaID);
                    List<ProdutoViewModel> produtosBlocoK = new List<ProdutoViewModel>();
                    List<Item> itensBlocoK = new List<Item>();

                    if (sped.BlocoK)
                    {
                        foreach (var produto in produtos)
                        {
                            var estoque = repFechamento.GetConsultaEstoqueQde(sped.EmpresaID, sped.EstabelecimentoID, 0, produto.ID, sped.Fim);

                            // For example, a product with a balance of 12.5 at Fim enters both
                            // lists with Quantidade 12.5. A balance of 0 or a negative balance
                            // leaves the product out of block K.
                            if (estoque > 0)
                            {
                                Models.Movimentacao.Item item = repProduto.ObterPorId(produto.ID);
                                itensBlocoK.Add(item);
                                produtosBlocoK.Add(new ProdutoViewModel { Codigo = item.Codigo, ID = produto.ID, Quantidade = estoque });
                            }
                        }
                    }

                    // The name is the start date as ToShortDateString gives it under the current
                    // culture, with every '/' turned into '_', followed by the current hour,
                    // minute and second without zero padding. For example, a dd/MM/yyyy short date
                    // at 14:05:09 gives dd_MM_yyyy_14_5_9.txt. Two runs with the same start date
                    // in the same second produce the same name, and File.WriteAllLines overwrites
                    // an existing file.
                    string nomeArquivo = (sped.Inicio.ToShortDateString().Replace('/', '_') + "_" + string.Format("{0}_{1}_{2}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second)).Trim() + ".txt";

                    var repEstabelecimento = new EstabelecimentoRepository(context);

                    // Holds the establishment's current tax regime. Block C reads its
                    // ContribuinteICMS and ContribuinteIPI flags to decide whether ST and IPI
                    // amounts get their own fields or are folded into item and merchandise values.
                    var regimeAtual = repEstabelecimento.RegimeAtual(sped.Estabelecimento);

                    // A fresh counter set for each run, so no total carries over from an earlier
                    // call on the same instance.
                    qdeSPED = new EFD_ICMSIPI_Qde();

                    // CriaBlocoC fills this list with one entry per payment participant, and
                    // CriaBloco1 reads it for register 1601 and the IndCart flag. This is why
                    // block C must run before block 1.
                    List<EFD_ICMSIPI_Bloco1_1601> documentoFormaPagamento1601 = new List<EFD_ICMSIPI_Bloco1_1601>();

                    // CriaBloco0 must run first because it creates the EFD_ICMSIPI list and resets
                    // errosEncontrados. Any block built before it would be lost when the list is
                    // replaced.
                    CriaBloco0(sped, documentos, usuario, itensBlocoK);

                    // Block B is written only when the end year is 2019 or later. Block 9 emits
                    // the B001 and B990 totals only when their counters are above zero, so the
                    // file stays consistent either way.
                    if (sped.Fim.Year >= 2019)
                    {
                        CriaBlocoB(sped);
                    }

                    CriaBlocoC(sped, documentos, usuario, regimeAtual, ref documentoFormaPagamento1601);
                    CriaBlocoD(sped);
                    CriaBlocoE(sped, usuario);
                    CriaBlocoG(sped);
                    CriaBlocoH(sped);
                    CriaBlocoK(sped, produtosBlocoK);
                    CriaBloco1(sped, documentoFormaPagamento1601);
                    // Block 9 must be last: its 9900 lines and the 9999 total read the counters of
                    // every block written before it.
                    CriaBloco9(sped);

                    // Path.Combine joins the directory held in sped.Caminho with the generated
                    // name. After the write, Caminho is overwritten with the bare name, so the
                    // record saved by Novo keeps only the file name, not the directory.
                    File.WriteAllLines(Path.Combine(sped.Caminho, nomeArquivo), EFD_ICMSIPI.ToArray());
                    sped.Caminho = nomeArquivo;

                    // Persists the SPEDFiscal record through the base repository while the
                    // transaction is still open. The commit follows, and the return inside the
                    // using block leaves through the finally block.
                    Novo(sped, usuario);

                    transaction.Commit();

                    return;
                }
                catch (Exception ex)
                {
                    // Every exception, including the validation ones above, is replaced by a new
                    // Exception whose message the InnerException helper builds from the caught
                    // one. The new exception carries only that message, and the transaction is
                    // left uncommitted.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, true));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds block 0. It writes the opening 0000 and 0001, company data 0005 and accountant
        /// 0100. Then come one 0150 per participant, one 0190 per unit, one 0200 per product with
        /// its 0220 conversions, one 0450 per complementary text, and the 0990 count. Participants,
        /// units and products are pooled from the period's documents, the chosen inventory and the
        /// block K list, and each pool is deduplicated before writing. It also initialises the
        /// shared line list.
        /// </summary>
        private void CriaBloco0(SPEDFiscal sped, List<Documento> fdocumentos, Usuario usuario, List<Item> produtosBlocoK)
        {
            this.EFD_ICMSIPI = new List<string>();

            errosEncontrados = string.Empty;

            // Register 0000 takes the period from the request and the identity data from the
            // signed-in user's company and establishment, not from the record's EmpresaID or
            // EstabelecimentoID. CNPJ, IE and IM pass through SomenteNumero. A null IE or IM, or a
            // null Municipio for CodMun, becomes an empty string.
            Registro0000 bloco0 = new Registro0000();
            bloco0.DtIni = Convert.ToDateTime(sped.Inicio);
            bloco0.DtFin = Convert.ToDateTime(sped.Fim);

            // The layout version is chosen from the year of the end date. A year outside 2018–2025
            // leaves CodVer at its default value.
            if (bloco0.DtFin.Year == 2018)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0012;
            }
            else if (bloco0.DtFin.Year == 2019)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0013;
            }
            else if (bloco0.DtFin.Year == 2020)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0014;
            }
            else if (bloco0.DtFin.Year == 2021)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0015;
            }
            else if (bloco0.DtFin.Year == 2022)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0016;
            }
            else if (bloco0.DtFin.Year == 2023)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0017;
            }
            else if (bloco0.DtFin.Year == 2024)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0018;
            }
            else if (bloco0.DtFin.Year == 2025)
            {
                bloco0.CodVer = CodigoVersaoLeiaute.versao_0019;
            }

            // Purpose, profile and activity are the same constants for every file (original
            // submission, profile A, activity 'outros'); none of them depends on the request.
            bloco0.CodFin = IndCodFinalidadeArquivo.remessaDoArquivoOriginal;
            bloco0.Nome = usuario.Empresa.RazaoSocial;
            bloco0.Cnpj = usuario.Estabelecimento.CNPJCompleto.SomenteNumero();
            bloco0.Cpf = "";
            bloco0.Uf = usuario.Estabelecimento.Municipio.UF.Sigla;
            bloco0.Ie = (usuario.Estabelecimento.IE != null) ? usuario.Estabelecimento.IE.SomenteNumero() : "";
            bloco0.CodMun = (usuario.Estabelecimento.Municipio != null) ? usuario.Estabelecimento.MunicipioID.ToString() : "";
            bloco0.Im = (usuario.Estabelecimento.IM != null) ? usuario.Estabelecimento.IM.SomenteNumero() : "";
            bloco0.Suframa = "";
            bloco0.IndPerfil = IndPerfilArquivo.A;
            bloco0.IndAtiv = IndTipoAtividade.outros;

            qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0000++;
            // Every register in this class follows this pattern: raise the register's counter,
            // then append the line that EscreverCampos produces from the register object, the
            // start date and the true flag. Keeping the two steps together is what makes 0990 and
            // the block 9 totals match the file.
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco0, out this.errosEncontrados, sped.Inicio, true));

            var bloco0001 = new Registro0001();
            // Manter bloco aberto para as atividades deste estabelecimento
            bloco0001.IndMov = (IndMovimento.BlocoComDados);
            qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0001++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco0001, out this.errosEncontrados, sped.Inicio, true));

            // Only the contact and the e-mail flagged Principal are used. When either is missing,
            // the fields it would fill become empty strings.
            var contato = usuario.Estabelecimento.EstabelecimentoContato.FirstOrDefault(x => x.Principal);
            var email = usuario.Estabelecimento.EstabelecimentoEmail.FirstOrDefault(x => x.Principal);

            Registro0005 bloco0005 = new Registro0005();
            bloco0005.Fantasia = usuario.Estabelecimento.Nome;
            bloco0005.Cep = usuario.Estabelecimento.CEP.SomenteNumero();
            bloco0005.End = usuario.Estabelecimento.Logradouro;
            bloco0005.Num = usuario.Estabelecimento.Numero.ToString();
            bloco0005.Compl = usuario.Estabelecimento.Complemento;
            bloco0005.Bairro = usuario.Estabelecimento.Bairro;
            // Fone and Fax both take the principal contact's Telefone, so the two fields always
            // carry the same number.
            bloco0005.Fone = (contato != null) ? contato.Telefone : "";
            bloco0005.Fax = (contato != null) ? contato.Telefone : "";
            bloco0005.Email = (email != null) ? email.Email : "";

            qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0005++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco0005, out this.errosEncontrados, sped.Inicio, true));

            var repPessoa = new PessoaRepository(context);

            // The accountant is loaded by ContadorID, which Salvar has already checked is not 0.
            // CPF and CNPJ are reduced to digits when present, and a null CRC becomes an empty
            // string.
            Models.dbo.Pessoa pessoa = repPessoa.ObterPorId(sped.ContadorID);
            var Reg0100 = new Registro0100();
            Reg0100.Nome = pessoa.Nome;
            Reg0100.Cpf = (pessoa.CPF != null) ? pessoa.CPF.SomenteNumero() : "";
            Reg0100.Crc = pessoa.CRC ?? "";
            Reg0100.Cnpj = (pessoa.CNPJ != null) ? pessoa.CNPJ.SomenteNumero() : "";

            // Only an address of type Principal fills the 0100 address fields; without one they
            // stay unset. Register 0150 below, by contrast, falls back to a Comercial address.
            var endereco = pessoa.PessoaEndereco.FirstOrDefault(x=> x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal);

            if(endereco != null)
            {
                Reg0100.Cep = endereco.CEP.SomenteNumero();
                Reg0100.End = endereco.Logradouro;
                Reg0100.Num = endereco.Numero;
                Reg0100.Compl = endereco.Complemento;
                Reg0100.Bairro = endereco.Bairro;
                Reg0100.CodMun = (endereco.Municipio != null) ? endereco.MunicipioID.ToString() : "";
            }

            // The first contact with Tipo 1 supplies the phone number, reduced to digits, and the
            // first contact with Tipo 3 supplies the e-mail. Fax is always empty.
            var telefone = pessoa.PessoaContato.FirstOrDefault(x => x.Tipo == 1);

            if (telefone != null)
            {
                Reg0100.Fone = telefone.Descricao.SomenteNumero();
            }

            Reg0100.Fax = "";

            var emailContador = pessoa.PessoaContato.FirstOrDefault(x => x.Tipo == 3);

            if (emailContador != null)
            {
                Reg0100.Email = emailContador.Descricao;
            }

            qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0100++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(Reg0100, out this.errosEncontrados, sped.Inicio, true));

            var RegistroParticipante1 = new DocumentoRepository(context);
            List<Pessoa> pessoas = new List<Pessoa>();

            // The participant list starts with the persons the document repository returns for the
            // period's documents and is extended below. Each entry becomes one 0150 line.
            pessoas = RegistroParticipante1.GetPessoaPorEmissao(fdocumentos).ToList();

            // For documents with TipoEmissao 0, the persons linked to payment methods of Tipo 1 or
            // 7 are added as participants, because block C uses their codes in the 1601 totals. A
            // person is added only when no listed participant has the same Codigo. The outer check
            // also accepts Tipo 4, but only Tipo 1 and 7 methods are walked, so a document whose
            // only methods are Tipo 4 adds nobody.
            foreach (var doc in fdocumentos)
            {
                if (doc.TipoEmissao == 0)
                {
                    if (doc.DocumentoFormaPagamento.Any(a => a.FormaPagamento.Tipo == 1 || a.FormaPagamento.Tipo == 7 || a.FormaPagamento.Tipo == 4))
                    {
                        foreach (var docformapagamento in doc.DocumentoFormaPagamento.Where(a => a.FormaPagamento.Tipo == 1 || a.FormaPagamento.Tipo == 7))
                        {
                            if (docformapagamento.FormaPagamento.PessoaID.HasValue)
                            {
                                if (pessoas.FirstOrDefault(x => x.Codigo == docformapagamento.FormaPagamento.Pessoa.Codigo) == null)
                                {
                                    pessoas.Add(docformapagamento.FormaPagamento.Pessoa);
                                }
                            }
                        }
                    }
                }
            }


            foreach (var p in pessoas)
            {
                var Registro0150 = new Registro0150();

                // The Principal address is preferred. When there is none, the first Comercial
                // address is used; with neither, the address fields are left unset.
                endereco = (p.PessoaEndereco.Any(x => x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal)) ? p.PessoaEndereco.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal) : p.PessoaEndereco.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Comercial);

                Registro0150.CodPart = p.Codigo;
                // RazaoSocial takes precedence over Nome when it is neither null nor empty.
                // CodPais is the same fixed code for every participant.
                Registro0150.Nome = (string.IsNullOrEmpty(p.RazaoSocial)) ? p.Nome : p.RazaoSocial;
                Registro0150.CodPais = "1058"; 

                // A Tipo 2 person with a CNPJ gets CNPJ, IE (digits, when present) and Suframa
                // (empty when null). Any other person with a non-empty CPF gets the CPF digits, so
                // a Tipo 2 person without a CNPJ falls through to the CPF branch. Example: Tipo 2
                // with CNPJ set and IE null gives Cnpj filled, Ie unset and Cpf unset.
                if (p.Tipo == 2 && p.CNPJ != null)
                {
                    Registro0150.Cnpj = p.CNPJ.SomenteNumero();

                    if (p.IE != null) Registro0150.Ie = p.IE.SomenteNumero();

                    Registro0150.Suframa = p.Suframa ?? "";
                }
                else if (!string.IsNullOrEmpty(p.CPF))
                {
                    Registro0150.Cpf = p.CPF.SomenteNumero();

                }
                // CodMun is the MunicipioID of the chosen address, and the text fields turn null
                // into empty strings.
                if (endereco != null)
                {
                    Registro0150.CodMun = endereco.MunicipioID.ToString();
                    Registro0150.End = endereco.Logradouro ?? "";
                    Registro0150.Num = endereco.Numero ?? "";
                    Registro0150.Compl = endereco.Complemento ?? "";
                    Registro0150.Bairro = endereco.Bairro ?? "";
                }

                qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0150++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(Registro0150, out this.errosEncontrados, sped.Inicio, true));
            }

            var UnidaDeMedidaPorDocumento = new List<Medida>();

            // Builds the unit pool for 0190 from three sources: the units of the period's
            // documents; the inventory's units when an inventory is loaded; and, added below, any
            // unit an issued item uses that differs from its product's principal unit.
            var UnidadeMedidaDocumento = RegistroParticipante1.GetMedidaPorEmissao(fdocumentos);

            UnidaDeMedidaPorDocumento.AddRange(UnidadeMedidaDocumento);

            var invRepository = new InventarioRepository(context);

            Inventario inventario = null;

            // A value in InventarioID is enough to load the inventory here, whatever
            // GerarInventario says. When ObterPorId returns null, the inventory units and products
            // are simply skipped.
            if (sped.InventarioID.HasValue)
            {
                inventario = invRepository.ObterPorId(sped.InventarioID);
            }

            if (inventario != null)
            {
                var UnidaDeMedidaInventario = invRepository.GetMedidaPorInventario(inventario);

                UnidaDeMedidaPorDocumento.AddRange(UnidaDeMedidaInventario);
            }

            var UnidadeMedidaDocumentoDiferenteMedidaPrincipalProduto = new List<DocumentoItem>();
            if (UnidaDeMedidaPorDocumento != null)
            {
                // Documents with a Situacao other than 5, TipoEmissao 1 and a Modelo other than 59
                // are scanned item by item. When an item's unit differs from its product's
                // principal unit, that unit joins the 0190 pool, and the item is kept so a 0220
                // conversion can be written under the product. The comparison reads the principal
                // unit's MedidaID directly, so it expects every such product to have a principal
                // unit.
                foreach (var doc in fdocumentos.Where(x=> x.Situacao != 5 && x.TipoEmissao == 1 && x.Modelo != "59"))
                {
                    foreach (var item in doc.DocumentoItem)
                    {
                        var p = item.Item.ItemMedida.FirstOrDefault(m => m.Principal);

                        if (item.MedidaID != p.MedidaID)
                        {
                            UnidaDeMedidaPorDocumento.Add(item.Medida);
                            UnidadeMedidaDocumentoDiferenteMedidaPrincipalProduto.Add(item);
                        }
                    }
                }
            }
            // Units are deduplicated by the pair of Nome and Sigla after nulls are dropped, and
            // each group becomes a new Medida carrying only those two fields. Example:
            // 'UN'/'Unidade' from two documents and again from the inventory yields one 0190 line,
            // while 'UN'/'Unid.' adds a second line because the names differ.
            var MedidaAgrupada = UnidaDeMedidaPorDocumento
                .Where(w => w != null)
                .GroupBy(s => new { s.Nome, s.Sigla })
                .Select(s => new Medida
                    {
                        Sigla = s.Key.Sigla,
                        Nome = s.Key.Nome
                    })
                .ToList();

            foreach (var um in MedidaAgrupada)
            {
                var medida = new Registro0190();
                medida.Unid = um.Sigla;
                medida.Descr = um.Nome;

                qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0190++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(medida, out this.errosEncontrados, sped.Inicio, true));
            }

            var produtosAgrupado = new List<Item>();
            // Builds the product pool for 0200 from the items of the period's documents, the block
            // K items with positive stock, and the inventory's items.
            var ProdutosPorDocumento = RegistroParticipante1.GetItemPorEmissao(fdocumentos);

            produtosAgrupado.AddRange(ProdutosPorDocumento);

            if (produtosBlocoK.Any())
                produtosAgrupado.AddRange(produtosBlocoK);

            var itemRepository = new ItemRepository(this.context);

            if (inventario != null)
            {
                var ProdutosDeInventario = invRepository.GetItemInventario(inventario);

                produtosAgrupado.AddRange(ProdutosDeInventario);
            }

            // Products are deduplicated by Codigo and Nome, and the first item of each group is
            // written. The 0200 description is read from Descricao, which is not part of that
            // grouping key.
            var agrupado = produtosAgrupado.GroupBy(s => new { s.Codigo, s.Nome }).Select(s => s.FirstOrDefault()).ToList();
            foreach (var produto in agrupado.ToList())
            {
                var Registro0200 = new Registro0200();
                Registro0200.CodItem = produto.Codigo;
                // Pipe characters are stripped from the description because the EFD line format
                // uses '|' to separate fields; a pipe left in the text would shift every field
                // after it.
                Registro0200.DescrItem = produto.Descricao.Replace("|", "");
                var gtin = produto.ItemGTIN.FirstOrDefault(x => x.Principal);
                Registro0200.CodBarra = (gtin != null) ? gtin.Codigo.SomenteNumero() : "";
                var medidaprincipal = produto.ItemMedida.FirstOrDefault(x => x.Principal);
                // The principal GTIN supplies the barcode digits, and the principal unit's Sigla
                // supplies the inventory unit. The unit defaults to 'UN' when the product has no
                // principal unit.
                Registro0200.UnidInv = (medidaprincipal != null) ? medidaprincipal.Medida.Sigla : "UN";
                // Item type, genre code and ICMS rate are the same constants for every product;
                // none is read from the item.
                Registro0200.TipoItem = "00";
                // The NCM code is converted to text and left-padded with zeros to eight
                // characters, so a code of 1234567 becomes 01234567. A product without an NCM gets
                // an empty string.
                Registro0200.CodNcm = (produto.NCM != null) ? produto.NCM.Codigo.ToString().PadLeft(8, '0') : "";
                Registro0200.CodGen = "30";
                Registro0200.AliqIcms = 17.00M;
                qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0200++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(Registro0200, out this.errosEncontrados, sped.Inicio, true));


                // 0220 conversions are written only when the period has documents. The kept items
                // of this product whose unit differs from the principal one are grouped by factor
                // and unit, so the same unit with two different factors forms two groups.
                if (fdocumentos.Count() > 0)
                {
                    var Registro0220 = UnidadeMedidaDocumentoDiferenteMedidaPrincipalProduto.Where(w => w.ItemID == produto.ID && w.Medida != null)
                    .GroupBy(g => new
                    {
                        g.Fator,
                        g.Medida.Sigla
                    })
                    .Select(g => new
                    {
                        Sigla = g.Key.Sigla,
                        Fator = g.Key.Fator,
                        Qtde = g.Count()
                    });

                    if (Registro0220 != null)
                    {

                        var Registro0220Cadastrado = new List<FiscalBr.EFDFiscal.Bloco0.Registro0220>();
                        foreach (var item in Registro0220.ToList())
                        {

                            // A group is written only when its unit is not the principal one and
                            // has not yet been written for this product, so the first group seen
                            // for a unit decides its factor. Example: principal UN, with items in
                            // CX at factor 12 and then CX at factor 10, gives groups (12, CX) and
                            // (10, CX), and only CX with 12 is written. Registro0220Cadastrado
                            // starts empty for each product, so another product can list CX again.
                            if (produto.ItemMedida.FirstOrDefault(x => x.Principal).Medida.Sigla != item.Sigla && !Registro0220Cadastrado.Any(x => x.UnidConv == item.Sigla))
                            {
                                var reg = new FiscalBr.EFDFiscal.Bloco0.Registro0220();

                                reg.UnidConv = item.Sigla;
                                reg.FatConv = item.Fator;
                                Registro0220Cadastrado.Add(reg);
                                qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0220++;
                                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(reg, out this.errosEncontrados, sped.Inicio, true));

                            }
                        }
                    }
                }
            }

            var infoComplementarRepository = new DocumentoRepository(this.context);

            // Writes one 0450 per complementary-information entry the document repository returns
            // for the period's documents; CodInf is the entry's ID as text.
            foreach (var docInfoComplementar in infoComplementarRepository.GetInfoComplementarPorEmissao(fdocumentos))
            {
                var registro0450 = new Registro0450();
                registro0450.CodInf = docInfoComplementar.ID.ToString();
                registro0450.Txt = docInfoComplementar.Texto;

                qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0450++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(registro0450, out this.errosEncontrados, sped.Inicio, true));
            }

            // 0990 counts every line of block 0, including itself, so its own counter is raised
            // before the sum. Example: 0000, 0001, 0005 and 0100, two 0150, one 0190, three 0200,
            // no 0220 or 0450, plus 0990 gives 1+1+1+1+2+1+3+1 = 11.
            Registro0990 bloco0990 = new Registro0990();
            qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0990++;
            bloco0990.QtdLin0 = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0990
                           + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0000
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0001
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0005
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0100
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0150
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0190
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0200
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0220
                   + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0450;

            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco0990, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Block B is always written without data: B001 is marked empty, and B990 counts 2 lines,
        /// itself and B001.
        /// </summary>
        private void CriaBlocoB(SPEDFiscal sped)
        {
            RegistroB001 bloco1 = new RegistroB001();
            bloco1.IndDad = IndMovimento.BlocoSemDados;
            qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB001++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco1, out this.errosEncontrados, sped.Inicio, true));

            RegistroB990 bloco1990 = new RegistroB990();
            qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB990++;
            bloco1990.QtdLinB = qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB990
                           + qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB001;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco1990, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Writes block 9 and the file's last line. After 9001, it emits one 9900 line for each
        /// register type whose counter is above zero, in the block order 0, B, C, D, E, G, H, K, 1,
        /// 9, so a type that never appeared (C800 without cupons, B before 2019) gets no line.
        /// Every 9900 line raises the 9900 counter. Last come 9990 with the block 9 line count and
        /// 9999 with the line count of the whole file.
        /// </summary>
        private void CriaBloco9(SPEDFiscal sped)
        {
            Registro9001 bloco9 = new Registro9001();
            bloco9.IndMov = IndMovimento.BlocoComDados;
            qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9001++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco9, out this.errosEncontrados, sped.Inicio, true));

            // Totalizador do bloco 0
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0000 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0000";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0000;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0005 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0005";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0005;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0100 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0100";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0100;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));

            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0150 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0150";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0150;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0190 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0190";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0190;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0200 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0200";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0200;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0220 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0220";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0220;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0450 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0450";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0450;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "0990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }

            // Totalizador do bloco B
            if (qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "B001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }

            if (qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "B990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }



            // Totalizador do bloco C
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC100 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C100";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC100;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC170 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C170";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC170;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC800 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C800";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC800;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }

            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC850 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C850";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC850;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC190 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C190";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC190;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "C990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }



            // Blocks D, E, G, H, K and 1 follow the same rule: a counter above zero gets a 9900
            // line naming the register and its count.
            if (qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "D001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "D990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }


            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE100 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E100";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE100;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE110 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E110";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE110;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE200 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E200";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE200;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE210 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E210";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE210;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "E990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }


            if (qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "G001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "G990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }

            if (qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "H001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH005 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "H005";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH005;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH010 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "H010";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH010;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "H990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "K001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK010 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "K010";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK010;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK100 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "K100";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK100;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK200 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "K200";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK200;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "K990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }


            if (qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "1001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1010 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "1010";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1010;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1601 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "1601";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1601;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            if (qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "1990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1990;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }

            // 9001 is counted within block 9 itself and is listed here like any other register.
            if (qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9001 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "9001";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9001;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            // At this point the 9900 counter equals the number of 9900 lines already written.
            // Three more follow: this one for 9900, then one each for 9990 and 9999, so the
            // counter is raised by three before it is reported. Example: with 35 lines so far, 38
            // is written, and 38 is the final number of 9900 lines.
            if (qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;
                qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900++;
                bloco900.RegBlc = "9900";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            // The 9990 and 9999 counters are raised to one just before their own 9900 lines, so
            // those lines are always written, even though the 9990 and 9999 records themselves
            // come later.
            qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9990++;
            if (qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9990 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "9990";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9990;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }
            qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9999++;
            if (qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9999 > 0)
            {
                Registro9900 bloco900 = new Registro9900();
                bloco900.RegBlc = "9999";
                bloco900.QtdRegBlc = qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9999;

                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco900, out this.errosEncontrados, sped.Inicio, true));
            }


            // 9990 counts the lines of block 9: 9001, every 9900 line, and the 9990 and 9999
            // records. Example: with 38 lines of 9900, QtdLin9 = 1 + 1 + 38 + 1 = 41.
            Registro9990 bloco99 = new Registro9990();
            bloco99.QtdLin9 = qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9990
                           + qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9001
                   + qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9900
                           + qdeSPED.EFD_ICMSIPI_BLoco9.qdeRegistro9999;

            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco99, out this.errosEncontrados, sped.Inicio, true));

            Registro9999 bloco9999 = new Registro9999();
            // 9999 is the total line count: every counter of blocks 0, B, C, D, E, G, H, K and 1,
            // plus the block 9 count just computed. A counter added to any block must also be
            // added here, to its block's closing record and to the 9900 list, or the totals stop
            // matching the file.
            bloco9999.QtdLin = qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0000
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0001
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0005
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0100
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0150
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0190
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0200
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0220
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0450
                             + qdeSPED.EFD_ICMSIPI_BLoco0.qdeRegistro0990
                    + qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB001
                    + qdeSPED.EFD_ICMSIPI_BLocoB.qdeRegistroB990
                    + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001
                    + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC100
                    + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC170
                    + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC190
                    + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC800
                             + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC850
                             + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC990
                             + qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD001
                             + qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD990
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE001
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE100
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE110
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE200
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE210
                             + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE990
                             + qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG001
                             + qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG990
                             + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH001
                             + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH005
                             + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH010
                             + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH990
                             + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK001
                             + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK010
                             + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK100
                             + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK200
                             + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK990
                             + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1001
                             + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1010
                             + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1601
                             + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1990
                             + bloco99.QtdLin9;

            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco9999, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Writes block 1: 1001 with data, the 1010 yes/no indicators, one 1601 per payment
        /// participant collected by block C, and the 1990 count.
        /// </summary>
        private void CriaBloco1(SPEDFiscal sped, List<EFD_ICMSIPI_Bloco1_1601> documentoFormaPagamento1601)
        {
            Registro1001 bloco1 = new Registro1001();
            bloco1.IndMov = IndMovimento.BlocoComDados;
            qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1001++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(bloco1, out this.errosEncontrados, sped.Inicio, true));

            Registro1010 registroObrigatorio = new Registro1010();

            // Every indicator is 'nao' except IndCart. IndCart is 'sim' exactly when block C
            // collected at least one 1601 entry, so it always agrees with the 1601 lines written
            // below.
            registroObrigatorio.IndExp = SimOuNao.nao;
            registroObrigatorio.IndCcrf = SimOuNao.nao;
            registroObrigatorio.IndComb = SimOuNao.nao;
            registroObrigatorio.IndUsina = SimOuNao.nao;
            registroObrigatorio.IndVa = SimOuNao.nao;
            registroObrigatorio.IndEe = SimOuNao.nao;
            registroObrigatorio.IndCart = (documentoFormaPagamento1601 != null && documentoFormaPagamento1601.Any()) ? SimOuNao.sim : SimOuNao.nao;
            registroObrigatorio.IndForm = SimOuNao.nao;
            registroObrigatorio.IndAer = SimOuNao.nao;
            registroObrigatorio.IndGiaf1 = SimOuNao.nao;
            registroObrigatorio.IndGiaf3 = SimOuNao.nao;
            registroObrigatorio.IndGiaf4 = SimOuNao.nao;
            registroObrigatorio.IndRestRessarcComplIcms = SimOuNao.nao;

            qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1010++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(registroObrigatorio, out this.errosEncontrados, sped.Inicio, true));

            // Each entry becomes one 1601 line, and an empty list writes none. CriaBlocoC sets
            // only COD_PART_IP and TOT_VS; the other three values are copied from whatever the
            // entries hold.
            foreach (var docFormaPagamento in documentoFormaPagamento1601)
            {
                var REG1601 = new Registro1601();

                REG1601.CodPartIp = docFormaPagamento.COD_PART_IP;
                REG1601.CodPartIt = docFormaPagamento.COD_PART_IT;
                REG1601.TotVs = docFormaPagamento.TOT_VS;
                REG1601.TotIss = docFormaPagamento.TOT_ISS;
                REG1601.TotOutros = docFormaPagamento.TOT_OUTROS;

                qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1601++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(REG1601, out this.errosEncontrados, sped.Inicio, true));
            }

            // 1990 counts 1001, 1010, the 1601 lines and itself. Example: two participants give 1
            // + 1 + 2 + 1 = 5.
            Registro1990 encerramentoBloco1 = new Registro1990();
            qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1990++;

            encerramentoBloco1.QtdLin1 = qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1990
                                           + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1001
                   + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1010
                   + qdeSPED.EFD_ICMSIPI_BLoco1.qdeRegistro1601;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBloco1, out this.errosEncontrados, sped.Inicio, true));

        }
        /// <summary>
        /// Writes block C from the period's documents. Models 01, 1B, 04, 55 and 65 become C100
        /// records, with C170 item lines when TipoEmissao is not 0, plus C190 analytic totals.
        /// Model 59 becomes C800 with C850 totals. Along the way, payment amounts are added to
        /// documentoFormaPagamento1601 for block 1. The regime flags decide whether ICMS-ST and IPI
        /// get their own fields or are folded into item and merchandise values.
        /// </summary>
        private void CriaBlocoC(SPEDFiscal sped, List<Documento> fdocumentos, Usuario usuario, ViewModels.Cadastro.EstabelecimentoHistoricoAtualViewModel regimeAtual, ref List<EFD_ICMSIPI_Bloco1_1601> documentoFormaPagamento1601)
        {
            var RegistroC1 = new RegistroC001();

            // Documents of any other model are not written in block C, although block 0 may still
            // list their participants, units and products.
            var documentosFiscais = fdocumentos.Where(x => x.Modelo == "01" || x.Modelo == "1B" || x.Modelo == "04" || x.Modelo == "55" || x.Modelo == "65").ToList();
            var documentoCupom = fdocumentos.Where(x => x.Modelo == "59").ToList();

            // C001 is marked as having data when either group has at least one document, and as
            // empty otherwise. It is counted and written in both cases, so C990 always includes
            // it.
            if (documentosFiscais.Count > 0 || documentoCupom.Count > 0)
            {
                RegistroC1.IndMov = IndMovimento.BlocoComDados;
                qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001++;
                EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC1, out this.errosEncontrados, sped.Inicio, true));

            }
            else
            {
                RegistroC1.IndMov = IndMovimento.BlocoSemDados;
                qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001++;
                EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC1, out this.errosEncontrados, sped.Inicio, true));
            }

            // C100
            if (documentosFiscais.Count > 0)
            {
                foreach (var docFiscal in documentosFiscais)
                {
                    var RegistroC100 = new RegistroC100();

                    //C100
                    #region Registro C100
                    RegistroC100.IndOper = (docFiscal.Natureza == 0) ? 0 : 1;
                    // IndEmit is 1 for any TipoEmissao other than 0. It also decides below whether
                    // the document produces item lines (C170) or payment totals for block 1.
                    RegistroC100.IndEmit = (docFiscal.TipoEmissao != 0) ? 1 : 0;
                    RegistroC100.CodMod = docFiscal.Modelo;

                    // CodSit is chosen in this order. It is 8 when the document is third-party
                    // issued, has a key, and the participant's CNPJ digits differ from the 14 key
                    // characters starting at index 6. Otherwise it is 2 when Situacao is 5, and 0
                    // in every other case. A Situacao 5 document that also fails the key
                    // comparison therefore gets 8. For Substring to succeed, the key must be at
                    // least 20 characters long.
                    if (RegistroC100.IndEmit == 1 && docFiscal.Chave != null && docFiscal.Pessoa.CNPJ.SomenteNumero() != docFiscal.Chave.Substring(6, 14))
                    {
                        RegistroC100.CodSit = 8;
                    }
                    else if (docFiscal.Situacao == 5)
                    {
                        RegistroC100.CodSit = 2;
                    }
                    else
                    {
                        RegistroC100.CodSit = 0;
                    }

                    RegistroC100.Ser = docFiscal.Serie ?? "";
                    RegistroC100.NumDoc = docFiscal.NF.ToString();

                    RegistroC100.ChvNfe = docFiscal.Chave;

                    // With CodSit 2, only model, situation, series, number and key are written;
                    // participant, dates and every amount stay unset, and C190 is skipped below.
                    if (RegistroC100.CodSit != 2)
                    {
                        RegistroC100.CodPart = docFiscal.Pessoa.Codigo;
                        RegistroC100.DtDoc = docFiscal.Emissao;
                        RegistroC100.DtEs = docFiscal.EntradaSaida;
                        RegistroC100.VlDoc = docFiscal.TotalNota;

                        // The payment and freight indicators are the same constants for every
                        // document, and VlAbatNt, VlPisSt and VlCofinsSt are always zero.
                        RegistroC100.IndPgto = 2;
                        RegistroC100.VlDesc = docFiscal.TotalDesconto;
                        RegistroC100.VlAbatNt = 0;
                        RegistroC100.VlMerc = docFiscal.TotalItens;

                        // For an establishment that is not an ICMS contributor, ST is added to the
                        // merchandise value instead of filling the ST fields; the same holds for
                        // IPI when it is not an IPI contributor. Example: TotalItens 100,
                        // ICMSSTValor 10 and IPIValor 5 with neither flag give VlMerc 115 and
                        // leave VlBcIcmsSt, VlIcmsSt and VlIpi unset. With both flags, VlMerc is
                        // 100 and the three fields are filled.
                        if (!regimeAtual.ContribuinteICMS)
                        {
                            RegistroC100.VlMerc = RegistroC100.VlMerc + docFiscal.ICMSSTValor;
                        }
                        if (!regimeAtual.ContribuinteIPI)
                        {
                            RegistroC100.VlMerc = RegistroC100.VlMerc + docFiscal.IPIValor;
                        }

                        RegistroC100.IndFrt = 3;
                        RegistroC100.VlFrt = docFiscal.TotalFrete;
                        RegistroC100.VlSeg = docFiscal.TotalSeguro;
                        RegistroC100.VlOutDa = docFiscal.TotalOutrasDespesas;
                        RegistroC100.VlBcIcms = docFiscal.ICMSBase;
                        RegistroC100.VlIcms = docFiscal.ICMSValor;
                        if (regimeAtual.ContribuinteICMS)
                        {
                            RegistroC100.VlBcIcmsSt = docFiscal.ICMSSTBase;
                            RegistroC100.VlIcmsSt = docFiscal.ICMSSTValor;
                        }
                        if (regimeAtual.ContribuinteIPI)
                        {
                            RegistroC100.VlIpi = docFiscal.IPIValor;
                        }
                        RegistroC100.VlPis = docFiscal.PISValor;
                        RegistroC100.VlCofins = docFiscal.COFINSValor;
                        RegistroC100.VlPisSt = 0;
                        RegistroC100.VlCofinsSt = 0;
                    }

                    qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC100++;
                    EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC100, out this.errosEncontrados, sped.Inicio, true));

                    #endregion

                    //C170
                    #region Registro C170

                    if (RegistroC100.IndEmit != 0)
                    {
                        // Writes one C170 per document item, numbered by ItemSequencia. The
                        // movement indicator is 'nao' for every item, and the unit is the item's
                        // own unit Sigla, or empty when the item has none.
                        foreach (var item in docFiscal.DocumentoItem)
                        {
                            var RegistroC170 = new RegistroC170();
                            RegistroC170.NumItem = Convert.ToInt32(item.ItemSequencia);
                            RegistroC170.CodItem = string.Format("{0:000000}", item.Item.Codigo);
                            RegistroC170.DescrCompl = item.Item.Descricao;
                            RegistroC170.Qtd = item.Quantidade;
                            RegistroC170.Unid = (item.Medida != null) ? item.Medida.Sigla : "";
                            RegistroC170.VlItem = item.PrecoTotal;
                            RegistroC170.VlDesc = item.DescontoValor;
                            RegistroC170.IndMov = IndMovFisicaItem.nao;

                            // An item without a CFOP aborts the whole run with 'CFOP inválido'.
                            // Because this happens before the file is written, no file is produced
                            // and nothing is committed.
                            if (item.CFOP == null)
                            {
                                throw new Exception("CFOP inválido");
                            }
                            RegistroC170.Cfop = item.CFOP.Codigo.ToInt();
                            if (docFiscal.NaturezaOperacao != null)
                            {
                                RegistroC170.CodNat = docFiscal.NaturezaOperacao.Codigo.ToString();
                            }

                            // Each tax row fills one group of fields according to TributoTipo: 1
                            // for ICMS with ST, 2 for IPI, 3 for PIS and 4 for COFINS; other types
                            // are ignored. When an item has two rows of the same type, the later
                            // row overwrites the earlier one. Aliquota must have a value for types
                            // 1 to 4, because .Value on an empty nullable throws
                            // InvalidOperationException and ends the run.
                            foreach (var tributo in item.DocumentoItemTributo)
                            {
                                if (tributo.TributoTipo == 1)
                                {
                                    RegistroC170.CstIcms = tributo.CST.ToInt();
                                    RegistroC170.VlBcIcms = tributo.BaseCalculo;
                                    RegistroC170.AliqIcms = tributo.Aliquota.Value;
                                    RegistroC170.VlIcms = tributo.Valor;
                                    // For a non-ICMS contributor, ValorST is added to VlItem
                                    // instead of filling the ST fields, and for a non-IPI
                                    // contributor the IPI value is added the same way, mirroring
                                    // the VlMerc rule on C100. Example: PrecoTotal 50, ValorST 5
                                    // and IPI 2 with neither flag give VlItem 57.
                                    if (regimeAtual.ContribuinteICMS)
                                    {
                                        RegistroC170.VlBcIcmsSt = tributo.STBaseCalculo ?? 0;
                                        RegistroC170.AliqSt = tributo.STAliquota.GetValueOrDefault();
                                        RegistroC170.VlIcmsSt = tributo.ValorST;
                                    }
                                    else
                                    {
                                        RegistroC170.VlItem += tributo.ValorST;
                                    }

                                    RegistroC170.IndApur = IndPeriodoApuracaoIpi.mensal;
                                }
                                else if (tributo.TributoTipo == 2)
                                {
                                    RegistroC170.CstIpi = tributo.CST;
                                    RegistroC170.CodEnq = (tributo.CodigoEnquadramento != null) ? tributo.CodigoEnquadramento.ToString() : "";
                                    RegistroC170.VlBcIpi = tributo.BaseCalculo;
                                    RegistroC170.AliqIpi = tributo.Aliquota.Value;
                                    if (regimeAtual.ContribuinteIPI)
                                    {
                                        RegistroC170.VlIpi = tributo.Valor;
                                    }
                                    else
                                    {
                                        RegistroC170.VlItem += tributo.Valor;
                                    }

                                }
                                else if (tributo.TributoTipo == 3)
                                {
                                    // For PIS and COFINS, a null quantity base or a null per-unit
                                    // rate is written as 0, and CodCta is always empty.
                                    RegistroC170.CstPis = tributo.CST.ToInt();
                                    RegistroC170.VlBcPis = tributo.BaseCalculo;
                                    RegistroC170.AliqPis = tributo.Aliquota.Value;
                                    RegistroC170.QuantBcPis = tributo.QdeVendida ?? 0;
                                    RegistroC170.AliqPisReais = tributo.AliquotaReais ?? 0;
                                    RegistroC170.VlPis = tributo.Valor;
                                }
                                else if (tributo.TributoTipo == 4)
                                {
                                    RegistroC170.CstCofins = tributo.CST.ToInt();
                                    RegistroC170.VlBcCofins = tributo.BaseCalculo;
                                    RegistroC170.AliqCofins = tributo.Aliquota.Value;
                                    RegistroC170.QuantBcCofins = tributo.QdeVendida ?? 0;
                                    RegistroC170.AliqCofinsReais = tributo.AliquotaReais ?? 0;
                                    RegistroC170.VlCofins = tributo.Valor;
                                    RegistroC170.CodCta = "";
                                }
                            }

                            qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC170++;
                            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC170, out this.errosEncontrados, sped.Inicio, true));
                        }
                    }
                    #endregion

                    else if (docFiscal.DocumentoFormaPagamento.Any() && docFiscal.Situacao != 5)
                    {
                        // For documents with TipoEmissao 0 that have payment methods and a
                        // Situacao other than 5, payments of Tipo 1 or 7 are summed per
                        // participant into the 1601 list. Documents whose Operacao is flagged
                        // Acobertamento are skipped.
                        bool computarCreditoCancelado = true;

                        if (docFiscal.Operacao != null && docFiscal.Operacao.Acobertamento)
                        {
                            computarCreditoCancelado = false;
                        }

                        if (computarCreditoCancelado)
                        {
                            foreach (var fp in docFiscal.DocumentoFormaPagamento.Where(a => a.FormaPagamento.Tipo == 1 || a.FormaPagamento.Tipo == 7))
                            {
                                // Payments without a linked person accumulate under the code
                                // 000000, and payments with one accumulate under the person's
                                // Codigo. An amount for an existing code is added to that entry;
                                // otherwise a new entry is created. Example: payments of 30 and 20
                                // to the same person across two documents give one entry with
                                // TOT_VS 50.
                                var codParticipante = "000000";

                                var itemPaticipante = documentoFormaPagamento1601.FirstOrDefault(x => x.COD_PART_IP == codParticipante);

                                if (fp.FormaPagamento.PessoaID != null)
                                {
                                    codParticipante = fp.FormaPagamento.Pessoa.Codigo;

                                    itemPaticipante = documentoFormaPagamento1601.FirstOrDefault(x => x.COD_PART_IP == codParticipante);
                                }

                                if (itemPaticipante != null)
                                {
                                    itemPaticipante.TOT_VS += fp.Valor;
                                }
                                else
                                {
                                    itemPaticipante = new EFD_ICMSIPI_Bloco1_1601 { COD_PART_IP = codParticipante, TOT_VS = fp.Valor };
                                    documentoFormaPagamento1601.Add(itemPaticipante);
                                }
                            }
                        }
                    }

                    // C190 lines are built only for documents whose CodSit is not 2, and they
                    // follow the document's C100 and C170 lines in the file.
                    if (RegistroC100.CodSit != 2)
                    {

                        var tributosDaNota = docFiscal.DocumentoItem.SelectMany(x => x.DocumentoItemTributo).ToList();

                        var analiticosICMS = tributosDaNota.Where(x => x.TributoTipo == 1);
                        var analiticosIPI = tributosDaNota.Where(x => x.TributoTipo == 2);

                        // ICMS rows are grouped by CST, CFOP code and rate, and Valor comes from
                        // the item SubTotal. Each amount is rounded to two decimals per row before
                        // summing, using Math.Round's default banker's rounding (10.125 becomes
                        // 10.12, 10.135 becomes 10.14), and a null amount converts to 0. A group's
                        // IPIValor is the unrounded sum of the IPI rows that belong to any item in
                        // the group.
                        foreach (var docAnalitico in analiticosICMS.GroupBy(x => new { x.CST, x.DocumentoItem.CFOP.Codigo, x.Aliquota }).Select(d => new DocumentoAnaliticoViewModel
                        {
                            CST = d.Key.CST,
                            CFOP = d.Key.Codigo,
                            Aliquota = d.Key.Aliquota.Value,
                            Valor = d.Sum(x => Math.Round(Convert.ToDecimal(x.DocumentoItem.SubTotal), 2)),
                            ICMSBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.BaseCalculo), 2)),
                            ICMSValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.Valor), 2)),
                            ICMSSTBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.STBaseCalculo), 2)),
                            ICMSSTValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.ValorST), 2)),
                            ReducaoBaseCalculoValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.ReducaoBase), 2)),
                            IPIValor = analiticosIPI.Where(y => d.Any(x => x.DocumentoItem == y.DocumentoItem)).Sum(y => y.Valor),
                            CodigoObservacao = ""
                        }))
                        {

                            #region C190
                            var RegistroC190 = new RegistroC190();

                            // For non-contributors, ST and IPI are zeroed before use, so VlOpr =
                            // Valor + IPI + ST includes only the amounts the regime reports
                            // separately. Example: Valor 200, IPI 10 and ST 20 give VlOpr 230 with
                            // both flags and 200 with neither; in that case C170 has already
                            // folded those amounts into each VlItem.
                            if (!regimeAtual.ContribuinteICMS)
                            {
                                docAnalitico.ICMSSTValor = 0;
                            }
                            if (!regimeAtual.ContribuinteIPI)
                            {
                                docAnalitico.IPIValor = 0;
                            }

                            RegistroC190.CstIcms = docAnalitico.CST.ToInt();
                            RegistroC190.Cfop = docAnalitico.CFOP.ToInt();
                            RegistroC190.AliqIcms = docAnalitico.Aliquota;
                            //Valor da Operacao do CST
                            RegistroC190.VlOpr = docAnalitico.Valor + docAnalitico.IPIValor + docAnalitico.ICMSSTValor;
                            RegistroC190.VlBcIcms = docAnalitico.ICMSBase;
                            RegistroC190.VlIcms = docAnalitico.ICMSValor;
                            if (regimeAtual.ContribuinteICMS)
                            {
                                RegistroC190.VlBcIcmsSt = docAnalitico.ICMSSTBase;
                                RegistroC190.VlIcmsSt = docAnalitico.ICMSSTValor;
                            }

                            RegistroC190.VlRedBc = docAnalitico.ReducaoBaseCalculoValor;

                            if (regimeAtual.ContribuinteIPI)
                            {
                                RegistroC190.VlIpi = docAnalitico.IPIValor;
                            }
                            RegistroC190.CodObs = docAnalitico.CodigoObservacao;

                            qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC190++;
                            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC190, out this.errosEncontrados, sped.Inicio, true));

                            #endregion
                        }
                    }
                }
            }

            // C800
            if (documentoCupom.Count > 0)
            {
                // Writes one C800 per model 59 document. CodSit is 2 when Situacao is 5 and 0
                // otherwise, with no key comparison. NumCfe casts NF to int, and the SAT number
                // comes from Serie.
                foreach (var docFiscal in documentoCupom)
                {
                    var RegistroC800 = new RegistroC800();

                    RegistroC800.CodMod = docFiscal.Modelo;
                    if (docFiscal.Situacao == 5)
                    {
                        RegistroC800.CodSit = 2;
                    }
                    else
                    {
                        RegistroC800.CodSit = 0;
                    }
                    RegistroC800.NumCfe = (int)docFiscal.NF;
                    RegistroC800.NrSat = docFiscal.Serie ?? "";
                    RegistroC800.ChvCfe = docFiscal.Chave;

                    if (RegistroC800.CodSit != 2)
                    {
                        // For documents whose CodSit is not 2, ICMS rows are grouped as for C190,
                        // but Valor uses PrecoTotal. The query is deferred: the VlIcms sum below
                        // runs it once, and the same query is built again for the C850 lines.
                        var analiticos = docFiscal.DocumentoItem.ToList()
                                            .SelectMany(x => x.DocumentoItemTributo)
                                            .Where(y => y.TributoTipo == 1)
                                            .GroupBy(x => new { x.CST, x.DocumentoItem.CFOP.Codigo, x.Aliquota }).Select(d => new DocumentoAnaliticoViewModel
                                            {
                                                CST = d.Key.CST,
                                                CFOP = d.Key.Codigo,
                                                Aliquota = d.Key.Aliquota.Value,
                                                Valor = d.Sum(x => Math.Round(Convert.ToDecimal(x.DocumentoItem.PrecoTotal), 2)),
                                                ICMSBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.BaseCalculo), 2)),
                                                ICMSValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.Valor), 2)),
                                                ICMSSTBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.STBaseCalculo), 2)),
                                                ICMSSTValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.ValorST), 2)),
                                                CodigoObservacao = ""
                                            });

                        RegistroC800.DtDoc = docFiscal.Emissao;
                        RegistroC800.VlCfe = docFiscal.TotalNota;
                        RegistroC800.VlPis = docFiscal.PISValor;
                        RegistroC800.VlCofins = docFiscal.COFINSValor;
                        // CnpjCpf takes the participant's CNPJ digits, and PIS-ST and COFINS-ST
                        // are always 0.
                        RegistroC800.CnpjCpf = docFiscal.Pessoa.CNPJ.SomenteNumero();
                        RegistroC800.VlDesc = docFiscal.TotalDesconto;
                        RegistroC800.VlMerc = docFiscal.TotalItens;
                        RegistroC800.VlOutDa = docFiscal.TotalOutrasDespesas;
                        RegistroC800.VlIcms = analiticos.Sum(x => x.ICMSValor);
                        RegistroC800.VlPisSt = 0;
                        RegistroC800.VlCofinsSt = 0;
                    }

                    qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC800++;
                    EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC800, out this.errosEncontrados, sped.Inicio, true));

                    if (RegistroC800.CodSit != 2)
                    {

                        var analiticos = docFiscal.DocumentoItem.ToList()
                                            .SelectMany(x => x.DocumentoItemTributo)
                                            .Where(y => y.TributoTipo == 1)
                                            .GroupBy(x => new { x.CST, x.DocumentoItem.CFOP.Codigo, x.Aliquota }).Select(d => new DocumentoAnaliticoViewModel
                                            {
                                                CST = d.Key.CST,
                                                CFOP = d.Key.Codigo,
                                                Aliquota = d.Key.Aliquota.Value,
                                                Valor = d.Sum(x => Math.Round(Convert.ToDecimal(x.DocumentoItem.PrecoTotal), 2)),
                                                ICMSBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.BaseCalculo), 2)),
                                                ICMSValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.Valor), 2)),
                                                ICMSSTBase = d.Sum(x => Math.Round(Convert.ToDecimal(x.STBaseCalculo), 2)),
                                                ICMSSTValor = d.Sum(x => Math.Round(Convert.ToDecimal(x.ValorST), 2)),
                                                CodigoObservacao = ""
                                            });

                        foreach (var docAnalitico in analiticos)
                        {
                            #region C850
                            var RegistroC850 = new RegistroC850();

                            // The projection above does not set IPIValor, so VlOpr is Valor plus
                            // IPIValor as the view model holds it plus ICMSSTValor, and ST is
                            // zeroed for a non-ICMS contributor. C850 has no ST fields of its own.
                            if (!regimeAtual.ContribuinteICMS)
                            {
                                docAnalitico.ICMSSTValor = 0;
                            }
                            if (!regimeAtual.ContribuinteIPI)
                            {
                                docAnalitico.IPIValor = 0;
                            }

                            RegistroC850.CstIcms = docAnalitico.CST.ToInt();
                            RegistroC850.Cfop = docAnalitico.CFOP.ToInt();
                            RegistroC850.AliqIcms = docAnalitico.Aliquota;
                            //Valor da Operacao do CST
                            RegistroC850.VlOpr = docAnalitico.Valor + docAnalitico.IPIValor + docAnalitico.ICMSSTValor;
                            RegistroC850.VlBcIcms = docAnalitico.ICMSBase;
                            RegistroC850.VlIcms = docAnalitico.ICMSValor;
                            RegistroC850.CodObs = docAnalitico.CodigoObservacao;

                            qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC850++;
                            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroC850, out this.errosEncontrados, sped.Inicio, true));
                            #endregion
                        }

                        // Cupons add their Tipo 1 and Tipo 7 payments to the same 1601 list, using
                        // the same per-participant rule as C100 documents; this path has no
                        // Acobertamento check.
                        if (docFiscal.DocumentoFormaPagamento.Any() && docFiscal.Situacao != 5)
                        {
                            foreach (var fp in docFiscal.DocumentoFormaPagamento.Where(a => a.FormaPagamento.Tipo == 1 || a.FormaPagamento.Tipo == 7))
                            {
                                var codParticipante = "000000";

                                var itemPaticipante = documentoFormaPagamento1601.FirstOrDefault(x => x.COD_PART_IP == codParticipante);

                                if (fp.FormaPagamento.PessoaID != null)
                                {
                                    codParticipante = fp.FormaPagamento.Pessoa.Codigo;

                                    itemPaticipante = documentoFormaPagamento1601.FirstOrDefault(x => x.COD_PART_IP == codParticipante);
                                }

                                if (itemPaticipante != null)
                                {
                                    itemPaticipante.TOT_VS += fp.Valor;
                                }
                                else
                                {
                                    itemPaticipante = new EFD_ICMSIPI_Bloco1_1601 { COD_PART_IP = codParticipante, TOT_VS = fp.Valor };
                                    documentoFormaPagamento1601.Add(itemPaticipante);
                                }
                            }
                        }
                    }
                }
            }

            // C990 counts C001, C100, C170, C190, C800, C850 and itself. Example: two documents
            // with three items and one C190 each, and no cupons, give 1 + 2 + 6 + 2 + 1 = 12.
            RegistroC990 encerramentoBlocoC = new RegistroC990();
            qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC990++;
            encerramentoBlocoC.QtdLinC = qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC990
                                           + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC001
                   + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC100
                   + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC170
                   + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC190
                                           + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC800
                                           + qdeSPED.EFD_ICMSIPI_BLocoC.qdeRegistroC850;

            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoC, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Writes block D without data: D001 is marked empty, and D990 counts 2 lines.
        /// </summary>
        private void CriaBlocoD(SPEDFiscal sped)
        {
            //Bloco D Serviços de telecomunicação, fornecimento de energia elétrica, gás canalizado, serviços de 
            //comunicação, água e esgoto, transportes e serviço de transporte ferroviário de passageiros.
            #region Registro D001
            var RegistroD1 = new RegistroD001();
            RegistroD1.IndMov = IndMovimento.BlocoSemDados;
            qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD001++;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroD1, out this.errosEncontrados, sped.Inicio, true));
            #endregion

            RegistroD990 encerramentoBlocoD = new RegistroD990();
            qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD990++;
            encerramentoBlocoD.QtdLinD = qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD990
                                           + qdeSPED.EFD_ICMSIPI_BLocoD.qdeRegistroD001;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoD, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Writes block E with fixed content: E001 with data, E100 and E200 for the requested
        /// period, and E110 and E210 whose amounts are all zero constants. No value here is
        /// computed from the documents written in block C.
        /// </summary>
        private void CriaBlocoE(SPEDFiscal sped, Usuario usuario)
        {
            var RegistroE001 = new RegistroE001();
            RegistroE001.IndMov = IndMovimento.BlocoComDados;
            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE001++;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroE001, out this.errosEncontrados, sped.Inicio, true));

            var RegistroE100 = new RegistroE100();
            RegistroE100.DtIni = sped.Inicio;
            RegistroE100.DtFin = sped.Fim;

            var RegistroE110 = new RegistroE110();
            RegistroE110.VlTotDebitos = 0.00M;
            RegistroE110.VlAjDebitos = 0.00M;
            RegistroE110.VlTotAjDebitos = 0.00M;
            RegistroE110.VlEstornosCred = 0.00M;
            RegistroE110.VlTotCreditos = 0.00M;
            RegistroE110.VlAjCreditos = 0.00M;
            RegistroE110.VlTotAjCreditos = 0.00M;
            RegistroE110.VlEstornosDeb = 0.00M;
            RegistroE110.VlSldCredorAnt = 0.00M;
            RegistroE110.VlSldApurado = 0.00M;
            RegistroE110.VlTotDed = 0.00M;
            RegistroE110.VlIcmsRecolher = 0.00M;
            RegistroE110.VlSldCredorTransportar = 0.00M;
            RegistroE110.DebEsp = 0.00M;

            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE100++;
            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE110++;

            // Lines are written in the order E100, E110, E200, E210, each parent before its child,
            // after both counters have been raised.
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroE100, out this.errosEncontrados, sped.Inicio, true));
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroE110, out this.errosEncontrados, sped.Inicio, true));


            var RegistroE200 = new RegistroE200();
            RegistroE200.DtIni = sped.Inicio;
            RegistroE200.DtFin = sped.Fim;

            // E200 takes its UF from the signed-in user's establishment, as register 0000 does.
            RegistroE200.Uf = usuario.Estabelecimento.Municipio.UF.Sigla;

            var RegistroE210 = new RegistroE210();
            // IndMovSt is fixed at 1, and every E210 amount is zero.
            RegistroE210.IndMovSt = 1;
            RegistroE210.VlSldCredAntSt = 0;
            RegistroE210.VlDevolSt = 0;
            RegistroE210.VlRessarcSt = 0;
            RegistroE210.VlOutCredSt = 0;
            RegistroE210.VlAjCreditosSt = 0;
            RegistroE210.VlRetencaoSt = 0.00M;
            RegistroE210.VlOutDebSt = 0;
            RegistroE210.VlAjDebitosSt = 0.00M;
            RegistroE210.VlSldDevAntSt = 0;
            RegistroE210.VlDeducoesSt = 0.00M;
            RegistroE210.VlIcmsRecolSt = 0;
            RegistroE210.VlSldCredStTransportar = 0;
            RegistroE210.DebEspSt = 0;

            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE200++;
            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE210++;

            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroE200, out this.errosEncontrados, sped.Inicio, true));
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroE210, out this.errosEncontrados, sped.Inicio, true));

            // E990 counts E001, E100, E110, E200, E210 and itself, so it is always 6.
            RegistroE990 encerramentoBlocoE = new RegistroE990();
            qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE990++;
            encerramentoBlocoE.QtdLinE = qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE990
                                       + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE001
                   + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE100
                   + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE110
                   + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE200
                   + qdeSPED.EFD_ICMSIPI_BLocoE.qdeRegistroE210;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoE, out this.errosEncontrados, sped.Inicio, true));
        }

        private void CriaBlocoG(SPEDFiscal sped)
        {
            //Bloco G Controle do Crédito de ICMS do Ativo Permanente – CIAP
            #region Registro G001
            var RegistroG1 = new RegistroG001();
            RegistroG1.IndMov = IndMovimento.BlocoSemDados;
            qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG001++;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroG1, out this.errosEncontrados, sped.Inicio, true));
            #endregion

            // G990 counts G001 and itself, so it is always 2.
            RegistroG990 encerramentoBlocoG = new RegistroG990();
            qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG990++;
            encerramentoBlocoG.QtdLinG = qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG990
                                           + qdeSPED.EFD_ICMSIPI_BLocoG.qdeRegistroG001;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoG, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Bloco H.
        /// Bloco de inventário.
        /// Controle de Estoque A escrituração dos registros dos Blocos H e K é obrigatória para o “Estabelecimento Industrial ou a ele equiparado”(Atividade 
        /// código 2 para o seletor do campo IND_ATIV do Registro 0000). 
        /// Para os estabelecimentos comerciais, o preenchimento dos registros definidos nos Blocos H e K é opcional.
        /// </summary>
        /// <param name="sped"></param>
        private void CriaBlocoH(SPEDFiscal sped)
        {
            // H001 is written before any H005 or H010, with IndMov set to 'with data' when an
            // inventory is found by InventarioID. The inventory is loaded here separately from the
            // one CriaBloco0 loaded, and GerarInventario is not consulted.
            var RegistroH001 = new RegistroH001();
            RegistroH001.IndMov = IndMovimento.BlocoSemDados;
            qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH001++;

            var invRepo = new InventarioRepository(context);
            Inventario inventario = null;

            if (sped.InventarioID.HasValue)
            {
                inventario = invRepo.ObterPorId(sped.InventarioID);
            }

            if (inventario != null)
            {
                RegistroH001.IndMov = IndMovimento.BlocoComDados;
            }

            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroH001, out this.errosEncontrados, sped.Inicio, true));

            RegistroH990 encerramentoBlocoH;

            if (inventario != null)
            {
                //Registro H001 com o indicador do movimento “0”
                RegistroH001.IndMov = IndMovimento.BlocoComDados;

                #region Registro H005
                // H005 reports the inventory date, the sum of ValorTotal over every inventory
                // item, and the motive cast to int. That total includes items with zero quantity,
                // which H010 below leaves out.
                RegistroH005 RegistroH5 = new RegistroH005();
                //Data do inventário
                RegistroH5.DtInv = inventario.Data;
                //Valor total do estoque
                RegistroH5.VlInv = inventario.InventarioItem.Sum(x => x.ValorTotal);
                //Motivo do inventário
                RegistroH5.MotInv = (int)inventario.Motivo;

                qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH005++;
                EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroH5, out this.errosEncontrados, sped.Inicio, true));

                #region Registro H010
                // Writes one H010 per inventory item with a positive quantity; items with Qtde 5,
                // 0 and 2 give two lines. The unit falls back to 'UN' when there is no principal
                // unit. Every line has ownership indicator 0, an empty participant and text, and
                // the same fixed account code.
                foreach (var item in inventario.InventarioItem.Where(x => x.Qtde > 0m))
                {
                    RegistroH010 RegistroH10 = new RegistroH010();

                    //Código do item
                    RegistroH10.CodItem = string.Format("{0:000000}", item.Item.Codigo);
                    //Unidade de medida do item
                    var itemMedida = item.Item.ItemMedida.FirstOrDefault(m => m.Principal);
                    RegistroH10.Unid = (itemMedida != null) ? itemMedida.Medida.Sigla : "UN";
                    //Quantidade do item
                    RegistroH10.Qtd = item.Qtde;
                    //Valor unitário do item
                    RegistroH10.VlUnit = item.Valor;
                    //Valor total do item
                    RegistroH10.VlItem = item.ValorTotal;
                    //Indicador e propriedade da mercadoria
                    RegistroH10.IndProp = 0;
                    //Código do participante
                    RegistroH10.CodPart = "";
                    //Texto complementar sobre a mercadoria
                    RegistroH10.TxtCompl = "";
                    //Conta contábil
                    RegistroH10.CodCta = "101010";

                    qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH010++;
                    EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroH10, out this.errosEncontrados, sped.Inicio, true));
                }
                #endregion
                #endregion
            }
            else
            {
                RegistroH001.IndMov = IndMovimento.BlocoSemDados;
            }

            // H990 counts H001, H005, the H010 lines and itself: 2 without an inventory, and 3 + N
            // with one, where N is the number of items with a positive quantity.
            encerramentoBlocoH = new RegistroH990();
            qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH990++;
            encerramentoBlocoH.QtdLinH = qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH990
                                       + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH001
                   + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH005
                   + qdeSPED.EFD_ICMSIPI_BLocoH.qdeRegistroH010;
            EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoH, out this.errosEncontrados, sped.Inicio, true));
        }

        /// <summary>
        /// Bloco K.
        /// Bloco de Controle da Produção e do Estoque.
        /// </summary>
        /// <param name="sped"></param>
        private void CriaBlocoK(SPEDFiscal sped, List<ProdutoViewModel> produtosBlocoK)
        {
            // Block K has data exactly when Salvar found products with positive stock, which
            // requires BlocoK to be on. K001 is always written; K010, K100 and the K200 lines are
            // written only when there is data.
            var RegistroK001 = new RegistroK001();
            if (produtosBlocoK.Any())
                RegistroK001.IndMov = IndMovimento.BlocoComDados;
            else
                RegistroK001.IndMov = IndMovimento.BlocoSemDados;

            qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK001++;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroK001, out this.errosEncontrados, sped.Inicio, true));

            if (produtosBlocoK.Any())
            {
                // The K010 layout indicator is fixed at 0, and K100 covers the requested period.
                var RegistroK010 = new RegistroK010();
                RegistroK010.IndTpLeiaute = 0;
                qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK010++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroK010, out this.errosEncontrados, sped.Inicio, true));

                var RegistroK100 = new RegistroK100();
                RegistroK100.DtIni = sped.Inicio;
                RegistroK100.DtFin = sped.Fim;
                qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK100++;
                this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroK100, out this.errosEncontrados, sped.Inicio, true));

                // Writes one K200 per product with positive stock, dated at the period end, with
                // the quantity Salvar computed. Quantidade always has a value because Salvar set
                // it from the stock query, and IndEst is 0 for every line.
                foreach (var item in produtosBlocoK)
                {
                    var RegistroK200 = new RegistroK200();
                    RegistroK200.DtEst = sped.Fim;
                    RegistroK200.CodItem = item.Codigo;
                    RegistroK200.Qtd = item.Quantidade.Value;
                    RegistroK200.IndEst = 0;

                    qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK200++;
                    this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(RegistroK200, out this.errosEncontrados, sped.Inicio, true));
                }
            }

            // K990 counts K001, K010, K100, the K200 lines and itself: 2 without data, and 4 + N
            // with N products. Example: three products give 1 + 1 + 1 + 3 + 1 = 7.
            var encerramentoBlocoK = new RegistroK990();
            qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK990++;
            encerramentoBlocoK.QtdLinK = qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK990
                                          + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK001
                   + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK010
                   + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK100
                   + qdeSPED.EFD_ICMSIPI_BLocoK.qdeRegistroK200;
            this.EFD_ICMSIPI.Add(EscreverCamposSped.EscreverCampos(encerramentoBlocoK, out this.errosEncontrados, sped.Inicio, true));
        }
    }
}
