/*
 * Validates a fiscal document and its items before saving. It checks header rules, looks up the
 * participant and the operation, applies per-item CFOP and tax-code rules, and confirms that
 * document totals match the sums of the items. The single method runs in two modes chosen by its
 * Mensagens argument: with null, the first failed rule throws an Exception carrying its message;
 * with a list, each failure is appended and checking continues. Lookups go through
 * PessoaRepository, ItemRepository, CFOPRepository and EstabelecimentoRepository, all built on the
 * repository's shared context, plus a direct query on context.Operacao. Mismatched CFOP first
 * digits are gathered separately and thrown together once the item loop ends, and TotalItens may
 * be changed in place on the document.
 */
using Enumerador;
using Library;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Newtonsoft.Json;
using Repository.dbo;
using Repository.Movimentacao;
using Repository.Sped;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        /// <summary>
        /// Returns Mensagens as given: null when every check passes in throw mode, or the caller's
        /// list with any new messages appended. The usuario's EmpresaID scopes the participant,
        /// operation and product lookups, so a record from another company counts as not found.
        /// Checks run in a fixed order: header, participant, emission fields, operation, items,
        /// then totals. In throw mode that order decides which message the caller sees.
        /// </summary>
        public List<string> validarDocumento(Documento documento, Usuario usuario, List<string> Mensagens = null)
        {
            // A null Chave skips both parses and the number check. A non-null key shorter than 34
            // characters makes Substring throw in either mode, and non-digit characters in the
            // parsed ranges make Convert.ToInt32 throw.
            var empresa = documento.Chave != null ? Convert.ToInt32(documento.Chave.Substring(22, 3)) : 0;
            // The nine characters starting at index 25 give the document number. For example,
            // "000001234" there yields 1234, so NF must be 1234 for the next check to pass.
            var numero = documento.Chave != null ? Convert.ToInt32(documento.Chave.Substring(25, 9)) : 0;
            if (documento.Chave != null && documento.NF != numero)
            {
                // Every check below uses the same pattern: throw the message when no list was
                // passed, otherwise record it and keep going.
                if (Mensagens == null)
                    throw new Exception("O número do documento informado na chave da NF-e não confere  com o número do documento informado no documento fiscal.");

                Mensagens.Add("O número do documento informado na chave da NF-e não confere  com o número do documento informado no documento fiscal.");
            }
            if (documento.DocumentoItem.Count == 0)
            {
                if (Mensagens == null)
                    throw new Exception("Não é possível salvar DF-e sem itens");
                Mensagens.Add("Não é possível salvar DF-e sem itens");
            }
            // An emission date equal to EntradaSaida is allowed; only a strictly later emission
            // fails.
            if (documento.Emissao > documento.EntradaSaida)
            {
                if (Mensagens == null)
                    throw new Exception("Emissão não pode ser maior Entrada/Saída");
                Mensagens.Add("Emissão não pode ser maior Entrada/Saída");
            }
            // In list mode a PessoaID of 0 can produce this message twice: once here, and again
            // below when the lookup finds no participant.
            if (documento.PessoaID == 0)
            {
                if (Mensagens == null)
                    throw new Exception("Participante não encontrado");

                Mensagens.Add("Participante não encontrado");
            }

            var ParticipanteRepository = new PessoaRepository(context);
            var participante = ParticipanteRepository.ObterPorId(documento.PessoaID);
            // A participant that belongs to another company is reported exactly as a missing one.
            if (participante == null || participante.EmpresaID != usuario.EmpresaID)
            {
                if (Mensagens == null)
                    throw new Exception("Participante não encontrado");

                Mensagens.Add("Participante não encontrado");
            }
            // A participant of type Fisica needs a CPF. Every other type needs a CNPJ. A participant
            // not found is only reported above.
            if (participante != null && participante.Tipo == (int)Enumerador.dbo.PessoaTipo.Fisica)
            {
                if (string.IsNullOrEmpty(participante.CPF))
                {
                    if (Mensagens == null)
                        throw new Exception("Participante não tem CPF cadastrado");

                    Mensagens.Add("Participante não tem CPF cadastrado");
                }
            }
            else
            {
                if (participante != null && string.IsNullOrEmpty(participante.CNPJ))
                {
                    if (Mensagens == null)
                        throw new Exception("Participante não tem CNPJ cadastrado");

                    Mensagens.Add("Participante não tem CNPJ cadastrado");
                }
            }
            // Documents of own emission (Propria) must also carry a payment form, a nature of
            // operation and a purpose. Documents with any other TipoEmissao skip this whole block.
            if (documento.TipoEmissao == (int)Sped.EFD.ModeloDocumento.Emissao.Propria)
            {

                if (documento.IndFormaPagamento == null)
                {
                    if (Mensagens == null)
                        throw new Exception("Forma de Pagamento Obrigatório");

                    Mensagens.Add("Forma de Pagamento Obrigatório");
                }
                if (documento.NaturezaOperacaoID == null)
                {
                    if (Mensagens == null)
                        throw new Exception("Natureza da Operação Obrigatório");

                    Mensagens.Add("Natureza da Operação Obrigatório");
                }
                if (documento.FinalidadeEmissao == null)
                {
                    if (Mensagens == null)
                        throw new Exception("Finalidade Obrigatório");

                    Mensagens.Add("Finalidade Obrigatório");
                }
                // A null FinalidadeEmissao never equals Devolucao, so a missing purpose produces
                // only the message above.
                if (documento.FinalidadeEmissao == (int)Sped.EFD.Finalidade.Devolucao)
                {
                    // A return must reference at least one document in
                    // DocumentoDocumentoReferenciado.
                    if (documento.DocumentoDocumentoReferenciado.Count == 0)
                    {
                        if (Mensagens == null)
                            throw new Exception("Nenhum documento referênciado para a devolução da mercadoria");

                        Mensagens.Add("Nenhum documento referênciado para a devolução da mercadoria");
                    }
                }
            }
            // The operation must belong to the user's company; a matching OperacaoID alone is not
            // enough.
            var modelo = context.Operacao.Where(x => x.EmpresaID == usuario.EmpresaID && x.ID == documento.OperacaoID).FirstOrDefault();
            if (modelo == null)
            {
                if (Mensagens == null)
                    throw new Exception("Operação não encontrada");

                Mensagens.Add("Operação não encontrada");
            }
            // Modelo is stored as text, so the Externo enum value is turned into its decimal
            // string before comparing. A null operation is reported only by the check above.
            if (modelo != null && modelo.Modelo == ((int)Sped.EFD.Modelo.Externo).ToString())
            {
                if (Mensagens == null)
                    throw new Exception("Modelo de Operação inválida para DF-e");

                Mensagens.Add("Modelo de Operação inválida para DF-e");
            }
            // All three repositories are built on this repository's context instance.
            var ItemRepository = new ItemRepository(context);
            var CFOPRepository = new CFOPRepository(context);
            var EstabelecimentoRepository = new EstabelecimentoRepository(context);
            // cfops collects the first digit of each item's CFOP in item order. mensagens gathers
            // only the CFOP-consistency errors; they are kept apart from Mensagens so that they
            // throw even in list mode.
            List<string> cfops = new List<string>();
            List<string> mensagens = new List<string>();
            foreach (var item in documento.DocumentoItem)
            {
                var produto = ItemRepository.ObterPorId(item.ItemID);
                // With a message list the item's checks go on for a product not found, and the
                // messages below then leave its name out.
                if (produto == null || produto.EmpresaID != usuario.EmpresaID)
                {
                    // In throw mode a missing product stops execution here. The later throw
                    // branches that read produto.Nome therefore always see a non-null product.
                    if (Mensagens == null)
                        throw new Exception("Produto não encontrado: sequencia " + item.ItemSequencia.ToString());

                    Mensagens.Add("Produto não encontrado: sequencia " + item.ItemSequencia.ToString());
                }
                // Both null and 0 count as a missing CFOP or NCM. A missing CFOP is only reported
                // here: the first-digit checks below skip it.
                if (item.CFOPID == null || item.CFOPID.Value == 0)
                {
                    if (Mensagens == null)
                        throw new Exception("Campo CFOP Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                    Mensagens.Add("Campo CFOP Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                }
                if (item.NCMID == null || item.NCMID.Value == 0)
                {
                    if (Mensagens == null)
                        throw new Exception("Campo NCM Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                    Mensagens.Add("Campo NCM Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                }
                var cfop = new Models.Sped.CFOP();
                // When this lookup returns null, codigo stays null below and every first-digit
                // check is skipped for this item.
                cfop = CFOPRepository.ObterPorId(item.CFOPID);

                // Only the first digit of the CFOP code is used; for code 5102, codigo is "5".
                var codigo = cfop?.Codigo.ToString().Substring(0, 1);
                // The first item with a CFOP only seeds cfops, and each later item is compared
                // against every digit seen so far. Example: items with 5102 then 6102 put "5" in
                // cfops, then "6" is not found and a message is queued.
                if (codigo != null && cfops.Count != 0 && !cfops.Contains(codigo))
                {

                    mensagens.Add("CFOP inválido. O primeiro caracter do CFOP deve ser o mesmo para todos os itens do Documento, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);

                }
                // Digits are appended even when they mismatch. After "6" has been added, later
                // items starting with 6 or 5 both pass, so a 5102, 6102, 6108 sequence queues one
                // message, not two.
                if (codigo != null)
                    cfops.Add(codigo);
                // Entrada documents need CFOPs starting with 1, 2 or 3. Every other Natureza value
                // falls to the else branch and needs 5, 6 or 7.
                if (documento.Natureza == (int)Enumerador.Fiscal.DocumentoNatureza.Entrada)
                {
                    if (codigo != null && codigo != "1" && codigo != "2" && codigo != "3")
                    {
                        if (Mensagens == null)
                            throw new Exception("O primeiro caractere do CFOP deve ser igual a 1, 2 ou 3, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                        Mensagens.Add("O primeiro caractere do CFOP deve ser igual a 1, 2 ou 3, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                    }
                }
                else
                {
                    // Recomputes the same first digit from cfop instead of reusing codigo; both
                    // are guarded against a null CFOP in the same way.
                    if (cfop != null && cfop.Codigo.ToString().Substring(0, 1) != "5" && cfop.Codigo.ToString().Substring(0, 1) != "6" && cfop.Codigo.ToString().Substring(0, 1) != "7")
                    {
                        if (Mensagens == null)
                            throw new Exception("O primeiro caractere do CFOP deve ser igual a 5, 6 ou 7, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                        Mensagens.Add("O primeiro caractere do CFOP deve ser igual a 5, 6 ou 7, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                    }

                }
                // Each tax row of the item is checked by its TributoTipo. A row whose type is none
                // of ICMS, IPI, PIS or COFINS passes without checks.
                foreach (var tributo in item.DocumentoItemTributo)
                {
                    // ICMS rows are checked only when the establishment's current regime is Real;
                    // under any other regime no ICMS rule applies. RegimeAtual is called again for
                    // each row and for each tax type.
                    if (tributo.TributoTipo == (int)Sped.EFD.Tributo.ICMS && EstabelecimentoRepository.RegimeAtual(documento.Estabelecimento).Regime == (int)Sped.EFD.Cadastro.RegimeCalculo.Real)
                    {


                        if (string.IsNullOrEmpty(tributo.CST))
                        {
                            if (Mensagens == null)
                                throw new Exception("Campo CSTB/CSOSN Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                            Mensagens.Add("Campo CSTB/CSOSN Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                        }

                        // CSTs 30, 40, 41, 50 and 60 must carry zero base, rate and value, and
                        // each nonzero field adds its own message.
                        if (tributo.CST == "30" || tributo.CST == "40" || tributo.CST == "41" || tributo.CST == "50" || tributo.CST == "60")
                        {
                            if (tributo.BaseCalculo > 0)
                            {

                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Base de calculo deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Base de calculo deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }

                            if (tributo.Aliquota > 0)
                            {
                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Alíquota deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Alíquota deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                            if (tributo.Valor > 0)
                            {
                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Valor deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);
                                Mensagens.Add("O valor do campo ICMS Valor deve ser igual a “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                        }
                        // Any CST outside 30, 40, 41, 50, 60 and 90 needs all three fields above
                        // zero. CST 90 falls in neither group and has no amount rule. An empty CST
                        // falls into this group, so it can add these messages after the
                        // missing-CST one.
                        if (tributo.CST != "30" && tributo.CST != "40" && tributo.CST != "41" && tributo.CST != "50" && tributo.CST != "60" && tributo.CST != "90")
                        {
                            if (tributo.BaseCalculo == 0)
                            {
                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Base de calculo deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Base de calculo deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }

                            if (tributo.Aliquota == 0)
                            {

                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Alíquota deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Alíquota deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                            if (tributo.Valor == 0)
                            {
                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Valor deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Valor deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem diferentes a 30, 40, 41, 50, ou 60. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }

                        }
                        // These CSTs also belong to the group above, so CST 00 with a zero rate
                        // adds two messages: the general one and this one.
                        if (tributo.CST == "00" || tributo.CST == "10" || tributo.CST == "20" || tributo.CST == "70")
                        {
                            if (tributo.Aliquota == 0)
                            {

                                if (Mensagens == null)
                                    throw new Exception("O valor do campo ICMS Alíquota deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 00, 10, 20 ou 70. Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("O valor do campo ICMS Alíquota deve ser maior que “0” (zero), quando os dois últimos dígitos do campo ICMS CST forem iguais a 00, 10, 20 ou 70. Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                        }
                    }
                    // For IPI, PIS and COFINS the regime only decides whether a missing CST is
                    // reported; the range checks below run under every regime.
                    if (tributo.TributoTipo == (int)Sped.EFD.Tributo.IPI)
                    {
                        if (EstabelecimentoRepository.RegimeAtual(documento.Estabelecimento).Regime == (int)Sped.EFD.Cadastro.RegimeCalculo.Real && string.IsNullOrEmpty(tributo.CST))
                        {
                            if (Mensagens == null)
                                throw new Exception("Campo CST IPI Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                            Mensagens.Add("Campo CST IPI Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                        }
                        if (documento.Natureza == (int)Enumerador.Fiscal.DocumentoNatureza.Entrada)
                        {
                            // Entrada IPI rows need a CST from 0 to 49. For example, "50" is
                            // rejected here but accepted on an outgoing document.
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 0 || cst > 49)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST IPI inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("Campo CST IPI inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }

                        }
                        else
                        {
                            // IPI rows on any non-Entrada document need a CST from 50 to 99.
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 50 || cst > 99)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST IPI inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);


                                Mensagens.Add("Campo CST IPI inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                        }
                    }
                    if (tributo.TributoTipo == (int)Sped.EFD.Tributo.PIS)
                    {
                        if (EstabelecimentoRepository.RegimeAtual(documento.Estabelecimento).Regime == (int)Sped.EFD.Cadastro.RegimeCalculo.Real && string.IsNullOrEmpty(tributo.CST))
                        {
                            if (Mensagens == null)
                                throw new Exception("Campo CST PIS Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                            Mensagens.Add("Campo CST PIS Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                        }
                        if (documento.Natureza == (int)Enumerador.Fiscal.DocumentoNatureza.Entrada)
                        {
                            // PIS ranges are the reverse of IPI: Entrada needs 50 to 99 and other
                            // natures need 1 to 49. A null CST converts to 0, which fails both
                            // ranges.
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 50 || cst > 99)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST PIS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("Campo CST PIS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }

                        }
                        else
                        {
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 1 || cst > 49)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST PIS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("Campo CST PI inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);

                            }
                        }

                    }
                    if (tributo.TributoTipo == (int)Sped.EFD.Tributo.COFINS)
                    {
                        if (EstabelecimentoRepository.RegimeAtual(documento.Estabelecimento).Regime == (int)Sped.EFD.Cadastro.RegimeCalculo.Real && string.IsNullOrEmpty(tributo.CST))
                        {
                            if (Mensagens == null)
                                throw new Exception("Campo CST COFINS Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                            Mensagens.Add("Campo CST COFINS Obrigatório, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                        }
                        // COFINS uses the same ranges as PIS: 50 to 99 for Entrada, 1 to 49
                        // otherwise.
                        if (documento.Natureza == (int)Enumerador.Fiscal.DocumentoNatureza.Entrada)
                        {
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 50 || cst > 99)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST COFINS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("Campo CST COFINS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                        }
                        else
                        {
                            int cst = Convert.ToInt32(tributo.CST);
                            if (cst < 1 || cst > 49)
                            {
                                if (Mensagens == null)
                                    throw new Exception("Campo CST PIS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto.Nome);

                                Mensagens.Add("Campo CST PIS inválido para operação, Item: " + item.ItemSequencia.ToString() + " - " + produto?.Nome);
                            }
                        }

                    }
                }
            }

            // Queued CFOP-consistency errors are thrown here in both modes, joined with "<br>"
            // into one message. When any exist, the totals checks below do not run, and messages
            // already added to Mensagens are not part of this exception.
            if (mensagens.Any())
                throw new Exception(String.Join("<br>", mensagens.ToArray()));
            // Flattens every item's tax rows into one list. The four filtered sequences below are
            // lazy and are re-enumerated by each Sum.
            List<DocumentoItemTributo> documentoTributos = documento.DocumentoItem.SelectMany(x =>
            {
                return x.DocumentoItemTributo;
            }).ToList();
            var ICMS = documentoTributos.Where(y => y.TributoTipo == (int)Sped.EFD.Tributo.ICMS);
            var IPI = documentoTributos.Where(y => y.TributoTipo == (int)Sped.EFD.Tributo.IPI);
            var PIS = documentoTributos.Where(y => y.TributoTipo == (int)Sped.EFD.Tributo.PIS);
            var COFINS = documentoTributos.Where(y => y.TributoTipo == (int)Sped.EFD.Tributo.COFINS);
            // Totals are compared after rounding both sides to two decimals. Decimal Math.Round
            // without a mode rounds halves to even, so 10.005 becomes 10.00 and 10.015 becomes
            // 10.02. When no row is ICMS the sum is zero, so any nonzero document ICMSValor fails.
            if (Math.Round(documento.ICMSValor, 2) != Math.Round(ICMS.Sum(x => x.Valor), 2))
            {

                if (Mensagens == null)
                    throw new Exception("A soma dos valores do ICMS dos itens está diferente do valor total do ICMS do documento.");


                Mensagens.Add("A soma dos valores do ICMS dos itens está diferente do valor total do ICMS do documento.");
            }
            if (Math.Round(documento.ICMSBase, 2) != Math.Round(ICMS.Sum(x => x.BaseCalculo), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de ICMS Base de cálculo dos itens está diferente do valor total da ICMS Base de cálculo do documento.");

                Mensagens.Add("A soma dos valores de ICMS Base de cálculo dos itens está diferente do valor total da ICMS Base de cálculo do documento.");
            }
            if (Math.Round(documento.ICMSSTValor, 2) != Math.Round(ICMS.Sum(x => x.ValorST), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores do ICMS ST dos itens está diferente do valor total do ICMS ST do documento.");

                Mensagens.Add("A soma dos valores do ICMS ST dos itens está diferente do valor total do ICMS ST do documento.");
            }
            // Rows with a null STBaseCalculo are filtered out first because reading Value on a
            // null would throw. The message embeds both rounded figures.
            if (Math.Round(documento.ICMSSTBase, 2) != Math.Round(ICMS.Where(x => x.STBaseCalculo != null).Sum(x => x.STBaseCalculo.Value), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de ICMS ST Base de cálculo dos itens " + Math.Round(documento.ICMSSTBase, 2).ToString() + " está diferente do valor total da ICMS ST Base de cálculo do documento " + Math.Round(ICMS.Where(x => x.STBaseCalculo != null).Sum(x => x.STBaseCalculo.Value), 2).ToString() + ".");

                Mensagens.Add("A soma dos valores de ICMS ST Base de cálculo dos itens " + Math.Round(documento.ICMSSTBase, 2).ToString() + " está diferente do valor total da ICMS ST Base de cálculo do documento " + Math.Round(ICMS.Where(x => x.STBaseCalculo != null).Sum(x => x.STBaseCalculo.Value), 2).ToString() + ".");
            }
            if (Math.Round(documento.IPIValor, 2) != Math.Round(IPI.Sum(x => x.Valor), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores do IPI dos itens está diferente do valor total do IPI do documento.");

                Mensagens.Add("A soma dos valores do IPI dos itens está diferente do valor total do IPI do documento.");
            }
            if (Math.Round(documento.PISValor, 2) != Math.Round(PIS.Sum(x => x.Valor), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores do PIS dos itens está diferente do valor total do PIS do documento.");

                Mensagens.Add("A soma dos valores do PIS dos itens está diferente do valor total do PIS do documento.");
            }
            // COFINS alone tolerates a gap. Once the rounded totals differ, the unrounded absolute
            // difference must exceed 0.02 before a message is raised. Example: document 10.00
            // against items 10.03 differs by 0.03 and is reported; against items 10.02 the
            // difference is 0.02 and passes.
            if (Math.Round(documento.COFINSValor, 2) != Math.Round(COFINS.Sum(x => x.Valor), 2))
            {
                decimal CalCANC = 0;
                if (documento.COFINSValor > COFINS.Sum(x => x.Valor))
                {
                    CalCANC = documento.COFINSValor - COFINS.Sum(x => x.Valor);
                }
                else if (COFINS.Sum(x => x.Valor) > documento.COFINSValor)
                {
                    CalCANC = COFINS.Sum(x => x.Valor) - documento.COFINSValor;
                }
                // Convert.ToDecimal(0.02) turns the double literal into the decimal limit 0.02.
                if (CalCANC > Convert.ToDecimal(0.02))
                {
                    if (Mensagens == null)
                        throw new Exception("A soma dos valores do COFINS dos itens está diferente do valor total do COFINS do documento.");

                    Mensagens.Add("A soma dos valores do COFINS dos itens está diferente do valor total do COFINS do documento.");
                }
            }
            // These two totals are summed from fields on the items themselves, not from tax rows.
            if (Math.Round(documento.ValorICMSFCPUFDestino, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.ValorICMSFCPUFDestino), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de ICMS FCP UF Destino dos itens está diferente do valor total do ICMS FCP UF Destino do documento.");

                Mensagens.Add("A soma dos valores de ICMS FCP UF Destino dos itens está diferente do valor total do ICMS FCP UF Destino do documento.");
            }
            if (Math.Round(documento.ValorICMSUFDestinatario, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.ValorICMSUFDestinatario), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de ICMS UF Destinatário dos itens está diferente do valor total do ICMS UF Destinatário do documento.");

                Mensagens.Add("A soma dos valores de ICMS UF Destinatário dos itens está diferente do valor total do ICMS UF Destinatário do documento.");
            }
            decimal PrecoTotal = documento.DocumentoItem.Sum(x => x.SubTotal);
            // Item subtotals and TotalItens may differ by up to 0.02 without an error; a larger
            // difference is reported. When the item sum is higher, the document's TotalItens is
            // raised in place to match. For example, subtotals of 100.01 against TotalItens 100.00
            // leave TotalItens at 100.01 on the object the caller holds.
            if (PrecoTotal > documento.TotalItens)
            {
                decimal Calcpreco = PrecoTotal - documento.TotalItens;
                if (Calcpreco <= Convert.ToDecimal(0.02))
                {
                    documento.TotalItens += Calcpreco;
                }
            }
            else if (documento.TotalItens > PrecoTotal)
            {
                // When TotalItens is higher by 0.02 or less, only the local PrecoTotal is raised,
                // so the document keeps its value and the check passes. Example: TotalItens 50.02
                // against subtotals of 50.00 sets PrecoTotal to 50.02.
                decimal Calcpreco = documento.TotalItens - PrecoTotal;
                if (Calcpreco <= Convert.ToDecimal(0.02))
                {
                    PrecoTotal += Calcpreco;
                }
            }
            // This comparison is exact, with no rounding. Any gap above 0.02 survives the
            // adjustments above and is reported.
            if (PrecoTotal != documento.TotalItens)
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores dos itens está diferente do valor total dos itens do documento.");

                Mensagens.Add("A soma dos valores dos itens está diferente do valor total dos itens do documento.");
            }
            // The freight, insurance, other-expenses and discount totals must each match their
            // item sums after two-decimal rounding, with no tolerance.
            if (Math.Round(documento.TotalFrete, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.Frete), 2))
            {

                if (Mensagens == null)
                    throw new Exception("A soma dos valores de Frete dos itens está diferente do valor total do Frete do documento.");

                Mensagens.Add("A soma dos valores de Frete dos itens está diferente do valor total do Frete do documento.");
            }

            if (Math.Round(documento.TotalSeguro, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.Seguro), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de Seguro dos itens está diferente do valor total do Seguro do documento.");

                Mensagens.Add("A soma dos valores de Seguro dos itens está diferente do valor total do Seguro do documento.");
            }

            if (Math.Round(documento.TotalOutrasDespesas, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.OutrasDespesasValor), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de Outras Despesas dos itens está diferente do valor total de Outras Despesas do documento.");

                Mensagens.Add("A soma dos valores de Outras Despesas dos itens está diferente do valor total de Outras Despesas do documento.");
            }

            if (Math.Round(documento.TotalDesconto, 2) != Math.Round(documento.DocumentoItem.Sum(x => x.DescontoValor), 2))
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores de Desconto dos itens está diferente do valor total do Desconto do documento.");

                Mensagens.Add("A soma dos valores de Desconto dos itens está diferente do valor total do Desconto do documento.");
            }
            // Rebuilds the expected document total from item figures: the item PrecoTotal sum plus
            // IPI, freight, ICMS ST, FCP ST, other expenses and insurance, minus discount. Each
            // part is rounded to two decimals except the PrecoTotal sum, which is rounded only
            // inside the final sum.
            var somaipi = Math.Round(IPI.Sum(x => x.Valor), 2);
            var somafrete = Math.Round(documento.DocumentoItem.Sum(x => x.Frete), 2);
            var somaseguro = Math.Round(documento.DocumentoItem.Sum(x => x.Seguro), 2);
            var somadesconto = Math.Round(documento.DocumentoItem.Sum(x => x.DescontoValor), 2);
            var somaoutrasdespesas = Math.Round(documento.DocumentoItem.Sum(x => x.OutrasDespesasValor), 2);
            var somavST = Math.Round(ICMS.Sum(x => x.ValorST), 2);
            var somavICMSFCPST = Math.Round(ICMS.Sum(x => x.ICMSFCPSTValor), 2);
            var somaAntecipacaoCategoria = documento.DocumentoItem.Sum(x => x.PrecoTotal);
            var somaCategoria = Math.Round(documento.TotalNota, 2);
            // Example: items 100.00, IPI 5.00, freight 10.00, discount 2.00 and every other part
            // zero give 113.00, which the rounded TotalNota must match.
            var somaprecototal = Math.Round(somaAntecipacaoCategoria + somaipi + somafrete + somavST + somavICMSFCPST + somaoutrasdespesas + somaseguro - somadesconto, 2);
            // Only a gap of exactly 0.01 is absorbed, by raising the smaller local value. Both
            // sides are already rounded to cents, so a gap of 0.02 or more stays and is reported.
            // Neither adjustment writes back to the document.
            if (somaCategoria > somaprecototal)
            {
                decimal Calcpreco = somaCategoria - somaprecototal;
                if (Calcpreco == Convert.ToDecimal(0.01))
                {
                    somaprecototal += Calcpreco;
                }
            }
            else if (somaprecototal > somaCategoria)
            {
                decimal Calcpreco = somaprecototal - somaCategoria;
                if (Calcpreco == Convert.ToDecimal(0.01))
                {
                    somaCategoria += Calcpreco;
                }
            }
            if (somaCategoria != somaprecototal)
            {
                if (Mensagens == null)
                    throw new Exception("A soma dos valores que compoem o Total do documento dos itens está diferente do valor total do documento.");

                Mensagens.Add("A soma dos valores que compoem o Total do documento dos itens está diferente do valor total do documento.");
            }
            // Reached only when nothing threw. In list mode the caller reads the accumulated
            // messages from the same list it passed in.
            return Mensagens;
        }




    }
}
