/*
 * Stores, validates and reads point-of-sale terminals (FrenteCaixa) together with their authorised
 * users and numbering configurations, all scoped to a company. Query methods filter by company,
 * establishment and terminal type, and return either entities or id/name pairs for combo boxes.
 * Salvar runs the full create or update inside one database transaction: it validates, checks
 * authorisation, keeps the linked financial account in step, then copies fields and syncs the
 * child collections. The contingency methods and the numbering methods act on the terminal's first
 * active configuration, and the contingency methods fall back to the establishment when there is
 * none.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.dbo;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Fiscal;
using Repository.Financeiro;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Fiscal;
using ViewModels.Configuracao;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Repository for FrenteCaixa rows; every public method takes the company from its arguments or
    /// from the Usuario, so results never cross companies.
    /// </summary>
    public class FrenteCaixaRepository : GenericRepository<FrenteCaixa>
    {
        /// <summary>
        /// All queries and saves go through the shared EntitiesContext handed to the base
        /// repository, so repositories built on the same context share one unit of work.
        /// </summary>
        public FrenteCaixaRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns tracked entities for one establishment; rows with no establishment are excluded
        /// explicitly.
        /// </summary>
        public List<FrenteCaixa> ObterTodosPorEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.FrenteCaixa.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID != null && x.EstabelecimentoID.Value == estabelecimentoId).ToList();
        }

        /// <summary>
        /// Read-only list of every terminal of one type in the company, across all establishments,
        /// ordered by name.
        /// </summary>
        public List<FrenteCaixa> ObterTodosPorTipo(int empresaId, byte tipo)
        {
            return context.FrenteCaixa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Tipo == tipo).OrderBy(o => o.Nome).ToList();
        }

        /// <summary>
        /// Rows with no establishment can't equal the given ID, so they drop out of the filter as
        /// well.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosPorTipoEstabelecimento(int empresaId, long estabelecimentoId, byte tipo)
        {
            return context.FrenteCaixa.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID.Value == estabelecimentoId && w.Tipo == tipo).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Matches terminals whose establishment is any of the given IDs; an empty list yields an
        /// empty result.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosPorEstabelecimentoComboBox(int empresaId, List<long> estabelecimentoIds)
        {
            return context.FrenteCaixa.AsNoTracking().Where(w => w.EmpresaID == empresaId && estabelecimentoIds.Contains(w.EstabelecimentoID.Value)).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }
        
        /// <summary>
        /// Same as the method above, but id2 carries the establishment ID, or 0 when it is null, so
        /// the caller can group the entries by establishment.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosPorEstabelecimentoComboBoxComEstabelecimentoId(int empresaId, List<long> estabelecimentoIds)
        {
            return context.FrenteCaixa.AsNoTracking().Where(w => w.EmpresaID == empresaId && estabelecimentoIds.Contains(w.EstabelecimentoID.Value)).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome, id2 = s.EstabelecimentoID != null ? s.EstabelecimentoID.Value : 0 }).OrderBy(o => o.nome).ToList();
        }
        

        public List<ComboBoxMedioID> ObterTodosPorEmpresaEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            return context.FrenteCaixa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID != null && x.EstabelecimentoID.Value == estabelecimentoId).Select(s => new ComboBoxMedioID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// Tracked Desktop-type terminals in the user's own company and establishment.
        /// </summary>
        public List<FrenteCaixa> ObterTodosDesktop(Usuario usuario)
        {
            return context.FrenteCaixa.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID != null && x.EstabelecimentoID == usuario.EstabelecimentoID && x.Tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Desktop).ToList();
        }

        /// <summary>
        /// Active Desktop terminals across the whole company, whatever their establishment, reduced
        /// to GUID and name for the messaging view model.
        /// </summary>
        public List<RabbitPorViewModel> ObterTodosDesktopEmpresaParaMensageiro(int empresaId)
        {
            return context.FrenteCaixa.Where(x => x.EmpresaID == empresaId && x.Ativo && x.Tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Desktop).Select(s => new RabbitPorViewModel() { GUID = s.GUID, Nome = s.Nome }).ToList();
        }

        /// <summary>
        /// Same filter as ObterTodosDesktop, for the Web type.
        /// </summary>
        public List<FrenteCaixa> ObterTodosWeb(Usuario usuario)
        {
            return context.FrenteCaixa.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID != null && x.EstabelecimentoID == usuario.EstabelecimentoID && x.Tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Web).ToList();
        }

        /// <summary>
        /// Only Web terminals the user is linked to through FrenteCaixaUsuario, ordered by name.
        /// </summary>
        public List<ComboBoxMedioID> ObterTodosPorUsuarioWebComboBox(Usuario usuario)
        {               
            return context.FrenteCaixa.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == usuario.EstabelecimentoID && x.Tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Web && x.FrenteCaixaUsuario.Any(y => y.UsuarioID == usuario.Id))
                .Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome).ToList();
        }

        /// <summary>
        /// True when the user is linked to at least one terminal of any type or status in their own
        /// company and establishment.
        /// </summary>
        public bool UsuarioECaixa(Usuario usuario)
        {
            return context.FrenteCaixa.Any(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == usuario.EstabelecimentoID && x.FrenteCaixaUsuario.Any(y => y.UsuarioID == usuario.Id));
        }

        /// <summary>
        /// Excludes the row being saved by its ID, so re-saving a terminal with its own account is
        /// allowed. Example: id 5, account 12 returns true only if a different terminal in the
        /// company already uses account 12.
        /// </summary>
        public bool ExisteContaFinanceiraCadastrada(int id, long contaFinanceiraId, int empresaId)
        {
            return context.FrenteCaixa.Any(x => x.ID != id && x.ContaFinanceiraID == contaFinanceiraId && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Creates when ID is 0 and updates otherwise; every check runs before any write, and a
        /// failure in any step turns into one Exception carrying the formatted message.
        /// </summary>
        public void Salvar(FrenteCaixa frenteCaixa, Usuario usuario)
        {
            using (var ts = context.Database.BeginTransaction())
            {
                try
                {
                    // The establishment is mandatory and has to belong to the user's company; the
                    // later mapping of 0 to null never applies to it because of this check.
                    if (frenteCaixa.EstabelecimentoID == null || frenteCaixa.EstabelecimentoID == 0) { throw new Exception("Campo Estabelecimento Obrigatório"); }
                    var estabelecimentoId = frenteCaixa.EstabelecimentoID.Value;
                    if (!context.Estabelecimento.Any(e => e.ID == estabelecimentoId && e.EmpresaID == usuario.EmpresaID)) { throw new Exception("Estabelecimento não encontrado"); }
                    // Reads the incoming collection, so a terminal with no authorised user is
                    // rejected on both create and update.
                    if (!frenteCaixa.FrenteCaixaUsuario.Any()) { throw new Exception("É obrigatório no mínimo um usuário com autorização"); }
                    if (ExisteContaFinanceiraCadastrada(frenteCaixa.ID, frenteCaixa.ContaFinanceiraID, usuario.EmpresaID)) { throw new Exception("Esta Conta Financeira já esta cadastrada em outro frente de caixa"); }

                    #region Verificador Operação/Operação Secundaria 
                    // The secondary operation needs a primary one and has to differ from it; each
                    // one that is set must exist in the user's company and pass the terminal-type
                    // check.
                    if (frenteCaixa.OperacaoID != null && frenteCaixa.OperacaoSecundariaID != null && frenteCaixa.OperacaoID == frenteCaixa.OperacaoSecundariaID) { throw new Exception("Operação e Operação Secundária não pode ser igual"); }
                    if (frenteCaixa.OperacaoID == null && frenteCaixa.OperacaoSecundariaID != null) { throw new Exception("Campo Operação Obrigatório, quando a Operação Secundária está selecionado"); }

                    var operacaoRepository = new OperacaoRepository(context);
                    if (frenteCaixa.OperacaoID != null)
                    {
                        var operacao = operacaoRepository.ObterPorId(frenteCaixa.OperacaoID.Value);
                        if (operacao == null || operacao.EmpresaID != usuario.EmpresaID) { throw new Exception("Operação não encontrada"); }
                        VerificaOperacaoPeloTipo(frenteCaixa.Tipo, operacao);
                    }

                    if (frenteCaixa.OperacaoSecundariaID != null)
                    {
                        var operacao = operacaoRepository.ObterPorId(frenteCaixa.OperacaoSecundariaID.Value);
                        if (operacao == null || operacao.EmpresaID != usuario.EmpresaID) { throw new Exception("Operação Secundária não encontrada"); }
                        VerificaOperacaoPeloTipo(frenteCaixa.Tipo, operacao);
                    }
                    #endregion

                    var contaFinanceiraRepository = new ContaFinanceiraRepository(context);
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // New terminal: an active financial account flagged as a PDV cash account and
                    // named after the terminal is created first, and its ID and name are then
                    // copied onto the terminal before it is added.
                    if (frenteCaixa.ID == 0)
                    {
                        // Permission is checked against the "Novo" route before anything is
                        // created.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/FrenteCaixa/Novo", "")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        var contaFinanceira = new ContaFinanceira();
                        contaFinanceira.EmpresaID = usuario.EmpresaID;
                        contaFinanceira.ContaCaixaPDV = true;
                        contaFinanceira.Ativo = true;
                        contaFinanceira.Nome = frenteCaixa.Nome;
                        contaFinanceiraRepository.Novo(contaFinanceira);

                        frenteCaixa.ContaFinanceiraID = contaFinanceira.ID;
                        frenteCaixa.ContaFinanceiraNome = contaFinanceira.Nome;
                        Novo(frenteCaixa, usuario);
                    }
                    else
                    {
                        // Update path: the linked account must exist in the user's company; it is
                        // renamed to match the terminal and flagged as a PDV account.
                        var contaFinanceira = contaFinanceiraRepository.ObterPorId(frenteCaixa.ContaFinanceiraID);
                        if (contaFinanceira == null || contaFinanceira.EmpresaID != usuario.EmpresaID) { throw new Exception("Conta Financeira não encontrado"); }
                        contaFinanceira.ContaCaixaPDV = true;
                        contaFinanceira.Nome = frenteCaixa.Nome;
                        frenteCaixa.ContaFinanceiraNome = contaFinanceira.Nome;

                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/FrenteCaixa/Editar", "")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        // Fields are copied onto the stored entity rather than attaching the
                        // incoming object, so only the listed columns change and the company ID
                        // stays as stored.
                        var obj = ObterPorId(frenteCaixa.ID);
                        if (obj == null || obj.EmpresaID != usuario.EmpresaID) { throw new Exception("Frente de Caixa não encontrado"); }
                        obj.Nome = frenteCaixa.Nome;
                        obj.Ativo = frenteCaixa.Ativo;
                        obj.Numero = frenteCaixa.Numero;
                        obj.ValorSangria = frenteCaixa.ValorSangria;
                        obj.ContaFinanceiraID = frenteCaixa.ContaFinanceiraID;
                        obj.Tipo = frenteCaixa.Tipo;
                        obj.Abertura = frenteCaixa.Abertura;
                        obj.Fechamento = frenteCaixa.Fechamento;
                        obj.VersaoMobile = frenteCaixa.VersaoMobile;
                        // For optional foreign keys, 0 is stored as null. Example: ImpressoraID 0
                        // becomes null, 7 stays 7.
                        obj.EstabelecimentoID = ((frenteCaixa.EstabelecimentoID != null && frenteCaixa.EstabelecimentoID != 0) ? frenteCaixa.EstabelecimentoID.Value : (long?)null);
                        obj.OperacaoID = ((frenteCaixa.OperacaoID != null && frenteCaixa.OperacaoID != 0) ? frenteCaixa.OperacaoID.Value : (int?)null);
                        obj.OperacaoSecundariaID = ((frenteCaixa.OperacaoSecundariaID != null && frenteCaixa.OperacaoSecundariaID != 0) ? frenteCaixa.OperacaoSecundariaID.Value : (int?)null);
                        obj.ImpressoraID = ((frenteCaixa.ImpressoraID != null && frenteCaixa.ImpressoraID != 0) ? frenteCaixa.ImpressoraID.Value : (int?)null);

                        // Deletes stored user links whose ID is missing from the incoming list;
                        // walking from the end keeps each index valid if a removal also shrinks
                        // the collection.
                        for (int i = obj.FrenteCaixaUsuario.Count - 1; i >= 0; i--)
                        {
                            if (frenteCaixa.FrenteCaixaUsuario.All(x => x.ID != obj.FrenteCaixaUsuario.ElementAt(i).ID))
                            {
                                context.FrenteCaixaUsuario.Remove(obj.FrenteCaixaUsuario.ElementAt(i));
                            }
                        }

                        foreach (var item in frenteCaixa.FrenteCaixaUsuario)
                        {
                            // ID 0 means a new link to add; a non-zero ID updates the matching
                            // stored link, and one that matches none is ignored.
                            var itemSave = item.ID == 0 ? new FrenteCaixaUsuario() : obj.FrenteCaixaUsuario.FirstOrDefault(x => x.ID == item.ID);
                            if (itemSave != null)
                            {
                                itemSave.FrenteCaixaID = obj.ID;
                                itemSave.UsuarioID = item.UsuarioID;
                                if (item.ID == 0)
                                    obj.FrenteCaixaUsuario.Add(itemSave);
                            }
                        }

                        // Same remove-then-upsert sync as for users, applied to the numbering
                        // configurations.
                        for (int i = obj.FrenteCaixaConfiguracao.Count - 1; i >= 0; i--)
                        {
                            if (frenteCaixa.FrenteCaixaConfiguracao.All(x => x.ID != obj.FrenteCaixaConfiguracao.ElementAt(i).ID))
                            {
                                context.FrenteCaixaConfiguracao.Remove(obj.FrenteCaixaConfiguracao.ElementAt(i));
                            }
                        }

                        foreach (var item in frenteCaixa.FrenteCaixaConfiguracao)
                        {
                            var itemSave = item.ID == 0 ? new FrenteCaixaConfiguracao() : obj.FrenteCaixaConfiguracao.FirstOrDefault(x => x.ID == item.ID);
                            if (itemSave != null)
                            {
                                itemSave.FrenteCaixaID = obj.ID;
                                itemSave.Ativo = item.Ativo;
                                itemSave.FormaEmissao = item.FormaEmissao;
                                itemSave.Ambiente = item.Ambiente;
                                itemSave.Modelo = item.Modelo;
                                itemSave.Numero = item.Numero;
                                itemSave.Serie = item.Serie;
                                itemSave.Versao = item.Versao;

                                if (item.ID == 0)
                                    obj.FrenteCaixaConfiguracao.Add(itemSave);
                            }
                        }

                        // Only the update path saves here with the user; the create path leaves
                        // persistence to Novo. The commit then covers whatever both paths wrote.
                        context.SaveChanges(usuario);
                    }
                    ts.Commit();
                }
                catch (Exception ex)
                {
                    ts.Dispose();
                    // The original exception type is lost; callers get a plain Exception whose
                    // text comes from InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
            }
        }

        /// <summary>
        /// Checks the operation's Modelo against the set allowed for the terminal type: Web accepts
        /// "65" or "55", Desktop accepts "65", "59" or "55", and other types pass without a check.
        /// </summary>
        public void VerificaOperacaoPeloTipo(byte tipo, Operacao operacao)
        {
            try
            {
                if (tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Web)
                {
                    if (operacao.Modelo != "65" && operacao.Modelo != "55") { throw new Exception("No PDV Web só é permitido operação com modelo NFC-e"); }

                }
                else if (tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Desktop)
                {
                    if (operacao.Modelo != "65" && operacao.Modelo != "59" && operacao.Modelo != "55") { throw new Exception("No PDV Desktop só é permitido operação com modelo NFC-e, SAT/MFe ou NF-e"); }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
        }
        
        
        /// <summary>
        /// The configuration is located by its GUID, and only through a terminal of the user's
        /// company; Numero is stored as a string exactly as given.
        /// </summary>
        public void AtualizaNumeracao(Guid guid, string novoNumero, Usuario usuario)
        {
            try
            {
                var config = context.FrenteCaixaConfiguracao.FirstOrDefault(f => f.GUID == guid && f.FrenteCaixa.EmpresaID == usuario.EmpresaID);
                if (config == null)
                {
                    throw new Exception("Configuração do frente de caixa não encontrada");
                }
                config.Numero = novoNumero;
                context.SaveChanges();
                
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// The projection runs lazily, when the caller enumerates the result, so the navigation
        /// properties are read at that time. Null navigations turn into empty GUID strings, and
        /// ContaFinanceiraNome falls back to the terminal name when empty.
        /// </summary>
        public object GetJson(List<FrenteCaixa> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Ativo,
                i.AberturaFormatado,
                i.FechamentoFormatado,
                i.Tipo,
                i.ValorSangria,
                i.Numero,
                i.VersaoMobile,
                EstabelecimentoGUID = i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "",
                EstabelecimentoID = i.EstabelecimentoID,
                ContaFinanceiraGUID = i.ContaFinanceira != null ? i.ContaFinanceira.GUID.ToString() : "",
                ContaFinanceiraID = i.ContaFinanceiraID,
                ContaFinanceiraNome = !string.IsNullOrEmpty(i.ContaFinanceiraNome) ? i.ContaFinanceiraNome : i.Nome,
                ImpressoraGUID = i.Impressora != null ? i.Impressora.GUID.ToString() : "",
                ImpressoraID = i.ImpressoraID,
                OperacaoGUID = i.Operacao != null ? i.Operacao.GUID.ToString() : "",
                OperacaoID = i.OperacaoID,
                OperacaoSecundariaGUID = i.OperacaoSecundaria != null ? i.OperacaoSecundaria.GUID.ToString() : "",
                OperacaoSecundariaID = i.OperacaoSecundariaID,
                FrenteCaixaConfiguracao = i.FrenteCaixaConfiguracao.Select(x => new
                {
                    x.GUID,
                    Edicao = x.Edicao.ToString("dd/MM/yyyy HH:mm:ss"),
                    x.Ativo,
                    x.FormaEmissao,
                    x.Modelo,
                    x.Numero,
                    x.Serie,
                    x.Versao,
                    Ambiente = x.Ambiente,
                }),
                FrenteCaixaUsuario = i.FrenteCaixaUsuario.Select(x => new
                {
                    x.ID,
                    x.FrenteCaixaID,
                    x.GUID,
                    x.UsuarioID
                })
            });
        }
        
        /// <summary>
        /// Never throws: failures come back in Message with Success false. The terminal's first
        /// active configuration takes precedence; only when there is none is the user's
        /// establishment switched instead.
        /// </summary>
        public GenericSimpleResult AtivaOuDesativaNFCeContingencia(bool ativar, long caixaId, string motivo, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // The register (Caixa) is looked up by ID within the user's company; its
                // FrenteCaixa supplies the configurations.
                var caixa = context.Caixa.FirstOrDefault(f => f.ID == caixaId && f.EmpresaID == usuario.EmpresaID);
                if (caixa == null)
                {
                    result.Message = "Caixa não encontrado"; return result;
                }
                var config = caixa.FrenteCaixa.FrenteCaixaConfiguracao.FirstOrDefault(f => f.Ativo);
                if (config != null)
                {
                    // Activating records the current time and the reason and sets FormaEmissao to
                    // 9; deactivating clears both fields and sets it back to 1.
                    if (ativar)
                    {
                        config.DataContigencia = DateTime.Now;
                        config.JustificativaContigencia = motivo;
                        config.FormaEmissao = 9;
                    }
                    else
                    {
                        config.DataContigencia = null;
                        config.JustificativaContigencia = null;
                        config.FormaEmissao = 1;
                    }
                    result.Success = true;
                }
                else
                {
                    // Fallback: uses the user's own establishment, which must have an active NFC-e
                    // configuration before its contingency fields are changed.
                    var est = context.Estabelecimento.FirstOrDefault(f => f.ID == usuario.EstabelecimentoID && f.EmpresaID == usuario.EmpresaID);
                    if (est != null)
                    {
                        var confige = est.EstabelecimentoConfiguracaoNFCe.FirstOrDefault(f => f.Ativo);
                        if (confige != null)
                        {
                            if (ativar)
                            {
                                est.DataContigencia = DateTime.Now;
                                est.JustificativaContigencia = motivo;
                                // At establishment level the activation value is 2 rather than 9;
                                // deactivation again sets 1.
                                est.FormaEmissao = 2;
                            }
                            else
                            {
                                est.DataContigencia = null;
                                est.JustificativaContigencia = null;
                                est.FormaEmissao = 1;
                            }
                            result.Success = true;
                        }
                        else
                        {
                            result.Message = "Configuração do Estabelecimento não encontrado"; return result;
                        }
                    }
                    else
                    {
                        result.Message = "Estabelecimento não encontrado"; return result;
                    }
                }

                // Reached only when a configuration or establishment was changed, because every
                // not-found branch returns earlier.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }
        
        /// <summary>
        /// Reports contingency with the same precedence as the method above: the active terminal
        /// configuration if there is one, else the user's establishment. Sim is true only when a
        /// contingency date is set.
        /// </summary>
        public GenericResult<ContingenciaViewModel> EstaAtivoNFCeContingencia(Caixa caixa, Usuario usuario)
        {
            GenericResult<ContingenciaViewModel> result = new GenericResult<ContingenciaViewModel>();
            try
            {
                ContingenciaViewModel model = new ContingenciaViewModel();
                var config = caixa.FrenteCaixa.FrenteCaixaConfiguracao.FirstOrDefault(f => f.Ativo);
                if (config != null)
                {
                    if (config.DataContigencia != null)
                    {
                        model.Sim = true;
                        model.Data = config.DataContigencia;
                        model.Justificativa = config.JustificativaContigencia;
                    }
                }
                else
                {
                    if (usuario.Estabelecimento.DataContigencia != null)
                    {
                        model.Sim = true;
                        model.Data = usuario.Estabelecimento.DataContigencia;
                        model.Justificativa = usuario.Estabelecimento.JustificativaContigencia;
                    }
                }
                // With no date set the default model is returned and Success is still true.
                result.Result = model;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }

        /// <summary>
        /// Bumps the stored number of the configuration matching ambiente, serie and modelo on the
        /// given terminal, and flags it for synchronisation.
        /// </summary>
        public GenericSimpleResult SalvarFrenteCaixaConfiguracao(int empresaId, long estabelecimentoId, string serie, string modelo, byte ambiente, int frenteCaixaId)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                var config = context.FrenteCaixa.FirstOrDefault(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.ID==frenteCaixaId).FrenteCaixaConfiguracao.FirstOrDefault(c => c.Ambiente == ambiente && c.Serie == serie && c.Modelo == modelo);

                if (config == null)
                {
                    result.Message = "Configuracao de numeracao nao encontrada.";
                    return result;
                }

                config.Edicao = DateTime.Now;
                config.Sincronizar = true;
                // Numero is kept as text. Example: "41" becomes "42", and null is read by
                // Convert.ToInt64 as 0, giving "1". Non-numeric text throws, and that ends up in
                // Message.
                var numero = (Convert.ToInt64(config.Numero)) + 1; 
                config.Numero = numero.ToString(); 
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }
    }
}
