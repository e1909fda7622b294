/*
 * Records cash moving into and out of a register (Caixa) as TransferenciaConta rows, and edits or
 * deletes those rows. Sangria sends money from the register's financial account to another
 * account. Suprimento brings money from another account into the register's account. Each method
 * checks the user's EmpresaID against the register, transfer or account it loaded, writes through
 * the shared context, and then adds a CaixaHistorico line describing the change. The create
 * methods rethrow failures as a new Exception, the edit and delete methods report them through
 * GenericResult, and AtualizaCaixaValor has no catch. In the balance check, a transfer whose
 * origin is the register's account counts as a sangria, and one whose destination is that account
 * counts as a suprimento.
 */
namespace Repository.Movimentacao
{
    using Infra.Resource;
    using Models.Financeiro;
    using Models.Movimentacao;
    using Models.Seguranca;
    using Repository.Financeiro;
    using Repository.Seguranca;
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class CaixaRepository : GenericRepository<Caixa>
    {
        /// <summary>
        /// Creates a withdrawal from the register and returns that register. validaSincronizacao
        /// set to false skips the cash-available check. RecalculaCaixa is copied onto the
        /// register's RecalcularCaixa flag.
        /// </summary>
        public Caixa Sangria(TransferenciaConta transferenciaConta, Usuario usuario, byte caixaTipo, bool validaSincronizacao = true, bool RecalculaCaixa = false)
        {
            try
            {
                // The user must have a linked PessoaID. It is used to find the open register and,
                // through usuario.Pessoa, to name the user in the history text.
                if (!usuario.PessoaID.HasValue)
                {
                    throw new Exception("Usuário não encontrado");
                }
                if (transferenciaConta.Valor <= 0)
                {
                    throw new Exception("Valor não pode ser zero ou menor que zero");
                }
                // A nonzero CaixaID on the transfer selects that register directly. A null or 0
                // CaixaID falls back to the register this person has open for the given company
                // and caixaTipo.
                var caixa = transferenciaConta.CaixaID.HasValue && transferenciaConta.CaixaID.Value != 0 ? ObterPorId(transferenciaConta.CaixaID.Value) : GetCaixaAbertoPorPessoa(usuario.PessoaID.Value, usuario.EmpresaID, caixaTipo);
                // A register from another company is reported as not found, the same as a missing
                // one.
                if (caixa == null || caixa.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Caixa não encontrado");
                }
                var contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                var contaFinanceiraDestino = contaFinanceiraRepository.ObterPorId(transferenciaConta.ContaFinanceiraDestinoID);
                if (contaFinanceiraDestino == null || contaFinanceiraDestino.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Conta Financeira não encontrado");
                }
                if (!contaFinanceiraDestino.Ativo)
                {
                    throw new Exception("Conta Financeira não se encontra ativa");
                }
                // Moving money from the register's account into that same account would not take
                // anything out, so it is rejected.
                if (contaFinanceiraDestino.ID == caixa.ContaFinanceiraID)
                {
                    throw new Exception("Conta Financeira não pode ser a mesma Conta Financeira do Caixa");
                }
                // Sums the earlier withdrawals of this register: its transfers that leave the
                // register's account. DefaultIfEmpty(0) makes the sum 0 when there are none. The
                // new transfer is not yet added, so it is not counted here.
                var TotalSangria = context.TransferenciaConta.AsNoTracking().Where(w => w.CaixaID != null && w.CaixaID.Value == caixa.ID && w.EmpresaID == usuario.EmpresaID && w.ContaFinanceiraOrigemID == caixa.ContaFinanceiraID).Select(s => s.Valor).DefaultIfEmpty(0).Sum();
                // Sums the earlier suprimentos of this register: its transfers that arrive in the
                // register's account.
                var TotalSuprimento = context.TransferenciaConta.AsNoTracking().Where(w => w.CaixaID != null && w.CaixaID.Value == caixa.ID && w.EmpresaID == usuario.EmpresaID && w.ContaFinanceiraDestinoID == caixa.ContaFinanceiraID).Select(s => s.Valor).DefaultIfEmpty(0).Sum();
                // Only the opening amounts of cash-type payment methods
                // (FormaPagamentoTipo.Dinheiro) count toward the cash available.
                var ValorInicioCaixa = caixa.CaixaValor.Where(w => w.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro).Select(s => s.ValorInicio).DefaultIfEmpty(0).Sum();
                var TotalReceita = GetContasPorCaixaTotalDinheiroReceitas(caixa);
                var TotalDespesas = GetContasPorCaixaTotalDinheiroDespesas(caixa);
                // The balance check is skipped when validaSincronizacao is false or when the
                // user's establishment has PermitirSangriaComValorNegativo set to true. A null
                // setting means the check still runs.
                if (!validaSincronizacao || (usuario.Estabelecimento.PermitirSangriaComValorNegativo != null && usuario.Estabelecimento.PermitirSangriaComValorNegativo.Value))
                {
                    //nada faz
                }
                else
                {
                    // Worked example: opening cash 100 + suprimentos 50 + cash revenue 200 − cash
                    // expenses 30 − earlier sangrias 70 gives 250 available.
                    var TotalDisponivel = ValorInicioCaixa + TotalSuprimento + TotalReceita - TotalDespesas - TotalSangria;
                    // With 250 available, a withdrawal of 300 throws here. A DeliveryExpress
                    // register is exempt and may go below zero.
                    if (transferenciaConta.Valor > TotalDisponivel && caixaTipo != (byte)Enumerador.Movimentacao.CaixaTipo.DeliveryExpress)
                    {
                        throw new Exception("Você não tem esse valor no caixa");
                    }
                }
                // Transfers synced as Mobile or MobileV2 keep the Data they arrived with. For any
                // other sync type, an unset date (DateTime.MinValue) becomes the current server
                // time.
                if (transferenciaConta.SincronizacaoTipo != (byte)Enumerador.Pdv.SincronizaTipo.Mobile && transferenciaConta.SincronizacaoTipo != (byte)Enumerador.Pdv.SincronizaTipo.MobileV2 && transferenciaConta.Data == DateTime.MinValue)
                {
                    transferenciaConta.Data = DateTime.Now;
                }
                // Origin and destination establishment are both the user's, so a sangria never
                // moves money between establishments.
                transferenciaConta.EstabelecimentoDestinoID = usuario.EstabelecimentoID;
                transferenciaConta.EstabelecimentoOrigemID = usuario.EstabelecimentoID;
                transferenciaConta.EstabelecimentoOrigemNome = usuario.Estabelecimento.Nome;
                transferenciaConta.EstabelecimentoDestinoNome = usuario.Estabelecimento.Nome;
                transferenciaConta.UsuarioCriarID = usuario.Id;
                transferenciaConta.ContaFinanceiraDestinoNome = contaFinanceiraDestino.Nome;
                // The origin is forced to the register's account, whatever the caller sent. This
                // is what makes the row count in TotalSangria on later calls.
                transferenciaConta.ContaFinanceiraOrigemID = caixa.ContaFinanceiraID;
                transferenciaConta.ContaFinanceiraOrigemNome = caixa.ContaFinanceira.Nome;
                transferenciaConta.Situacao = (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado;
                transferenciaConta.Natureza = (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Sangria;
                // CaixaID is written back from the resolved register, so a transfer that came in
                // with no CaixaID is now tied to the open register found above.
                transferenciaConta.CaixaID = caixa.ID;
                context.TransferenciaConta.Add(transferenciaConta);
                // The flag is set on the loaded register before SaveChanges is called, alongside
                // the new transfer.
                caixa.RecalcularCaixa = RecalculaCaixa;
                context.SaveChanges(usuario);
                var caixaHistorico = new CaixaHistoricoRepository(context);
                // The history entry is added only after the save succeeds. Valor uses the "N"
                // format of the current culture, so 1500 appears as "1.500,00" under pt-BR.
                caixaHistorico.Novo(new CaixaHistorico()
                {
                    CaixaID = caixa.ID,
                    Descricao = "Sangria de " + transferenciaConta.Valor.ToString("N") + " criado às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Pessoa.ApelidoOuNome,
                    UsuarioID = usuario.Id
                });
                return caixa;
            }
            catch (Exception ss)
            {
                // Every failure, validation messages included, is rethrown as a plain Exception
                // whose message comes from InnerException.Exception.
                throw new Exception(Infra.Resource.InnerException.Exception(ss, true));
            }
        }

        /// <summary>
        /// Deletes a sangria or suprimento and records it in the register's history. It returns a
        /// result instead of throwing. TransferenciaTipo is used only as the label in the history
        /// text.
        /// </summary>
        public GenericResult<bool> ExcluirTranferencia(long TranferenciaContaID, Usuario usuario, string TransferenciaTipo)
        {
            GenericResult<bool> genericResult = new GenericResult<bool>();
            try
            {
                if (!usuario.PessoaID.HasValue)
                {
                    throw new Exception("Usuário não encontrado");
                }
                var transferenciaContaRepository = new TransferenciaContaRepository(context);
                var transferenciaConta = transferenciaContaRepository.ObterPorId(TranferenciaContaID);
                // A transfer from another company is treated as missing.
                if (transferenciaConta == null || transferenciaConta.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Transferência não encontrada");
                }

                // The history line is built before the deletion, while the loaded transfer's Caixa
                // and Valor can still be read.
                var caixaHistorico = new CaixaHistoricoRepository(context);
                caixaHistorico.Novo(new CaixaHistorico()
                {
                    CaixaID = transferenciaConta.Caixa.ID,
                    Descricao = TransferenciaTipo + " de " + transferenciaConta.Valor.ToString("N") + " excluído às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Pessoa.ApelidoOuNome,
                    UsuarioID = usuario.Id
                });

                transferenciaContaRepository.ExcluirTransferenciaConta(TranferenciaContaID, usuario);
                genericResult.Message = "Sucesso ao excluir Tranferencia";
                genericResult.Success = true;
                return genericResult;
            }
            catch (Exception ex)
            {
                // On failure, Success is false and the message comes from
                // InnerException.Exception, so callers must check Success.
                genericResult.Message = Infra.Resource.InnerException.Exception(ex, false);
                genericResult.Success = false;
                return genericResult;
            }
        }

        /// <summary>
        /// Re-enters the counted amount for one payment-method row of a register. id is the
        /// register's ID and caixaValor is the ID of a CaixaValor row within that register.
        /// </summary>
        public GenericResult<bool> AtualizaCaixaValor(long id, long caixaValor, decimal valor, Usuario usuario)
        {
            var autorizacaoRepository = new AutorizacaoRepository(context);
            // The permission check runs before any lookup. Without the permission it throws
            // instead of returning a failed GenericResult.
            if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Caixa/AutorizarConferenciaRecalculo", ""))
            {
                throw new Exception("Atenção: Você não tem autorização para esta ação");
            }

            var genericResult = new GenericResult<bool>();
            var caixaRepository = new CaixaRepository(context);
            var caixaHistoricoRepository = new CaixaHistoricoRepository(context);
            var caixa = caixaRepository.ObterPorIdComIncludes(p => p.ID == id);
            if (caixa == null || caixa.EmpresaID != usuario.EmpresaID)
            {
                throw new Exception("Caixa não encontrado");
            }
            // The row is searched only among this register's CaixaValor rows, so an ID that
            // belongs to another register matches nothing.
            var caixaValorRef = caixa.CaixaValor.FirstOrDefault(p => p.ID == caixaValor);
            if (caixaValorRef != null)
            {
                // The history compares the original ValorInformado with the new value, not with an
                // earlier re-entered value. For example, "de 80,00 para 95,00".
                caixaHistoricoRepository.Novo(new CaixaHistorico
                {
                    CaixaID = caixa.ID,
                    Descricao = "Valor Re-Informado da forma de pagamento " + caixaValorRef.FormaPagamentoNome + "  de " + caixaValorRef.ValorInformado.ToString("N") + " para " + valor.ToString("N") + " às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Pessoa.ApelidoOuNome,
                    UsuarioID = usuario.Id
                });
            }

            // ValorInformado itself is left unchanged, and the new amount goes into
            // ValorReInformado with its status marked JA_RE_INFORMADO. When no row matches,
            // nothing is saved and the method still reports success.
            if (caixaValorRef != null)
            {
                caixaValorRef.ValorReInformado = valor;
                caixaValorRef.StatusReInformado = Models.Movimentacao.CaixaValorStatus.JA_RE_INFORMADO;
                context.SaveChanges(usuario);
            }
            genericResult.Message = "Sucesso atualizar informação!";
            genericResult.Success = true;
            return genericResult;

        }
        /// <summary>
        /// Changes the amount and, depending on TransferenciaTipo, one account of an existing
        /// transfer. "Sangria" allows changing the destination and "Suprimento" allows changing the
        /// origin. Any other text changes only Valor.
        /// </summary>
        public GenericResult<bool> EditarTransferencia(TransferenciaConta transferenciaConta, Usuario usuario, bool recalculaCaixa = false, string TransferenciaTipo = "")
        {
            GenericResult<bool> genericResult = new GenericResult<bool>();
            try
            {
                if (!usuario.PessoaID.HasValue)
                {
                    throw new Exception("Usuário não encontrado");
                }
                var transferenciaContaRepository = new TransferenciaContaRepository(context);
                var caixaRepository = new CaixaRepository(context);
                var transferenciaContaRef = transferenciaContaRepository.ObterPorId(transferenciaConta.ID);
                if (transferenciaContaRef == null || transferenciaContaRef.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Sangria não encontrada");
                }
                if (transferenciaConta.Valor <= 0)
                {
                    throw new Exception("Valor não pode ser zero ou menor que zero");
                }
                // The old amount is kept before it is overwritten, for the history line.
                var valorAntigo = transferenciaContaRef.Valor;
                transferenciaContaRef.Valor = transferenciaConta.Valor;
                var contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                if (TransferenciaTipo == "Sangria")
                {
                    var contaFinanceiraDestino = contaFinanceiraRepository.ObterPorId(transferenciaConta.ContaFinanceiraDestinoID);
                    if (contaFinanceiraDestino == null || contaFinanceiraDestino.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Conta Financeira não encontrado");
                    }
                    // An inactive account is accepted only when it is the destination the transfer
                    // already has. This lets a transfer on an account deactivated later still be
                    // edited.
                    if (!contaFinanceiraDestino.Ativo && contaFinanceiraDestino.ID != transferenciaContaRef.ContaFinanceiraDestinoID)
                    {
                        throw new Exception("Conta Financeira não se encontra ativa");
                    }
                    transferenciaContaRef.ContaFinanceiraDestinoID = transferenciaConta.ContaFinanceiraDestinoID;
                    transferenciaContaRef.ContaFinanceiraDestinoNome = contaFinanceiraDestino.Nome;
                }
                else if (TransferenciaTipo == "Suprimento")
                {
                    var contaFinanceiraOrigem = contaFinanceiraRepository.ObterPorId(transferenciaConta.ContaFinanceiraOrigemID);
                    if (contaFinanceiraOrigem == null || contaFinanceiraOrigem.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Conta Financeira não encontrado");
                    }
                    // Same rule on the origin side for a suprimento.
                    if (!contaFinanceiraOrigem.Ativo && contaFinanceiraOrigem.ID != transferenciaContaRef.ContaFinanceiraOrigemID)
                    {
                        throw new Exception("Conta Financeira não se encontra ativa");
                    }
                    transferenciaContaRef.ContaFinanceiraOrigemID = transferenciaConta.ContaFinanceiraOrigemID;
                    transferenciaContaRef.ContaFinanceiraOrigemNome = contaFinanceiraOrigem.Nome;
                }
                // The register is looked up from the stored transfer's CaixaID, not from the
                // caller's object, so the edit cannot move the transfer to another register.
                var caixaRef = caixaRepository.ObterPorId(transferenciaContaRef.CaixaID);
                if (caixaRef != null)
                {
                    caixaRef.RecalcularCaixa = recalculaCaixa;
                }
                context.SaveChanges();
                var caixaHistorico = new CaixaHistoricoRepository(context);
                caixaHistorico.Novo(new CaixaHistorico()
                {
                    CaixaID = caixaRef.ID,
                    Descricao = TransferenciaTipo + " de " + valorAntigo.ToString("N") + " modificada para " + transferenciaConta.Valor.ToString("N") + " às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Pessoa.ApelidoOuNome,
                    UsuarioID = usuario.Id
                });
                genericResult.Message = "Sucesso ao editar Sangria";
                genericResult.Success = true;
                return genericResult;
            }
            catch (Exception ex)
            {
                genericResult.Message = Infra.Resource.InnerException.Exception(ex, false);
                genericResult.Success = false;
                return genericResult;
            }
        }

        /// <summary>
        /// Creates a suprimento into the register and returns that register. It follows the same
        /// resolution and checks as Sangria, but has no cash-available check.
        /// </summary>
        public Caixa Suprimento(TransferenciaConta transferenciaConta, Usuario usuario, byte caixaTipo, bool RecalculaCaixa = false)
        {
            try
            {
                if (!usuario.PessoaID.HasValue)
                {
                    throw new Exception("Usuário não encontrado");
                }
                if (transferenciaConta.Valor <= 0)
                {
                    throw new Exception("Valor não pode ser zero ou menor que zero");
                }
                var caixaHistorico = new CaixaHistoricoRepository(context);
                // A nonzero CaixaID selects that register, and otherwise the user's open register
                // of caixaTipo is used, exactly as in Sangria.
                var caixa = transferenciaConta.CaixaID.HasValue && transferenciaConta.CaixaID.Value != 0 ? ObterPorId(transferenciaConta.CaixaID.Value) : GetCaixaAbertoPorPessoa(usuario.PessoaID.Value, usuario.EmpresaID, caixaTipo);
                if (caixa == null || caixa.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Caixa não encontrado...");
                }
                var contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                var contaFinanceiraOrigem = contaFinanceiraRepository.ObterPorId(transferenciaConta.ContaFinanceiraOrigemID);
                if (contaFinanceiraOrigem == null || contaFinanceiraOrigem.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Conta Financeira não encontrado");
                }
                if (!contaFinanceiraOrigem.Ativo)
                {
                    throw new Exception("Conta Financeira não se encontra ativa");
                }
                // Bringing money from the register's own account into itself is rejected.
                if (contaFinanceiraOrigem.ID == caixa.ContaFinanceiraID)
                {
                    throw new Exception("Conta Financeira não pode ser a mesma Conta Financeira do Caixa");
                }

                if (transferenciaConta.SincronizacaoTipo != (byte)Enumerador.Pdv.SincronizaTipo.Mobile && transferenciaConta.SincronizacaoTipo != (byte)Enumerador.Pdv.SincronizaTipo.MobileV2 && transferenciaConta.Data == DateTime.MinValue)
                {
                    transferenciaConta.Data = DateTime.Now;
                }
                transferenciaConta.EstabelecimentoDestinoID = usuario.EstabelecimentoID;
                transferenciaConta.EstabelecimentoOrigemID = usuario.EstabelecimentoID;
                transferenciaConta.EstabelecimentoOrigemNome = usuario.Estabelecimento.Nome;
                transferenciaConta.EstabelecimentoDestinoNome = usuario.Estabelecimento.Nome;
                transferenciaConta.UsuarioCriarID = usuario.Id;
                transferenciaConta.ContaFinanceiraOrigemNome = contaFinanceiraOrigem.Nome;
                // The destination is forced to the register's account, so the row counts in
                // Sangria's TotalSuprimento on later calls.
                transferenciaConta.ContaFinanceiraDestinoID = caixa.ContaFinanceiraID;
                transferenciaConta.ContaFinanceiraDestinoNome = caixa.ContaFinanceira.Nome;
                transferenciaConta.Situacao = (byte)Enumerador.Financeiro.TransferenciaContaSituacao.Autorizado;
                // The transfer is stored as Autorizado with nature Suprimento and is tied to the
                // resolved register.
                transferenciaConta.Natureza = (byte)Enumerador.Financeiro.TransferenciaContaNatureza.Suprimento;
                transferenciaConta.CaixaID = caixa.ID;
                context.TransferenciaConta.Add(transferenciaConta);
                caixa.RecalcularCaixa = RecalculaCaixa;
                context.SaveChanges(usuario);
                var caixaHistoricoRef = new CaixaHistorico();
                caixaHistoricoRef.CaixaID = caixa.ID;
                caixaHistoricoRef.Descricao = "Suprimento de " + transferenciaConta.Valor.ToString("N") + " criado às " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " por " + usuario.Pessoa.ApelidoOuNome;
                caixaHistoricoRef.UsuarioID = usuario.Id;
                // The history entry is added only after the save succeeds, using the history
                // repository created at the start of the method.
                caixaHistorico.Novo(caixaHistoricoRef);
                return caixa;
            }
            catch (Exception ss)
            {
                // Failures are rethrown as a plain Exception with a message from
                // InnerException.Exception. The second argument here differs from the one Sangria
                // passes.
                throw new Exception(Infra.Resource.InnerException.Exception(ss, false));
            }
        }
    }
}
