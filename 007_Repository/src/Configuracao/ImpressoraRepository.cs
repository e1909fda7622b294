/*
 * Stores, queries and audits printer records, always filtered by company id, and turns one printer
 * into a print-target string. Salvar does its work inside a database transaction: it checks
 * required fields, fills an empty Codigo with the next free number, checks permission for the
 * operation path plus "/Novo" or "/Editar", rejects a duplicate code, writes the record and then
 * saves an audit entry built from the properties. Excluir deletes through the base repository and
 * then audits, with no transaction of its own. Failures reach the caller as a new Exception whose
 * message comes from InnerException.Exception.
 */
using Enumerador;
using Enumerador.Configuracao;
using Infra.Resource;
using Models;
using Models.Configuracao;
using Models.dbo;
using Models.Seguranca;
using Repository.dbo;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ViewModels.Componente;

namespace Repository.Configuracao
{
    public partial class ImpressoraRepository : GenericRepository<Models.Configuracao.Impressora>
    {
        /// <summary>
        /// The other repositories created in Salvar and Excluir receive this same context, so their
        /// reads and writes go through the connection used by the transaction opened in Salvar.
        /// </summary>
        public ImpressoraRepository(EntitiesContext context) : base(context)
        {
        }

        public int ObterProximoCodigo(int empresaId)
        {
            // Next code is the highest numeric Codigo for the company plus one, or 1 when it has
            // none. Example: codes "3" and "7" give 8. A Codigo that does not parse as an integer
            // counts as zero, and two concurrent saves can compute the same number.
            return Convert.ToInt32(ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => { int numero; return int.TryParse(x.Codigo, out numero) ? numero : 0; }) : 0) + 1;
        }

        public IEnumerable<Impressora> ObterPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            // AsNoTracking means the returned printers are not tracked by the context, so changing
            // them and calling SaveChanges does not update them.
            return context.Impressora.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId).OrderBy(o => o.Nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // Projecting to id and nome means only those columns are queried; the query runs only
            // when the caller enumerates the result.
            return context.Impressora.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome

            }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBoxComEstabelecimentoID(int empresaId)
        {
            // Same list as ObterTodosComboBox, plus id2 carrying EstabelecimentoID.
            return context.Impressora.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID
            {
                id = s.ID,
                nome = s.Nome,
                id2 = s.EstabelecimentoID

            }).OrderBy(o => o.nome);
        }




        public void Salvar(Impressora impressora, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A value of zero is treated as unset; this exception, like every one below,
                    // is caught and rethrown with a rebuilt message.
                    if (impressora.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }

                    if (impressora.QtdeVias == 0)
                    {
                        throw new Exception("Qtde. de vias não pode ser igual a zero");
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);
                    var estabelecimentoRepository = new EstabelecimentoRepository(context);

                    var propriedadesAuditadas = new StringBuilder();
                    var operacaoCodigo = "/Configuracao/Impressora";

                    // This runs before the new/edit split, so an edited printer with an empty code
                    // also gets a new number, which then differs from the stored code and triggers
                    // the duplicate check.
                    if (string.IsNullOrEmpty(impressora.Codigo))
                    {
                        impressora.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }

                    // ID 0 marks a printer that has not been stored yet.
                    if (impressora.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, operacaoCodigo + "/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        if (ExisteCodigo(impressora.Codigo, impressora.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        // The audit below records impressora.ID as read after this call.
                        Novo(impressora, usuario);

                        // The establishment name is filled so the audit JSON carries a readable
                        // name and not only the id.
                        var estabelecimento = estabelecimentoRepository.ObterPorId(impressora.EstabelecimentoID);
                        impressora.EstabelecimentoNome = estabelecimento.Nome;

                        propriedadesAuditadas.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(impressora, null, true, true));

                        var auditoria_Impressora = propriedadesAuditadas.ToString();

                        // An empty property string means there is nothing to audit, so no audit
                        // row is written.
                        if (auditoria_Impressora != string.Empty)
                        {
                            var Auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao, "Impressora", operacaoCodigo, operacaoCodigo, impressora.ID.ToString(), auditoria_Impressora, usuario);
                            auditoriaRepository.Salvar(Auditoria, usuario);
                        }
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, operacaoCodigo + "/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // Edits are applied to this loaded instance, not to the incoming object.
                        var impressoraBanco = ObterPorId(impressora.ID);

                        // The duplicate check is skipped when the code is unchanged, so re-saving
                        // a printer with its own code is not rejected.
                        if (impressoraBanco.Codigo != impressora.Codigo)
                        {
                            if (ExisteCodigo(impressora.Codigo, impressora.GUID, usuario.EmpresaID))
                            {
                                throw new Exception("Já existe código cadastrado");
                            }
                        }

                        // Both names are filled only when the establishment changes, so the
                        // comparison can show the old and new names side by side.
                        if (impressoraBanco.EstabelecimentoID != impressora.EstabelecimentoID)
                        {
                            var estabelecimentoAntigo = estabelecimentoRepository.ObterPorId(impressoraBanco.EstabelecimentoID);
                            impressoraBanco.EstabelecimentoNome = estabelecimentoAntigo.Nome;

                            var estabelecimentoNovo = estabelecimentoRepository.ObterPorId(impressora.EstabelecimentoID);
                            impressora.EstabelecimentoNome = estabelecimentoNovo.Nome;
                        }

                        // The comparison must run before the copy below; after the copy both
                        // objects would hold the same values.
                        propriedadesAuditadas.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(impressoraBanco, impressora, null, true));

                        // Only these fields are copied, so ID, GUID and EmpresaID cannot be
                        // changed by an edit; a new editable field must be added here.
                        impressoraBanco.Codigo = impressora.Codigo;
                        impressoraBanco.Nome = impressora.Nome;
                        impressoraBanco.Caminho = impressora.Caminho;
                        impressoraBanco.EstabelecimentoID = impressora.EstabelecimentoID;
                        impressoraBanco.Modelo = impressora.Modelo;
                        impressoraBanco.Formato = impressora.Formato;
                        impressoraBanco.Colunas = impressora.Colunas;
                        impressoraBanco.EspacoLinhas = impressora.EspacoLinhas;
                        impressoraBanco.LinhasPular = impressora.LinhasPular;
                        impressoraBanco.ItemUmaLinha = impressora.ItemUmaLinha;
                        impressoraBanco.QtdeVias = impressora.QtdeVias;


                        context.SaveChanges(usuario);

                        var auditoria_Impressora = propriedadesAuditadas.ToString();
                        if (auditoria_Impressora != string.Empty)
                        {
                            var Auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Impressora", operacaoCodigo, operacaoCodigo, impressora.ID.ToString(), auditoria_Impressora, usuario);
                            auditoriaRepository.Salvar(Auditoria, usuario);
                        }
                    }

                    // Commit comes only after the audit is saved, so an exception earlier leaves
                    // the transaction uncommitted, and disposing it then rolls back the printer
                    // change too.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // The new exception keeps only the helper's message and does not carry the
                    // caught exception as its InnerException.
                    throw new Exception(InnerException.Exception(e));
                }
                finally
                {
                    transaction.Dispose();
                }
            }

        }

        /// <summary>
        /// The deleted printer's properties are audited from the object the caller passed in.
        /// </summary>
        public override void Excluir(Impressora impressora, Usuario usuario)
        {
            try
            {

                base.Excluir(impressora, usuario);

                string operacaoCodigo = "/Configuracao/Impressora";

                var auditoriaRepository = new AuditoriaRepository(context);

                // The JSON is built after base.Excluir has run, from values still held in memory.
                string auditoria_Impressora = auditoriaRepository.ValidarPropriedadesCriarCampoJson(impressora, null, false, true);

                if (auditoria_Impressora != string.Empty)
                {
                    var Auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Impressora", operacaoCodigo, operacaoCodigo, impressora.ID.ToString(), auditoria_Impressora, usuario);
                    auditoriaRepository.Salvar(Auditoria, usuario);
                }
            }
            catch (Exception e)
            {

                throw new Exception(InnerException.Exception(e));
            }
        }



        /// <summary>
        /// Every printer needs Estabelecimento loaded, since its GUID is written as a string; the
        /// projection is deferred until the result is enumerated, for example by a serializer.
        /// </summary>
        public object GetJson(List<Impressora> objetos)
        {
            return objetos.Select(i => new
            {
                ID = i.ID,
                GUID = i.GUID,
                Codigo = i.Codigo,
                Nome = i.Nome,
                Caminho = i.Caminho,
                Modelo = i.Modelo,
                Formato = i.Formato,
                Colunas = i.Colunas,
                EspacoLinhas = i.EspacoLinhas,
                LinhasPular = i.LinhasPular,
                ItemUmaLinha = i.ItemUmaLinha,
                QtdeVias = i.QtdeVias,
                Estabelecimento = i.Estabelecimento.GUID.ToString()
            });

        }

        /// <summary>
        /// A null printer gives an empty string; a quantidadeVias above zero overwrites QtdeVias on
        /// the object passed in, not just in the output.
        /// </summary>
        public String GetImpressora(Impressora impressora, byte quantidadeVias = 0)
        {

            if (impressora == null)
            {
                return "";
            }

            if (quantidadeVias > 0)
                impressora.QtdeVias = quantidadeVias;

            // Example: Caminho "LPT1", a model description "X", Colunas 48, LinhasPular 3 and
            // QtdeVias 2 give "LPT1;DRIVER=X;COLUNAS=48;EJETAR=3;COPYES=2".
            return impressora.Caminho + ";DRIVER=" + GenericEnum<ImpressoraModelo>.GetDescription(impressora.Modelo) + ";COLUNAS=" + impressora.Colunas +
                ";EJETAR=" + impressora.LinhasPular + ";COPYES=" + impressora.QtdeVias;
        }

    }


}
