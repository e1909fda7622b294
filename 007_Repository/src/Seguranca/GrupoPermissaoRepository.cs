using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Models;
using Models.dbo;
using Models.Seguranca;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Infra.Resource;
using Repository.dbo;

namespace Repository.Seguranca
{
    public class GrupoPermissaoRepository : RoleManager<GrupoPermissao>
    {
        public GrupoPermissaoRepository(IRoleStore<GrupoPermissao, string> store)
            : base(store)
        {
        }

        public static GrupoPermissaoRepository Create(IdentityFactoryOptions<GrupoPermissaoRepository> options, IOwinContext context)
        {
            return new GrupoPermissaoRepository(new RoleStore<GrupoPermissao>(context.Get<EntitiesContext>()));
        }

        public void Clonar(GrupoPermissao grupo, Usuario usuario, EntitiesContext context)
        {
            grupo.EmpresaID = usuario.EmpresaID;
            // The source group is looked up within the user's company only; if grupo.Clonar does
            // not belong to it, grupoAtual is null and the next call fails.
            GrupoPermissao grupoAtual = ObterPorId(grupo.Clonar, usuario.EmpresaID);

            //Clona Autorizacões
            AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
            IEnumerable<Autorizacao> autorizacaos = autorizacaoRepository.ObterPorGrupoPermissao(grupoAtual.Id);

            List<Autorizacao> ListaAutorizacaoesNovo = new List<Autorizacao>();
            foreach (Autorizacao a in autorizacaos)
            {
                // New Autorizacao objects are built so the source group's rows are not moved to
                // the clone; only the screen key and ID are copied.
                Autorizacao autorizacao = new Autorizacao();

                //Modificando o código para o grupo que recebeu o CLON
                autorizacao.GrupoId = grupo.Id;

                //Copia a chave do autorizável mostrada na segurança -> autorização
                autorizacao.AutorizavelChave = a.AutorizavelChave;

                //Copia o código do autorizável
                autorizacao.AutorizavelID = a.AutorizavelID;

                //Adiciona na Lista Autorização
                ListaAutorizacaoesNovo.Add(autorizacao);
            }

            //Salva o GrupoPermissao
            Salvar(grupo, usuario, context, ListaAutorizacaoesNovo);
        }
        public void Salvar(GrupoPermissao grupo, Usuario usuario, EntitiesContext context,
            List<Autorizacao> listaAutorizacoes = null, GrupoPermissao grupoAnterior = null)
        {
            //O PARÂMETRO "listaAutorizacoes" É UTILIZADO PARA SALVAR AS TELAS(Autorizacao)
            //ESSE PARÂMETRO É USADO DE FORMA OCASIONAL POIS HÁ DIVERSAS SITUAÇÕES EM QUE O GRUPO E SEUS ACESSOS SÃO SALVOS
            //NO SISTEMA SEM PASSAR PELO CONTROLLER, COMO EXEMPLO PODEMOS CITAR O CADASTRO DO EMPREGADOR, ONDE O GRUPO ADMIN É CRIADO
            //POR DEFAULT NO MOMENTO DO CADASTRO DA EMPRESA, NÃO SENDO ENVIADAS AUTORIZACOES PELA TELA DE GRUPO-PERMISSÃO //

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    //DADOS PARA O LOG DE AUDITORIA
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    EstabelecimentoRepository estabelecimentoRepository = new EstabelecimentoRepository(context);
                    StringBuilder auditoriaDados = new StringBuilder();
                    string auditoriaContextoPath = "/Seguranca/GrupoPermissao";

                    // FindById is not filtered by company, so it decides between create and update
                    // for any stored group with this Id; ObterPorId below only returns a group
                    // owned by the user's company.
                    GrupoPermissao grupoNovo = this.FindById(grupo.Id);
                    GrupoPermissao grupoAlterado = ObterPorId(grupo.Id, usuario.EmpresaID);

                    //COMPARAÇÃO PARA LOG DE AUDITORIA//
                    if (grupoAnterior != null)
                    {
                        //COMPARA E ADICIONA AS PROPRIEDADES DO GRUPO PERMISSÃO //
                        auditoriaDados.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(grupoAnterior, grupo));

                        //PEGA A QUANTIDADE DE ESTABELECIMENTO ONDE SÃO ARMAZENADOS O ESTABELECIMENTO DESSE GRUPO//
                        var contAnterior = grupoAnterior.GrupoPermissaoEstabelecimento.Count();
                        // The audit compares establishments by position, so both collections must
                        // list them in the same order or unrelated entries get compared.
                        var contAtual = grupo.GrupoPermissaoEstabelecimento.Count();

                        //VALIDAÇÕES PARA VERIFICAR ADIÇÃO OU REMOÇÃO DE REGRAS DE ESTABECELIMENTO DESSE GRUPO//
                        #region ESTABELECIMENTO POR GRUPO GRUPO

                        if (contAnterior < contAtual)
                        {
                            //validacao1: Sem Alteração na contagem dos estabelecimentos -> percorre os dois grupos e verifica se foram alteradas as propriedades
                            for (ushort i = 0; i < contAnterior; i++)
                            {
                                var estabelecimentoAnterior =
                                    grupoAnterior.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);
                                var estabelecimentoAtual =
                                    grupo.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);

                                //Instancia o objeto que será comparado na auditoria//
                                var EstabelecimentoAnteriorNome =
                                    estabelecimentoRepository.ObterPorId(
                                        estabelecimentoAnterior.EstabelecimentoID);
                                estabelecimentoAnterior.EstabelecimentoNome = EstabelecimentoAnteriorNome.Nome;


                                var EstabelecimentoAtualNome = estabelecimentoRepository.ObterPorId(estabelecimentoAtual.EstabelecimentoID);
                                estabelecimentoAtual.EstabelecimentoNome = EstabelecimentoAtualNome.Nome;

                                auditoriaDados.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(estabelecimentoAnterior, estabelecimentoAtual));
                            }

                            //validacao2: Adição de estabelecimento ao grupo -> grupoAnterior é anterior ao grupo, portanto
                            //a validação deve ser sempre no grupo(grupo atual)
                            for (int i = contAnterior; i < contAtual; i++)
                            {
                                var it = grupo.GrupoPermissaoEstabelecimento.ElementAt(i);

                                //Instancia o propriedade que será comparado na auditoria//
                                var EstabelecimentoAtualNome = estabelecimentoRepository.ObterPorId(it.EstabelecimentoID);
                                it.EstabelecimentoNome = EstabelecimentoAtualNome.Nome;

                                auditoriaDados.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(it, "Adicionado"));

                            }
                        }
                        //Remoção de estabelecimento ao grupo -> grupoAnterior é anterior ao grupo
                        //nesse caso a validação tem que ser feita sempre no grupoAnterior
                        else if (contAnterior > contAtual)
                        {
                            //validacao1: Sem Alteração na contagem dos estabelecimentos -> percorre os dois grupos e verifica se foram alteradas as propriedades
                            for (ushort i = 0; i < contAtual; i++)
                            {
                                var estabelecimentoAnterior =
                                    grupoAnterior.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);
                                var estabelecimentoAtual =
                                    grupo.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);

                                //Instancia o objeto que será comparado na auditoria//
                                var EstabelecimentoAnteriorNome =
                                    estabelecimentoRepository.ObterPorId(
                                        estabelecimentoAnterior.EstabelecimentoID);
                                estabelecimentoAnterior.EstabelecimentoNome = EstabelecimentoAnteriorNome.Nome;


                                var EstabelecimentoAtualNome = estabelecimentoRepository.ObterPorId(estabelecimentoAtual.EstabelecimentoID);
                                estabelecimentoAtual.EstabelecimentoNome = EstabelecimentoAtualNome.Nome;

                                auditoriaDados.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(estabelecimentoAnterior, estabelecimentoAtual));
                            }

                            //validacao2: Remoção de estabelecimento do grupo
                            for (int i = contAtual; i < contAnterior; i++)
                            {
                                var it = grupoAnterior.GrupoPermissaoEstabelecimento.ElementAt(i);

                                //Instancia o propriedade que será comparado na auditoria//
                                var EstabelecimentoAtualNome = estabelecimentoRepository.ObterPorId(it.EstabelecimentoID);
                                it.EstabelecimentoNome = EstabelecimentoAtualNome.Nome;

                                //Valida Propriedades
                                auditoriaDados.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(it, "Removido", false));
                            }
                        }
                        //Sem Alteração na quantidade de estabelecimento do grupo, valida apenas as propriedades dele
                        else
                        {
                            // Same count: every position is compared, even when the establishments
                            // themselves were swapped.
                            for (ushort i = 0; i < contAtual; i++)
                            {
                                var estabelecimentoAnterior =
                                    grupoAnterior.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);
                                var estabelecimentoAtual =
                                    grupo.GrupoPermissaoEstabelecimento.ElementAt(
                                        i);

                                //Instancia o objeto que será comparado na auditoria//
                                var EstabelecimentoAnteriorNome =
                                    estabelecimentoRepository.ObterPorId(
                                        estabelecimentoAnterior.EstabelecimentoID);
                                estabelecimentoAnterior.EstabelecimentoNome = EstabelecimentoAnteriorNome.Nome;


                                var EstabelecimentoAtualNome = estabelecimentoRepository.ObterPorId(estabelecimentoAtual.EstabelecimentoID);
                                estabelecimentoAtual.EstabelecimentoNome = EstabelecimentoAtualNome.Nome;

                                auditoriaDados.Append(
                                    auditoriaRepository.ComparaPropriedadesCriarCampoJson(estabelecimentoAnterior, estabelecimentoAtual));
                            }
                        }

                        #endregion ESTABELECIMENTO DO USUARIO

                        //INSTANCIA O LOG QUE SERAO SALVOS PARA SALVAR A AUDITORIA//
                        string dadosJson = auditoriaDados.ToString();
                        // Each audit fragment appears to end in a comma; the trailing one is
                        // trimmed and the list wrapped in brackets to form a JSON array. Nothing
                        // is recorded when no field changed.
                        if (dadosJson != string.Empty)
                        {
                            dadosJson = "[" + dadosJson.TrimEnd(',') + "]";
                            // Operation code 2 is used for edits; the creation branch below uses
                            // 1.
                            var auditoria = auditoriaRepository.CriarAuditoria(2, "Grupo Permissão",
                                auditoriaContextoPath,
                                auditoriaContextoPath, grupo.Id.ToString(),
                                dadosJson, usuario);

                            //SALVA AUDITORIA//
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }

                    // Only a group of the user's company is edited here; establishments are copied
                    // by ID onto the tracked entity rather than attaching the incoming one.
                    if (grupoAlterado != null)
                    {
                        //ATUALIZAÇÃO DAS PROPRIEDADES DO GRUPO PERMISSÃO EM ALTERAÇÃO//
                        grupoAlterado.Descricao = grupo.Descricao;

                        grupoAlterado.AcessoDomingo = grupo.AcessoDomingo;
                        grupoAlterado.AcessoSegunda = grupo.AcessoSegunda;
                        grupoAlterado.AcessoTerca = grupo.AcessoTerca;
                        grupoAlterado.AcessoQuarta = grupo.AcessoQuarta;
                        grupoAlterado.AcessoQuinta = grupo.AcessoQuinta;
                        grupoAlterado.AcessoSexta = grupo.AcessoSexta;
                        grupoAlterado.AcessoSabado = grupo.AcessoSabado;

                        grupoAlterado.AcessoHoraInicio = grupo.AcessoHoraInicio;
                        grupoAlterado.AcessoHoraFim = grupo.AcessoHoraFim;

                        //REALIZA A ATUALIZAÇÃO DOS DADOS DE ESTABELECIMENTO POR GRUPO DE USUARIO//
                        //Percorre os estabelecimentos do grupo que está sendo editado//
                        foreach (var estabelecimento in grupoAlterado.GrupoPermissaoEstabelecimento)
                        {
                            var item =
                                grupo.GrupoPermissaoEstabelecimento.FirstOrDefault(
                                    x => x.EstabelecimentoID == estabelecimento.EstabelecimentoID);
                            // Establishments dropped from the group are kept with Acesso false
                            // instead of being deleted, so their rows remain.
                            if (item == null)
                            {
                                //Desativa o estabelecimento que não está mais no grupo//
                                estabelecimento.Acesso = false;
                            }
                        }

                        //Percorre os estabelecimentos novos do Grupo//
                        foreach (var estabelecimento in grupo.GrupoPermissaoEstabelecimento)
                        {

                            var estabelecimentoGrupo =
                                grupoAlterado.GrupoPermissaoEstabelecimento.FirstOrDefault(
                                    x => x.EstabelecimentoID == estabelecimento.EstabelecimentoID);

                            if (estabelecimentoGrupo != null)
                            {
                                //Atualiza o registro//
                                estabelecimentoGrupo.Acesso = estabelecimento.Acesso;
                            }
                            else
                            {
                                //Inclui o novo registro//
                                var estabelecimentoGrupoAdicionar = new GrupoPermissaoEstabelecimento();
                                estabelecimentoGrupoAdicionar.EstabelecimentoID = estabelecimento.EstabelecimentoID;
                                // A newly linked establishment always starts with access, whatever
                                // Acesso value arrived with it.
                                estabelecimentoGrupoAdicionar.Acesso = true; //Contorna a condição de estabelecimento sem acesso//
                                estabelecimentoGrupoAdicionar.GrupoPermissaoID = grupo.Id;
                                grupoAlterado.GrupoPermissaoEstabelecimento.Add(estabelecimentoGrupoAdicionar);
                            }
                        }

                        //Valida propriedades //
                        ValidarEntidade(grupoAlterado, grupoNovo);
                    }

                    //SALVA GRUPO PERMISSÃO //
                    if (grupoNovo == null)
                    {
                        // Create runs before the audit is built so that grupo.Id is final when it
                        // is written to the audit record.
                        IdentityResult resultadoCriacao = this.Create(grupo);
                        if (!resultadoCriacao.Succeeded)
                        {
                            throw new ApplicationException(string.Join(", ", resultadoCriacao.Errors));
                        }

                        //SALVA AUDITORIA//
                        //AUDITORIA PARA O CADASTRO DO GRUPO PERMISSÃO//
                        auditoriaDados.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(grupo));

                        //SALVA O ESTABELECIMENTO_GRUPO
                        var contGrupo = grupo.GrupoPermissaoEstabelecimento.Count();
                        for (ushort i = 0; i < contGrupo; i++)
                        {
                            var it = grupo.GrupoPermissaoEstabelecimento.ElementAt(i);
                            var estab = estabelecimentoRepository.ObterPorId(it.EstabelecimentoID);
                            // A missing establishment only leaves the name empty here, while the
                            // edit branch above dereferences the lookup result directly.
                            if (estab != null)
                            {
                                it.EstabelecimentoNome = estab.Nome;
                            }

                            //Valida Propriedades
                            auditoriaDados.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(it, "Adicionado"));
                        }

                        //INSTANCIA O LOG QUE SERAO SALVOS PARA SALVAR A AUDITORIA//
                        string dadosJson = auditoriaDados.ToString();
                        if (dadosJson != string.Empty)
                        {
                            dadosJson = "[" + dadosJson.TrimEnd(',') + "]";
                            var auditoria = auditoriaRepository.CriarAuditoria(1, "Grupo Permissão", auditoriaContextoPath,
                                auditoriaContextoPath, grupo.Id.ToString(), dadosJson,
                                usuario);

                            //SALVA AUDITORIA//
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    else
                    {
                        this.Update(grupoAlterado);
                    }
                    //Realiza o save da autorizacao//
                    //O PARÂMETRO "listaAutorizaçoes" É UTILIZADO PARA SALVAR AS TELAS(Autorizacao),
                    //ESSE PARÂMETRO É USADO DE FORMA OCASIONAL POIS HÁ DIVERSAS SITUAÇÕES EM QUE O GRUPO E SEUS ACESSOS SÃO SALVOS
                    //NO SISTEMA SEM PASSAR PELO CONTROLLER, COMO EXEMPLO PODEMOS CITAR O CADASTRO DO EMPREGADOR, ONDE O GRUPO ADMIN É CRIADO
                    //POR DEFAULT NO MOMENTO DO CADASTRO DA EMPRESA, NÃO SENDO ENVIADAS AUTORIZACOES PELA TELA DE GRUPO-PERMISSÃO //
                    if (listaAutorizacoes != null)
                    {
                        AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                        // Screen permissions are saved only when a list is passed; callers that
                        // omit it keep the current authorisations.
                        autorizacaoRepository.SalvarAutorizacaoes(listaAutorizacoes, grupo.Id, grupo.Descricao, usuario);
                    }

                    // The group, its establishments, the audit record and the authorisations
                    // commit together; any exception before this point leaves the transaction
                    // uncommitted when it is disposed.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The original exception is replaced with one carrying only the text built by
                    // InnerException.Exception.
                    throw new Exception(InnerException.Exception(ex, false));
                }
            }
        }

        public void Excluir(GrupoPermissao grupo)
        {
            var entidade = this.FindById(grupo.Id);

            // Validates the passed group against the stored one, so deleting with a changed name
            // can still fail on a duplicate name.
            ValidarEntidade(grupo, entidade);

            if (entidade != null) this.Delete(grupo);
        }

        public void ValidarEntidade(GrupoPermissao grupo, GrupoPermissao grupoAtual)
        {
            if (grupoAtual != null)
            {
                // A rename is blocked only when another role already uses the new name; keeping
                // the same name skips the check.
                if (grupo.Name != grupoAtual.Name && this.RoleExists(grupo.Name))
                {
                    throw new ApplicationException($"Já existe um grupo com o nome {grupo.Name}");
                }
            }
            else if (this.RoleExists(grupo.Name))
            {
                throw new ApplicationException($"Já existe um grupo com o nome {grupo.Descricao}");
            }


            // Runs after the duplicate checks, so an empty name is first looked up in RoleExists.
            if (string.IsNullOrWhiteSpace(grupo.Name))
            {
                throw new ApplicationException("O nome do grupo não pode ser vazio");
            }
        }

        /// <summary>
        /// Compares Descricao case-insensitively, unlike ValidarEntidade, which compares Name.
        /// Existing groups are checked only when cloning.
        /// </summary>
        public void ExisteRegistroComDuplicacaoNome(GrupoPermissao grupo, GrupoPermissao grupoAtual)
        {
            if (grupo.Clonar != null)
            {
                if (Roles.Any(r => r.Descricao.ToLower() == grupo.Descricao.ToLower()))
                {
                    throw new ApplicationException($"Já existe um grupo com o nome {grupo.Descricao}");
                }
            }
            else if (grupoAtual == null)
            {
                if (Roles.Any(r => r.Descricao.ToLower() == grupo.Descricao.ToLower()))
                {
                    throw new ApplicationException($"Já existe um grupo com o nome {grupo.Descricao}");
                }
            }
        }
        public IEnumerable GetLookupItem(string id)
        {
            GrupoPermissao grupo = this.FindById(id);

            if (grupo == null) return new List<GrupoPermissao>();

            return new List<GrupoPermissao>() { grupo };
        }

        public IEnumerable GetLookupItemByEmpresa(string id, int pEmpresaID)
        {
            var grupos = Roles.Where(r => r.Id == id && r.EmpresaID == pEmpresaID);

            // Where never returns null, so this branch does not run; an empty result is returned
            // as an empty list.
            if (grupos == null) return new List<GrupoPermissao>();

            return grupos.ToList();
        }

        public IList<GrupoPermissao> GetLookupByEmpresa(int empresaId)
        {
            return Roles.Where(r => r.EmpresaID == empresaId).OrderBy(r => r.Name).ToList();
        }

        public IList<GrupoPermissao> GetLookup()
        {
            return Roles.OrderBy(r => r.Name).ToList();
        }

        public GrupoPermissao ObterPorId(string ID, int empresaId)
        {
            return (from H in Roles.Where(p => p.Id == ID && p.EmpresaID == empresaId) select H).FirstOrDefault();
        }

        public IList<GrupoPermissao> ObterTodos(int empresaID)
        {
            return Roles.Where(x => x.EmpresaID == empresaID).ToList();
        }
    }
}
