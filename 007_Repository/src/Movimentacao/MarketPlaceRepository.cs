/*
 * Data access and save rules for company-scoped marketplace integration records. The read queries
 * filter `context.MarketPlace` by `EmpresaID` and `Status` 0, then narrow by establishment,
 * `Ativo` and `Tipo` codes. They return LINQ sequences that run only when enumerated. `Salvar`
 * checks the fields each type requires, fills fixed values for some types and encodes credential
 * fields with `Infra.Security.Cryptography.Codificar`. It then checks permission through
 * `AutorizacaoRepository` and either inserts the record or copies it onto the stored row.
 * `Excluir` marks a record deleted and writes an audit entry, `GetJson` builds client-side
 * objects, and `GetMarketplaceTipoSomenteDelivery` lists a filtered subset of `MarketPlaceTipo`.
 */
using Microsoft.AspNet.Identity;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;
using Enumerador.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Repository for `Models.Movimentacao.MarketPlace`. The `context` used by every method comes
    /// from `GenericRepository`, so all queries and saves in one instance share the same change
    /// tracking.
    /// </summary>
    public class MarketPlaceRepository : GenericRepository<Models.Movimentacao.MarketPlace>
    {
        /// <summary>
        /// Hands the shared `EntitiesContext` to the base repository. `Salvar` and `Excluir` build
        /// their helper repositories on this same context, so their changes are saved together.
        /// </summary>
        public MarketPlaceRepository(Models.EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns the company's rows with `Status` 0 whose `Tipo` is anything but 1, sorted by
        /// `Nome`. It does not filter on `Ativo`, so inactive records are included.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosSemCallCenterIPos(int empresaId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Tipo != 1).OrderBy(o => o.Nome);
        }

        /// <summary>
        /// Keeps only `Tipo` 0 rows of one establishment with `Status` 0. It has no `Ativo` filter
        /// and no ordering, so result order depends on the store.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosIfood(int empresaId, long estabelecimentoId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Tipo == 0 && w.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// Broadest company query: every `Status` 0 row, active or not, across all establishments,
        /// unordered.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodos(int empresaId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        /// <summary>
        /// Same as `ObterTodos` but also requires `Ativo` true, still across all establishments.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosAtivos(int empresaId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Ativo == true);
        }

        /// <summary>
        /// Este método é chamado no Pedido de Marketplace, onde o usuário pode mudar o marketplace que esta Importado para o Pedido.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosAtivosComboBox(int empresaId)
        {
            // Projects active rows into `ComboBoxMedioID` pairs (`id` from `ID`, `nome` from
            // `Nome`). The ordering is applied after the projection, so it sorts on the projected
            // `nome`.
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Ativo == true).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// All `Status` 0 rows of one establishment, regardless of `Ativo`.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// Like `ObterTodosPorEstabelecimento`, with `Ativo` true added.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosAtivosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Status == 0 && w.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// Returns the first `Status` 0 row of the given type for the establishment, or null when
        /// none exists. `Ativo` is not checked, and with several matches the row returned is
        /// whichever the store yields first, since there is no `OrderBy`.
        /// </summary>
        public Models.Movimentacao.MarketPlace ObterPorTipo(int empresaId, long estabelecimentoId, byte tipo)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && w.Tipo == tipo && w.EstabelecimentoID == estabelecimentoId).FirstOrDefault();
        }

        /// <summary>
        /// Matches any type in `tipos` through `Contains`, and only active rows. An empty list
        /// yields no rows.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterPorTipos(int empresaId, long estabelecimentoId, List<byte> tipos)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Ativo == true && w.Status == 0 && tipos.Contains(w.Tipo) && w.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// Type codes 15, 4, 30, 36 and 37 for the whole company, with no establishment or `Ativo`
        /// filter.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosEntrega(int empresaId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.Status == 0 && (w.Tipo == 15 || w.Tipo == 4 || w.Tipo == 30 || w.Tipo == 36 || w.Tipo == 37));
        }

        /// <summary>
        /// Only type code 36 for one establishment with `Status` 0. Inactive rows are still
        /// returned.
        /// </summary>
        public IEnumerable<Models.Movimentacao.MarketPlace> ObterTodosEntregaTemControle(int empresaId, long estabelecimentoId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Status == 0 && w.Tipo == 36);
        }

        /// <summary>
        /// Single active `Status` 0 row with type code 31 for the establishment, or null when
        /// absent. With several matches, the first the store returns wins.
        /// </summary>
        public MarketPlace ObterPorPesquisaSatisfacao(int empresaId, long estabelecimentoId)
        {
            return context.MarketPlace.Where(w => w.EmpresaID == empresaId 
                && w.Status == 0
                && w.Ativo == true
                && w.EstabelecimentoID == estabelecimentoId
                && w.Tipo == 31
            ).FirstOrDefault();
        }

        #region Transacionais

        /// <summary>
        /// Validates, encodes and then inserts or updates a marketplace, reporting the outcome in a
        /// `GenericSimpleResult`. Each check that fails sets `Message` and returns immediately,
        /// leaving `Success` false. The type checks form one if/else chain, so at most one branch
        /// runs, and a `Tipo` with no branch goes straight to encoding. Any exception is caught and
        /// its text is placed in `Message` instead of being thrown.
        /// </summary>
        public Infra.Resource.GenericSimpleResult Salvar(Models.Movimentacao.MarketPlace marketPlace, Models.Seguranca.Usuario usuario)
        {
            Infra.Resource.GenericSimpleResult res = new Infra.Resource.GenericSimpleResult();
            try
            {
                // The establishment is required for every type and is checked before any
                // type-specific rule.
                if (marketPlace.EstabelecimentoID == 0)
                {
                    res.Message = "Campo Estabelecimento Obrigatório";
                    return res;
                }

                if (marketPlace.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.Ifood)
                {
                    // For iFood, user and password are demanded only when `NovaApi` is false. With
                    // `NovaApi` true, both may be empty.
                    if (!marketPlace.NovaApi) // iFood novo não usa mais usuario e senha
                    {
                        if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                        if (string.IsNullOrEmpty(marketPlace.Senha) && !marketPlace.NovaApi) { res.Message = "Campo Senha Obrigatório"; return res; }
                    }

                    // When discount mapping is on, the first payment method is always required.
                    // The second is required only when `MapearDescontoPor` is 0. A null percentage
                    // is stored as 0 so later code sees a number.
                    if (marketPlace.MapearDesconto)
                    {
                        if (marketPlace.MapearDescontoFormaPagamentoID == null || marketPlace.MapearDescontoFormaPagamentoID == 0) { res.Message = "Campo Forma de pagamento do mapeamento de desconto obrigatório"; return res; }
                        if (marketPlace.MapearDescontoPor == 0 && (marketPlace.MapearDescontoFormaPagamento2ID == null || marketPlace.MapearDescontoFormaPagamento2ID == 0)) { res.Message = "Campo Forma de pagamento do estabelecimento obrigatório"; return res; }
                        if (marketPlace.MapearDescontoPercentual == null) { marketPlace.MapearDescontoPercentual = 0; }
                    }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Pedix || marketPlace.Tipo == (byte)MarketPlaceTipo.NeemO)
                {
                    // Pedix and NeemO share the client ID and secret checks, which are kept in
                    // `Usuario` and `Senha`. The nested branch then adds each type's extra fields.
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Client ID Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Client SECRET Obrigatório"; return res; }
                    if (marketPlace.Tipo == (byte)MarketPlaceTipo.Pedix)
                    {
                        if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                        // Only presence is checked, so 0 is accepted as the last order number.
                        if (marketPlace.NumeroUltimoPedido == null) { res.Message = "Campo Número Último Pedido Obrigatório"; return res; }
                    }
                    else if (marketPlace.Tipo == (byte)MarketPlaceTipo.NeemO)
                    {
                        if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                        if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                    }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.QueroQueroV3)
                {
                    // QueroQueroV3 requires all five fields: `Token`, `MerchandId`, `Usuario`,
                    // `Senha` and `Url`.
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Client ID Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Client SECRET Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Rappi)
                {
                    // The same model fields carry different meanings per type. Here the token
                    // lives in `Senha`, while other branches keep a token in `Token` or `Usuario`.
                    // The messages name the field as the form labels it.
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.FlipDelivery || marketPlace.Tipo == (byte)MarketPlaceTipo.FlipTruck || marketPlace.Tipo == (byte)MarketPlaceTipo.FlipBike)
                {
                    // The three Flip types share one rule: only `Token` is required.
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                }

                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.ZonaSul)
                {
                    // ZonaSul stores its token in `Usuario`, which is why the message says Token
                    // while testing `Usuario`.
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Token Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.NinjaPop)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Senha Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                    // NinjaPop labels `Token` as Authorization and requires it last, after the
                    // other four fields.
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Authorization Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.CSCFood)
                {
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Client ID Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Client SECRET Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.TakeEat)
                {
                    // TakeEat always clears `MerchandId`. The empty value then skips encoding and,
                    // on edit, overwrites any stored id with an empty string.
                    marketPlace.MerchandId = string.Empty;
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Inhloga)
                {
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.JotaJa)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Senha Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.SoCardapio)
                {
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Descricao)) { res.Message = "Campo Mensagem Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Kerftta)
                {
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.CHCDelivery)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Client ID Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Client SECRET Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.RaceEntrega || marketPlace.Tipo == (byte)MarketPlaceTipo.Consumato)
                {
                    //Nosso Login fixo.
                    marketPlace.Usuario = "contato@integracao.example";
                    // RaceEntrega and Consumato ignore whatever user and password were typed and
                    // always store these fixed values. The values are then encoded below like any
                    // other input, and only `MerchandId` is left for the user to supply.
                    marketPlace.Senha = "<SENHA_INTEGRACAO>";
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.ClubeDelivery)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Senha Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.DijkSoftware)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Email Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.UberEats)
                {
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Authorization Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo Código Empresa Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Código Loja Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.SaiposDelivery)
                {
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.iCardDigital)
                {
                    //Nosso Login fixo.
                    marketPlace.Token = "<ICARD_TOKEN>"; 
                    // iCardDigital always gets these fixed token values, which overwrite any
                    // submitted ones. The user still has to supply user, password and
                    // `MerchandId`.
                    marketPlace.refreshToken = "<ICARD_REFRESH_TOKEN>";
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Senha Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.SemPararDelivery)
                {
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == 9)
                {
                    // Type code 9 is matched by its number instead of an enum member. Like Rappi,
                    // it requires only `Senha`, shown as Token.
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Tuamaeaguenta)
                {
                    // Tuamaeaguenta needs both `Token` and `MerchandId`.
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Olika)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Usuário Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Senha Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.MerchandId)) { res.Message = "Campo MerchandId Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Dekko)
                {
                    // Dekko, like the other Senha-as-Token types, has a single required field.
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Zdrops)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Client ID Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Client SECRET Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.LanroViaV3)
                {
                    if (string.IsNullOrEmpty(marketPlace.Url)) { res.Message = "Campo URL Obrigatório"; return res; }
                    // LanroViaV3 keeps its two keys in `Usuario` and `Senha`, labelled Chave
                    // Empresa and Chave Cliente.
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Chave Empresa Obrigatório"; return res; }
                    if (string.IsNullOrEmpty(marketPlace.Senha)) { res.Message = "Campo Chave Cliente Obrigatório"; return res; }
                }
                else if (marketPlace.Tipo == (byte)MarketPlaceTipo.Easydrop)
                {
                    if (string.IsNullOrEmpty(marketPlace.Usuario)) { res.Message = "Campo Email Obrigatório"; return res; }
                    // Easydrop uses `Usuario` for the e-mail and needs a `Token`. This is the last
                    // type branch; other types fall through with no field checks.
                    if (string.IsNullOrEmpty(marketPlace.Token)) { res.Message = "Campo Token Obrigatório"; return res; }
                }
                
                // Created here but used only after encoding. Because encoding comes first, the
                // object passed in already holds encoded values even when the permission check
                // then rejects the save.
                Repository.Seguranca.AutorizacaoRepository autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context); // Verifica se o usuario logado tem permissão para salvar o marketplace

                // Each of the five credential fields is replaced by its `Codificar` output, but
                // only when non-empty, so null or empty values are stored as they came. On edit,
                // these encoded values are what the copy below writes to the stored row.
                if (!string.IsNullOrEmpty(marketPlace.Usuario)) { marketPlace.Usuario = Infra.Security.Cryptography.Codificar(marketPlace.Usuario); }
                if (!string.IsNullOrEmpty(marketPlace.Senha)) { marketPlace.Senha = Infra.Security.Cryptography.Codificar(marketPlace.Senha); }
                if (!string.IsNullOrEmpty(marketPlace.MerchandId)) { marketPlace.MerchandId = Infra.Security.Cryptography.Codificar(marketPlace.MerchandId); }
                if (!string.IsNullOrEmpty(marketPlace.Token)) { marketPlace.Token = Infra.Security.Cryptography.Codificar(marketPlace.Token); }
                if (!string.IsNullOrEmpty(marketPlace.refreshToken)) { marketPlace.refreshToken = Infra.Security.Cryptography.Codificar(marketPlace.refreshToken); }

                // `ID` 0 marks a new record. It is checked against the "Novo" permission path, and
                // existing records against the "Editar" path, both for the user's
                // `GrupoPermissaoID`.
                if (marketPlace.ID == 0)
                {
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MarketPlace/Novo", ""))
                    {
                        res.Message = "Atenção: Você não tem autorização para esta ação";
                        return res;
                    }

                    // The company always comes from the logged-in user, never from the submitted
                    // object.
                    marketPlace.EmpresaID = usuario.EmpresaID;

                    // Insertion is delegated to the base repository's `Novo` along with the user.
                    // There is no `SaveChanges` call in this branch of the method.
                    this.Novo(marketPlace, usuario);
                }
                else
                {
                    // Editing needs its own permission, separate from creation.
                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/MarketPlace/Editar", ""))
                    {
                        res.Message = "Atenção: Você não tem autorização para esta ação";
                        return res;
                    }

                    // Pega o marketplace atual do banco
                    Models.Movimentacao.MarketPlace dbMarketPlace = this.ObterPorId(marketPlace.ID);

                    // Refuses the edit when the stored record belongs to another company than the
                    // user's, using the same message as a missing permission.
                    if (dbMarketPlace != null && dbMarketPlace.EmpresaID != usuario.EmpresaID)
                    {
                        res.Message = "Atenção: Você não tem autorização para esta ação";
                        return res;
                    }

                    // Popula o marketplace atual com os dados que vieram da página
                    dbMarketPlace.EstabelecimentoID = marketPlace.EstabelecimentoID;
                    dbMarketPlace.Ativo = marketPlace.Ativo;
                    dbMarketPlace.AceitarSemPerguntar = marketPlace.AceitarSemPerguntar;
                    dbMarketPlace.Tipo = marketPlace.Tipo;
                    dbMarketPlace.Usuario = marketPlace.Usuario;
                    dbMarketPlace.Senha = marketPlace.Senha;
                    dbMarketPlace.MerchandId = marketPlace.MerchandId;
                    dbMarketPlace.SegundosRequisicao = marketPlace.SegundosRequisicao;
                    dbMarketPlace.SomNovoPedido = marketPlace.SomNovoPedido;
                    dbMarketPlace.AcompanhamentoWhatsapp = marketPlace.AcompanhamentoWhatsapp;
                    dbMarketPlace.AutenticacaoPedido = marketPlace.AutenticacaoPedido;
                    dbMarketPlace.ImagemProduto = marketPlace.ImagemProduto;
                    dbMarketPlace.ImagemProdutoDetalhe = marketPlace.ImagemProdutoDetalhe;
                    dbMarketPlace.Url = marketPlace.Url;
                    dbMarketPlace.NumeroUltimoPedido = marketPlace.NumeroUltimoPedido == null ? null : marketPlace.NumeroUltimoPedido;
                    dbMarketPlace.Versao = marketPlace.Versao;
                    dbMarketPlace.Token = marketPlace.Token;
                    dbMarketPlace.refreshToken = marketPlace.refreshToken;
                    dbMarketPlace.Nome = marketPlace.Nome;
                    dbMarketPlace.Descricao = marketPlace.Descricao;
                    dbMarketPlace.Entrega = marketPlace.Entrega;
                    dbMarketPlace.MapearDesconto = marketPlace.MapearDesconto;
                    dbMarketPlace.MapearDescontoFormaPagamentoID = marketPlace.MapearDescontoFormaPagamentoID == null ? null : marketPlace.MapearDescontoFormaPagamentoID;
                    dbMarketPlace.MapearDescontoFormaPagamento2ID = marketPlace.MapearDescontoFormaPagamento2ID == null ? null : marketPlace.MapearDescontoFormaPagamento2ID;

                    // The percentage is overwritten only by a positive value. For example, a
                    // stored 10 with 0 or null submitted stays 10, so clearing it through this
                    // path is not possible.
                    if (marketPlace.MapearDescontoPercentual != null && marketPlace.MapearDescontoPercentual > 0)
                        dbMarketPlace.MapearDescontoPercentual = marketPlace.MapearDescontoPercentual;

                    dbMarketPlace.MapearDescontoPor = marketPlace.MapearDescontoPor;
                    dbMarketPlace.NovaApi = marketPlace.NovaApi;
                    dbMarketPlace.userCode = marketPlace.userCode;
                    dbMarketPlace.verificationUrl = marketPlace.verificationUrl;
                    dbMarketPlace.verificationUrlComplete = marketPlace.verificationUrlComplete;
                    dbMarketPlace.authorizationCodeVerifier = marketPlace.authorizationCodeVerifier;
                    dbMarketPlace.authorizationCode = marketPlace.authorizationCode;
                    dbMarketPlace.expiresIn = marketPlace.expiresIn;
                    dbMarketPlace.CardapioDigital = marketPlace.CardapioDigital;
                    dbMarketPlace.IntegrarComFrete = marketPlace.IntegrarComFrete;
                    dbMarketPlace.IntegracaoEntregaFacil = marketPlace.IntegracaoEntregaFacil;
                    dbMarketPlace.AnalisarEventosCancelamento = marketPlace.AnalisarEventosCancelamento;

                    // Persists the copied fields through the context's `SaveChanges` overload that
                    // takes the user.
                    context.SaveChanges(usuario);
                }

                // Reached only when no validation, permission or company check returned early in
                // either path.
                res.Success = true;
            }
            catch (Exception ex)
            {
                // The exception is turned into text by `InnerException.Exception`, and the method
                // still returns normally with `Success` false.
                res.Message = Infra.Resource.InnerException.Exception(ex);
            }
            return res;
        }

        /// <summary>
        /// Soft delete: the row is kept, with its status set to the deleted value and `Ativo`
        /// cleared. An audit record is created and saved, and the context is saved with
        /// `SaveChangesBasic`. Unlike `Salvar`, failures are rethrown as a new `Exception` carrying
        /// the inner-exception text.
        /// </summary>
        public override void Excluir(MarketPlace marketPlace, Usuario usuario)
        {
            try
            {
                marketPlace.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                marketPlace.Ativo = false;

                // The same route-like string is passed twice to `CriarAuditoria`.
                string content = "Movimentacao/MarketPlace";

                Repository.Seguranca.AuditoriaRepository auditoriaRepository = new Repository.Seguranca.AuditoriaRepository(context);

                // The change payload is a one-item list built by string concatenation. It records
                // field Tipo with an empty previous value and the type's current `TipoNome`.
                Models.Seguranca.Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "MarketPlace", content, content, marketPlace.ID.ToString(), "[{'campo': 'Tipo', 'anterior': '', 'atual': '" + marketPlace.TipoNome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // One save on the shared context covers the status and `Ativo` changes made above.
                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }
        #endregion

        /// <summary>
        /// Maps each marketplace to an anonymous object with camelCase names for client use. The
        /// establishment and both discount payment methods are sent as GUIDs rather than numeric
        /// ids. A payment method that is not set becomes an empty string, while a null
        /// `Estabelecimento` would throw when the item is read. Credential fields are sent as
        /// stored, so values saved by `Salvar` appear in encoded form. The `Select` is deferred and
        /// runs when the result is enumerated or serialized.
        /// </summary>
        public object GetJson(List<Models.Movimentacao.MarketPlace> objetos, string empresaGuid)
        {
            return objetos.Select(i => new
            {
                id = i.ID,
                guid = i.GUID.ToString(),
                inclusao = i.InclusaoFormatado,
                edicao = i.EdicaoFormatado,
                estabelecimentoId = i.Estabelecimento.GUID,
                ativo = i.Ativo,
                tipo = i.Tipo,
                aceitarSemPerguntar = i.AceitarSemPerguntar,
                merchandId = i.MerchandId,
                usuario = i.Usuario,
                senha = i.Senha,
                somNovoPedido = i.SomNovoPedido,
                segundosRequisicao = i.SegundosRequisicao,
                acompanhamentoWhatsapp = i.AcompanhamentoWhatsapp,
                status = i.Status,
                autenticacaoPedido = i.AutenticacaoPedido,
                imagemProduto = i.ImagemProduto,
                imagemProdutoDetalhe = i.ImagemProdutoDetalhe,
                numeroUltimoPedido = i.NumeroUltimoPedido,
                url = i.Url,
                versao = i.Versao,
                token = i.Token,
                refreshToken = i.refreshToken,
                nome = i.Nome,
                descricao = i.Descricao,
                mapearDesconto = i.MapearDesconto,
                mapearDescontoFormaPagamentoId = i.MapearDescontoFormaPagamento == null ? "" : i.MapearDescontoFormaPagamento.GUID.ToString(),
                mapearDescontoFormaPagamento2Id = i.MapearDescontoFormaPagamento2 == null ? "" : i.MapearDescontoFormaPagamento2.GUID.ToString(),
                mapearDescontoPercentual = i.MapearDescontoPercentual,
                mapearDescontoPor = i.MapearDescontoPor,
                entrega = i.Entrega,
                novaApi = i.NovaApi,
                userCode = i.userCode,
                authorizationCodeVerifier = i.authorizationCodeVerifier,
                verificationUrl = i.verificationUrl,
                verificationUrlComplete = i.verificationUrlComplete,
                expiresIn = i.expiresIn,
                authorizationCode = i.authorizationCode,
                cardapioDigital = i.CardapioDigital,
                integrarComFrete = i.IntegrarComFrete,
                integracaoEntregaFacil = i.IntegracaoEntregaFacil,
                analisarEventosCancelamento = i.AnalisarEventosCancelamento,
            });
        }

        /// <summary>
        /// Lists `MarketPlaceTipo` entries from `EnumList(false)` minus a fixed set, excluded
        /// either by enum member or by numeric code (6, 15, 38, 21, 37). The list is sorted by
        /// `Name` and projected to `Value` and `Name` pairs. Codes 15 and 37 are also among the
        /// types `ObterTodosEntrega` selects.
        /// </summary>
        public object GetMarketplaceTipoSomenteDelivery()
        {
            return Enumerador.GenericEnum<MarketPlaceTipo>.EnumList(false).Where(x => x.ID != (byte)MarketPlaceTipo.RaceEntrega
                                                            && x.ID != 6
                                                            && x.ID != 15
                                                            && x.ID != 38
                                                            && x.ID != (byte)MarketPlaceTipo.DijkSoftware
                                                            && x.ID != (byte)Enumerador.Movimentacao.MarketPlaceTipo.UberEats
                                                            && x.ID != (byte)MarketPlaceTipo.Easydrop
                                                            && x.ID != (byte)MarketPlaceTipo.SoCardapio
                                                            && x.ID != (byte)MarketPlaceTipo.Kerftta
                                                            && x.ID != 21
                                                            && x.ID != (byte)MarketPlaceTipo.Olika
                                                            && x.ID != 37
                                                            && x.ID != (byte)MarketPlaceTipo.LanroViaV3
                                                            ).OrderBy(o => o.Name).Select(i => new { i.Value, i.Name });
        }
    }
}
