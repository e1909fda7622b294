/*
 * Saves an MDF-e (electronic freight manifest) document inside one database transaction and
 * reports the outcome as a GenericSimpleResult rather than throwing for business rule failures.
 * The method first checks the dates, the operation and the required child lists. A zero ID then
 * takes the insert path, which uses the base Novo method. Any other ID takes the update path,
 * which copies header fields onto the stored entity and syncs each child collection against the
 * incoming one. Both paths check a permission route through AutorizacaoRepository and write an
 * audit entry through AuditoriaRepository; both are built on the same context, so their writes
 * join the transaction. Any early return leaves the transaction uncommitted and Success unset.
 */
using Infra.Resource;
using Models.dbo;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        /// <summary>
        /// Validates and persists the manifest for the user's company, returning a result whose
        /// Message explains the first failed rule; Success becomes true only after the commit.
        /// </summary>
        public GenericSimpleResult SalvarMDFE(Documento documento, Usuario usuario)
        {
            // Every save below runs inside this transaction, including the placeholder participant
            // insert and the audit writes. On each early return the transaction is disposed
            // without Commit, so EF rolls those writes back.
            using (var ctx = context.Database.BeginTransaction())
            {
                var result = new GenericSimpleResult();
                try
                {
                    // The comparison uses the full date and time as sent, before the time part of
                    // Emissao is rewritten further down. For example, an Emissao of 14:00 with a
                    // trip start of 13:00 on the same day is rejected.
                    if (documento.Emissao > documento.EntradaSaida)
                    {
                        result.Message = "Emissão não pode ser maior Inicio da viagem";
                        return result;
                    }

                    // The operation is read without tracking because only its Modelo and Tipo are
                    // used. Filtering by EmpresaID makes an operation of another company count as
                    // not found.
                    var operacao = context.Operacao.AsNoTracking().FirstOrDefault(x => x.ID == documento.OperacaoID
                                                                                       && x.EmpresaID == usuario.EmpresaID);

                    if (operacao == null)
                    {
                        result.Message = "Operação não encontrada";
                        return result;
                    }

                    // A manifest needs at least one referenced NF-e, one loading place and one
                    // unloading place; each missing list stops the save with its own message.
                    if (documento.DocumentoMDFeNFe.Any() == false)
                    {
                        result.Message = "Obrigatório no minimo uma NF-e referenciada";
                        return result;
                    }

                    if (documento.DocumentoMDFeLocalCarregamento.Any() == false)
                    {
                        result.Message = "Obrigatório no minimo um local de carregamento";
                        return result;
                    }

                    if (documento.DocumentoMDFeLocalDescarregamento.Any() == false)
                    {
                        result.Message = "Obrigatório no minimo um local de descarregamento";
                        return result;
                    }

                    // A new manifest gets the company's placeholder participant with code
                    // "000000000", created on first use. When it is created here the context is
                    // saved at once so that PessoaID takes the generated key.
                    if (documento.ID == 0)
                    {
                        string pessoaCodigo = "000000000";

                        // The lookup is tracked and scoped to the user's company, so each company
                        // gets its own placeholder row.
                        Pessoa pessoa = context.Pessoa.FirstOrDefault(f => f.Codigo == pessoaCodigo && f.EmpresaID == usuario.EmpresaID);

                        if (pessoa == null)
                        {
                            pessoa = new Pessoa();
                            pessoa.EmpresaID = usuario.EmpresaID;
                            pessoa.Codigo = pessoaCodigo;
                            pessoa.Nome = pessoaCodigo;
                            pessoa.Status = 1;
                            context.Pessoa.Add(pessoa);
                            // This save happens before the operation type, permission and
                            // conductor checks. A later rejection still discards this row, because
                            // it is inside the uncommitted transaction.
                            context.Save();
                        }
                        documento.PessoaID = pessoa.ID;
                    }

                    // Fills each conductor's name and CPF from the stored Pessoa of the same
                    // company, overwriting whatever the client sent. The update path later copies
                    // these values onto the stored conductors. One unknown conductor stops the
                    // whole save.
                    foreach (var veiculo in documento.DocumentoMDFeVeiculoTracao)
                    {
                        foreach (var condutor in veiculo.DocumentoMDFeVeiculoTracaoCondutor)
                        {
                            var pessoa = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == condutor.CondutorID && f.EmpresaID == usuario.EmpresaID);

                            if (pessoa == null)
                            {
                                result.Message = "Condutor não encontrador";
                                return result;
                            }

                            condutor.CondutorNome = pessoa.Nome;
                            condutor.CondutorCPF = pessoa.CPF;
                        }
                    }
                    // Keeps the calendar date of Emissao and replaces its time with the current
                    // clock time. For example, a date sent with 00:00:00 and saved at 15:42:07 is
                    // stored with 15:42:07. The round trip through ToShortDateString and
                    // Convert.ToDateTime uses the current culture in both directions.
                    documento.Emissao = Convert.ToDateTime(documento.Emissao.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss"));

                    // Both repositories receive this context, so their changes are saved and
                    // committed together with the document.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);

                    // A zero ID means a new manifest; any other ID is treated as an edit of a
                    // stored document.
                    if (documento.ID == 0)
                    {
                        //Autorizar
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoMDFE/Novo", ""))
                        {
                            // Creation timestamps and a new GUID are assigned only when no GUID
                            // came in. A caller-supplied GUID therefore keeps the caller's
                            // Inclusao and Edicao values.
                            if (documento.GUID == Guid.Empty)
                            {
                                documento.Inclusao = DateTime.Now;
                                documento.Edicao = DateTime.Now;
                                documento.GUID = Guid.NewGuid();
                            }

                            // The document model is always taken from the operation, not from the
                            // incoming document.
                            documento.Modelo = operacao.Modelo;

                            // Operations with Tipo 3 cannot produce a manifest. This check comes
                            // after the placeholder participant may have been saved, and that
                            // write is rolled back with the transaction.
                            if (operacao.Tipo == 3)
                            {
                                result.Message = "Tipo da operação não aceita pra emissão de DFe.";
                                return result;
                            }

                            // Tipo 1 gives Natureza 1 and Tipo 2 gives Natureza -1. Any other Tipo
                            // leaves Natureza as the client sent it.
                            if (operacao.Tipo == 1)
                                documento.Natureza = 1;

                            if (operacao.Tipo == 2)
                                documento.Natureza = -1;

                            // Company and establishment come from the logged-in user, overriding
                            // any values in the incoming document; TipoEmissao is reset to 0.
                            documento.EmpresaID = usuario.EmpresaID;
                            documento.EstabelecimentoID = usuario.EstabelecimentoID;
                            documento.TipoEmissao = 0;
                            this.Novo(documento, usuario);

                            // The audit key is documento.ID as it stands after Novo. The change
                            // list is a single-quoted JSON-like string built by concatenation;
                            // every 'anterior' value is empty because nothing existed before.
                            var audit = auditoriaRepository.CriarAuditoria(
                                (byte)Enumerador.Seguranca.AuditoriaTipo.Inclusao,
                                "Manifesto Eletrônico de Documentos Fiscais (MDF-e)",
                                "Fiscal/Documento",
                                "Fiscal/DocumentoDFE",
                                documento.ID.ToString(),
                                "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + documento.Emissao.ToShortDateString() + "'},"
                                + "{'campo': 'Participante', 'anterior': '', 'atual': '" + documento.PessoaNome + "'},"
                                + "{'campo': 'Modelo', 'anterior': '', 'atual': '" + documento.Modelo + "'},"
                                + "{'campo': 'Chave', 'anterior': '', 'atual': '" + documento.Chave + "'},"
                                + "{'campo': 'Natureza Operação', 'anterior': '', 'atual': '" + documento.NaturezaOperacaoDescricao + "'},"
                                + "{'campo': 'Total Nota', 'anterior': '', 'atual': '" + documento.TotalNota.ToString("N") + "'}]",
                                usuario);

                            auditoriaRepository.Salvar(audit, usuario);
                        }
                        else
                        {
                            // A user without the /Fiscal/DocumentoMDFE/Novo permission gets this
                            // message. By now the placeholder participant may already be saved,
                            // and that write is rolled back.
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }
                    }
                    else
                    {
                        // Edits are checked against a separate permission route from inserts.
                        if (autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DocumentoMDFE/Editar", ""))
                        {
                            // A missing document and a document of another company both produce
                            // the same not-found message.
                            Documento entity = ObterPorId(documento.ID);

                            if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            {
                                result.Message = "Registro não encontrado";
                                return result;
                            }

                            // A document with Situacao 5 is rejected before any audit or field
                            // change.
                            if (entity.Situacao == 5)
                            {
                                result.Message = "Nota cancelada, por isso não é permitida editar esse documento";
                                return result;
                            }

                            // The audit is built before any field is copied, so the entity still
                            // holds the stored values used as 'anterior'.
                            var audit = auditoriaRepository.CriarAuditoria(
                                (byte)Enumerador.Seguranca.AuditoriaTipo.Edicao,
                                "Manifesto Eletrônico de Documentos Fiscais (MDF-e)",
                                "Fiscal/Documento",
                                "Fiscal/DocumentoMDFE",
                                documento.ID.ToString(),
                                "[{'campo': 'Emissão', 'anterior': '" + entity.Emissao.ToShortDateString()
                                + "', 'atual': '" + documento.Emissao.ToShortDateString() + "'},"
                                + "{'campo': 'Participante', 'anterior': '" + entity.PessoaNome + "', 'atual': '" + documento.PessoaNome + "'},"
                                + "{'campo': 'Natureza Operação', 'anterior': '" + entity.NaturezaOperacaoDescricao + "', 'atual': '" + documento.NaturezaOperacaoDescricao + "'},"
                                + "{'campo': 'Total Nota', 'anterior': '" + entity.TotalNota.ToString("N") + "', 'atual': '" + documento.TotalNota.ToString("N") + "'}]",
                                usuario);

                            auditoriaRepository.Salvar(audit, usuario);

                            // Only the header fields assigned here are changed on the stored
                            // entity. Fields such as EmpresaID, PessoaID, GUID, Modelo and Chave
                            // keep their stored values.
                            entity.Edicao = DateTime.Now;
                            entity.Emissao = documento.Emissao;
                            entity.EntradaSaida = documento.EntradaSaida;
                            entity.OperacaoID = documento.OperacaoID;
                            entity.TipoEmitente = documento.TipoEmitente;
                            entity.Modalidade = documento.Modalidade;

                            //INFORMAÇÕES MDF-E
                            entity.MedidaCargaID = documento.MedidaCargaID;
                            entity.LocalDescarregamentoUF = documento.LocalDescarregamentoUF;

                            //INFORMAÇÕES ADICIONAIS
                            entity.InformacaoAdicionalInteresseFiscoID = documento.InformacaoAdicionalInteresseFiscoID;
                            entity.InformacaoAdicionalInteresseFiscoDescricao = documento.InformacaoAdicionalInteresseFiscoDescricao;
                            entity.InformacaoAdicionalInteresseContribuinteID = documento.InformacaoAdicionalInteresseContribuinteID;
                            entity.InformacaoAdicionalInteresseContribuinteDescricao = documento.InformacaoAdicionalInteresseContribuinteDescricao;
                            entity.FormaEmissao = documento.FormaEmissao;
                            entity.FinalidadeEmissao = documento.FinalidadeEmissao;
                            entity.TipoAtendimento = documento.TipoAtendimento;
                            entity.NaturezaOperacaoID = documento.NaturezaOperacaoID;
                            entity.NaturezaOperacaoDescricao = documento.NaturezaOperacaoDescricao;

                            entity.IndFormaPagamento = documento.IndFormaPagamento;
                            entity.TipoEmitente = documento.TipoEmitente;
                            entity.Modalidade = documento.Modalidade;

                            entity.QuantidadeCTe = documento.QuantidadeCTe;
                            entity.QuantidadeNFe = documento.QuantidadeNFe;
                            entity.QuantidadeNF1 = documento.QuantidadeNF1;
                            entity.PesoCarga = documento.PesoCarga;
                            entity.MedidaCargaID = documento.MedidaCargaID;
                            entity.LocalDescarregamentoUF = documento.LocalDescarregamentoUF;

                            #region DocumentoMDFeLocalCarregamento
                            // Sync pattern shared by every child list below. Stored rows whose ID
                            // is missing from the incoming list are deleted; incoming rows with ID
                            // 0 are created; incoming rows with another ID update the stored row
                            // of the same ID. For example, stored IDs 4, 7, 9 and incoming IDs 7,
                            // 0 delete 4 and 9, update 7 and add one row. The loop walks backwards
                            // so that the indexes still to visit stay valid if a removal also
                            // drops the row from the navigation collection.
                            for (int i = entity.DocumentoMDFeLocalCarregamento.Count - 1; i >= 0; i--)
                            {
                                if (documento.DocumentoMDFeLocalCarregamento.All(x => x.ID != entity.DocumentoMDFeLocalCarregamento.ElementAt(i).ID))
                                    context.DocumentoMDFeLocalCarregamento.Remove(entity.DocumentoMDFeLocalCarregamento.ElementAt(i));
                            }

                            foreach (var item in documento.DocumentoMDFeLocalCarregamento)
                            {
                                // An incoming nonzero ID that does not belong to this document
                                // finds no stored row, so det is null and the item is skipped
                                // without an error.
                                var det = item.ID == 0 ? new DocumentoMDFeLocalCarregamento() : entity.DocumentoMDFeLocalCarregamento.FirstOrDefault(x => x.ID == item.ID);
                                if (det != null)
                                {
                                    det.UFID = item.UFID;
                                    det.DocumentoID = entity.ID;
                                    det.MunicipioID = item.MunicipioID;
                                    entity.DocumentoMDFeLocalCarregamento.Add(det);
                                }
                            }
                            #endregion

                            #region DocumentoMDFeLocalDescarregamento
                            // Same sync as the loading places, applied to the unloading places
                            // with UF and municipality.
                            for (int i = entity.DocumentoMDFeLocalDescarregamento.Count - 1; i >= 0; i--)
                            {
                                if (documento.DocumentoMDFeLocalDescarregamento.All(x => x.ID != entity.DocumentoMDFeLocalDescarregamento.ElementAt(i).ID))
                                    context.DocumentoMDFeLocalDescarregamento.Remove(entity.DocumentoMDFeLocalDescarregamento.ElementAt(i));
                            }

                            foreach (var item in documento.DocumentoMDFeLocalDescarregamento)
                            {
                                var det = item.ID == 0 ? new DocumentoMDFeLocalDescarregamento() : entity.DocumentoMDFeLocalDescarregamento.FirstOrDefault(x => x.ID == item.ID);
                                if (det != null)
                                {
                                    det.UFID = item.UFID;
                                    det.DocumentoID = entity.ID;
                                    det.MunicipioID = item.MunicipioID;
                                    entity.DocumentoMDFeLocalDescarregamento.Add(det);
                                }
                            }
                            #endregion

                            #region DocumentoMDFeUFPercurso
                            // The route states carry only a UF, so only UFID is copied.
                            for (int i = entity.DocumentoMDFeUFPercurso.Count - 1; i >= 0; i--)
                            {
                                if (documento.DocumentoMDFeUFPercurso.All(x => x.ID != entity.DocumentoMDFeUFPercurso.ElementAt(i).ID))
                                    context.DocumentoMDFeUFPercurso.Remove(entity.DocumentoMDFeUFPercurso.ElementAt(i));
                            }

                            foreach (var item in documento.DocumentoMDFeUFPercurso)
                            {
                                var det = item.ID == 0 ? new DocumentoMDFeUFPercurso() : entity.DocumentoMDFeUFPercurso.FirstOrDefault(x => x.ID == item.ID);
                                if (det != null)
                                {
                                    det.UFID = item.UFID;
                                    det.DocumentoID = entity.ID;
                                    entity.DocumentoMDFeUFPercurso.Add(det);
                                }
                            }
                            #endregion

                            #region DocumentoMDFeNFe
                            // Each referenced NF-e keeps its source document ID and access key.
                            for (int i = entity.DocumentoMDFeNFe.Count - 1; i >= 0; i--)
                            {
                                if (documento.DocumentoMDFeNFe.All(x => x.ID != entity.DocumentoMDFeNFe.ElementAt(i).ID))
                                    context.DocumentoMDFeNFe.Remove(entity.DocumentoMDFeNFe.ElementAt(i));
                            }

                            foreach (var item in documento.DocumentoMDFeNFe)
                            {
                                var det = item.ID == 0 ? new DocumentoMDFeNFe() : entity.DocumentoMDFeNFe.FirstOrDefault(x => x.ID == item.ID);
                                if (det != null)
                                {
                                    det.DocumentoID = entity.ID;
                                    det.DocumentoOrigemID = item.DocumentoOrigemID;
                                    det.Chave = item.Chave;
                                    entity.DocumentoMDFeNFe.Add(det);
                                }
                            }
                            #endregion

                            // These null-coalescing assignments run after the plain copies above,
                            // so a null quantity or weight is finally stored as 0. For example, a
                            // QuantidadeCTe of null becomes 0.
                            entity.QuantidadeCTe = documento.QuantidadeCTe ?? 0;
                            entity.QuantidadeNFe = documento.QuantidadeNFe ?? 0;
                            entity.QuantidadeNF1 = documento.QuantidadeNF1 ?? 0;
                            entity.PesoCarga = documento.PesoCarga ?? 0;
                            entity.TotalNota = documento.TotalNota;

                            #region DocumentoMDFeVeiculoTracao
                            // Vehicles use the same sync, and each kept or new vehicle then has
                            // its conductors synced inside it.
                            for (int i = entity.DocumentoMDFeVeiculoTracao.Count - 1; i >= 0; i--)
                            {
                                if (documento.DocumentoMDFeVeiculoTracao.All(x => x.ID != entity.DocumentoMDFeVeiculoTracao.ElementAt(i).ID))
                                    context.DocumentoMDFeVeiculoTracao.Remove(entity.DocumentoMDFeVeiculoTracao.ElementAt(i));
                            }

                            foreach (var item in documento.DocumentoMDFeVeiculoTracao)
                            {
                                var det = item.ID == 0 ? new DocumentoMDFeVeiculoTracao() : entity.DocumentoMDFeVeiculoTracao.FirstOrDefault(x => x.ID == item.ID);
                                if (det != null)
                                {
                                    det.DocumentoID = documento.ID;
                                    det.VeiculoID = item.VeiculoID;
                                    det.RNTRC = item.RNTRC;
                                    det.CIOT = item.CIOT;
                                    det.CodigoAgendamentoPorto = item.CodigoAgendamentoPorto;
                                    det.ProprietarioNaoEmitente = item.ProprietarioNaoEmitente;
                                    det.TipoProprietario = item.TipoProprietario;
                                    det.RNTRCProprietario = item.RNTRCProprietario;
                                    det.ProprietarioNome = item.ProprietarioNome;
                                    det.ProprietarioCPFCNPJ = item.ProprietarioCPFCNPJ;
                                    det.ProprietarioIE = item.ProprietarioIE;
                                    det.UFID = item.UFID;

                                    #region DocumentoMDFeVeiculoTracaoCondutor
                                    // This syncs conductors against det's own collection, so a
                                    // conductor is matched only within its vehicle. A new vehicle
                                    // starts with the conductors its constructor provides.
                                    for (int j = det.DocumentoMDFeVeiculoTracaoCondutor.Count - 1; j >= 0; j--)
                                    {
                                        if (item.DocumentoMDFeVeiculoTracaoCondutor.All(x => x.ID != det.DocumentoMDFeVeiculoTracaoCondutor.ElementAt(j).ID))
                                            context.DocumentoMDFeVeiculoTracaoCondutor.Remove(det.DocumentoMDFeVeiculoTracaoCondutor.ElementAt(j));
                                    }

                                    foreach (var item2 in item.DocumentoMDFeVeiculoTracaoCondutor)
                                    {
                                        // Name and CPF were already filled from Pessoa in the
                                        // conductor loop near the top. Existing conductors are
                                        // updated in place; only new ones are added to the
                                        // vehicle.
                                        var det2 = item2.ID == 0 ? new DocumentoMDFeVeiculoTracaoCondutor() : det.DocumentoMDFeVeiculoTracaoCondutor.FirstOrDefault(x => x.ID == item2.ID);
                                        if (det2 != null)
                                        {
                                            det2.ID = item2.ID;
                                            // For a new vehicle det.ID is still zero here. EF sets
                                            // the real foreign key on save, because the conductor
                                            // is attached through the vehicle's collection.
                                            det2.DocumentoMDFeVeiculoTracaoID = det.ID;
                                            det2.CondutorID = item2.CondutorID;
                                            det2.CondutorNome = item2.CondutorNome;
                                            det2.CondutorCPF = item2.CondutorCPF;

                                            if (item2.ID == 0)
                                            {
                                                det2.Inclusao = DateTime.Now;
                                                det2.Edicao = DateTime.Now;
                                                det2.GUID = Guid.NewGuid();

                                                det.DocumentoMDFeVeiculoTracaoCondutor.Add(det2);
                                            }
                                        }
                                    }
                                    #endregion

                                    // A new vehicle gets its timestamps and GUID, and is attached
                                    // to the document only after its conductors are filled, so the
                                    // whole tree is inserted together.
                                    if (item.ID == 0)
                                    {
                                        det.Inclusao = DateTime.Now;
                                        det.Edicao = DateTime.Now;
                                        det.GUID = Guid.NewGuid();

                                        entity.DocumentoMDFeVeiculoTracao.Add(det);
                                    }
                                }
                            }
                            #endregion

                            // Writes the edit changes, including deletions and new child rows; the
                            // transaction is still open until the commit below.
                            context.Save();
                        }
                        else
                        {
                            result.Message = "Atenção: Você não tem autorização para esta ação";
                            return result;
                        }
                    }

                    // Both paths reach this save, which writes any changes still pending in the
                    // context before the commit.
                    context.Save();

                    // Only after the commit does the result report success. Every earlier return
                    // leaves Success unset.
                    ctx.Commit();
                    result.Success = true;



                }
                catch (DbEntityValidationException e)
                {
                    // Joins all EF validation errors into one message with no separator between
                    // them. For example, two failing fields give two "- Campo: ..., Erro: ..."
                    // parts written back to back.
                    string validationErrors = "";
                    foreach (var eve in e.EntityValidationErrors)
                    {
                        foreach (var ve in eve.ValidationErrors)
                            validationErrors += string.Format("- Campo: \"{0}\", Erro: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                    result.Message = validationErrors;
                }
                catch (Exception ex)
                {
                    // An exception whose inner exception is not the EF validation message is
                    // rethrown as a new Exception carrying only the inner message. Other
                    // exceptions return their own message in the result, and the uncommitted
                    // transaction rolls back.
                    if (ex.InnerException != null && ex.InnerException.Message != "Validation failed for one or more entities. See 'EntityValidationErrors' property for more details.")
                        throw new Exception(ex.InnerException.Message);

                    result.Message = ex.Message;
                }
                finally
                {
                    // Disposing the transaction here rolls back anything not committed, also when
                    // an exception is rethrown above.
                    ctx.Dispose();
                }

                // Holds either Success set after the commit or a Message describing the failure.
                return result;
            }
        }
    }
}
