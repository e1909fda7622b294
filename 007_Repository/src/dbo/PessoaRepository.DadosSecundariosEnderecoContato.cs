/*
 * Synchronises a Pessoa's child collections from an edited copy onto the tracked entity, builds an
 * unsaved supplier Pessoa from an NF-e issuer block, adds an e-mail or mobile contact to a person
 * of the user's company, and searches people with a composed SQL query. DadosSecundarios changes
 * only the entity context: removals go through the context sets and additions through atual's
 * navigation collections, so the caller must save afterwards. AdicionarEmail and AdicionarCelular
 * save on their own. The search joins contact, address, municipality and UF rows and maps the
 * result by column name onto ParticipanteViewModel.
 */
using Dapper;
using Infra.Resource;
using Infra.Validation;
using Models.dbo;
using NFe.Classes.Informacoes.Emitente;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Cadastro;
using ViewModels.Financeiro;
using System.Data.Entity;
using Infra;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// For each of six child collections it deletes the children of atual whose ID is absent
        /// from novo, copies fields onto the children matched by ID, and appends items whose ID is
        /// 0 as new rows.
        /// </summary>
        public void DadosSecundarios(Pessoa atual, Pessoa novo)
        {
            // Walks from the end so that, if removing an item also drops it from
            // atual.PessoaAdministradora, the indexes not yet visited are unaffected.
            for (int i = atual.PessoaAdministradora.Count - 1; i >= 0; i--)
            {
                // All is true for an empty collection, so an empty novo.PessoaAdministradora
                // deletes every existing administrator of atual.
                if (novo.PessoaAdministradora.All(x => x.ID != atual.PessoaAdministradora.ElementAt(i).ID))
                {
                    context.PessoaAdministradora.Remove(atual.PessoaAdministradora.ElementAt(i));
                }
            }

            foreach (PessoaAdministradora item in novo.PessoaAdministradora)
            {
                // ID 0 marks a new row; any other ID is looked up in atual, and an ID that atual
                // does not have gives null, so that item is skipped.
                PessoaAdministradora objAtual = item.ID == 0 ? new PessoaAdministradora() : atual.PessoaAdministradora.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    // New rows take novo.ID and existing rows atual.ID; addresses, contacts and
                    // bank accounts below copy item.PessoaID instead, and payment forms always use
                    // atual.ID.
                    objAtual.PessoaID = item.ID == 0 ? novo.ID : atual.ID;
                    objAtual.Administradora = item.Administradora;

                    if (item.ID == 0)
                    {
                        // Existing rows are modified in place on the tracked entity; only new ones
                        // need to be attached to the collection.
                        atual.PessoaAdministradora.Add(objAtual);
                    }
                }
            }

            for (int i = atual.PessoaAnexo.Count - 1; i >= 0; i--)
            {
                if (novo.PessoaAnexo.All(x => x.ID != atual.PessoaAnexo.ElementAt(i).ID))
                {
                    context.PessoaAnexo.Remove(atual.PessoaAnexo.ElementAt(i));
                }
            }

            foreach (PessoaAnexo item in novo.PessoaAnexo)
            {
                PessoaAnexo objAtual = item.ID == 0 ? new PessoaAnexo() : atual.PessoaAnexo.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    objAtual.PessoaID = item.ID == 0 ? novo.ID : atual.ID;
                    objAtual.Nome = item.Nome;

                    // Applies to new and existing attachments alike; the throw leaves every change
                    // this call has already made in the context, unsaved.
                    if (String.IsNullOrEmpty(item.Caminho))
                    {
                        throw new Exception("Existe anexo sem upload feito");
                    }

                    objAtual.Caminho = item.Caminho;

                    if (item.ID == 0)
                    {
                        atual.PessoaAnexo.Add(objAtual);
                    }
                }
            }

            for (int i = atual.PessoaEndereco.Count - 1; i >= 0; i--)
            {
                if (novo.PessoaEndereco.All(x => x.ID != atual.PessoaEndereco.ElementAt(i).ID))
                {
                    context.PessoaEndereco.Remove(atual.PessoaEndereco.ElementAt(i));
                }
            }

            // Enumerates a copy, so a change to novo.PessoaEndereco made while the loop runs
            // cannot invalidate the enumerator.
            foreach (PessoaEndereco item in new List<PessoaEndereco>(novo.PessoaEndereco))
            {
                PessoaEndereco objAtual = item.ID == 0 ? new PessoaEndereco() : atual.PessoaEndereco.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    // PessoaID is taken from the incoming item, so a new address whose PessoaID is
                    // 0 relies on being attached through atual.PessoaEndereco.
                    objAtual.PessoaID = item.PessoaID;
                    objAtual.Bairro = item.Bairro;
                    objAtual.Tipo = item.Tipo;
                    objAtual.CEP = item.CEP;
                    objAtual.Complemento = item.Complemento;
                    objAtual.PontoReferencia = item.PontoReferencia;
                    objAtual.Logradouro = item.Logradouro;
                    objAtual.MunicipioID = item.MunicipioID;
                    objAtual.Numero = item.Numero;

                    if (item.ID == 0)
                    {
                        atual.PessoaEndereco.Add(objAtual);
                    }
                }
            }

            for (int i = atual.PessoaContato.Count - 1; i >= 0; i--)
            {
                if (novo.PessoaContato.All(x => x.ID != atual.PessoaContato.ElementAt(i).ID))
                {
                    context.PessoaContato.Remove(atual.PessoaContato.ElementAt(i));
                }
            }

            foreach (PessoaContato item in novo.PessoaContato)
            {
                PessoaContato objAtual = item.ID == 0 ? new PessoaContato() : atual.PessoaContato.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    objAtual.PessoaID = item.PessoaID;
                    objAtual.Descricao = item.Descricao;
                    objAtual.Tipo = item.Tipo;
                    objAtual.Observacao = item.Observacao;

                    if (item.ID == 0)
                    {
                        atual.PessoaContato.Add(objAtual);
                    }
                }
            }

            for (int i = atual.PessoaBanco.Count - 1; i >= 0; i--)
            {
                if (novo.PessoaBanco.All(x => x.ID != atual.PessoaBanco.ElementAt(i).ID))
                {
                    context.PessoaBanco.Remove(atual.PessoaBanco.ElementAt(i));
                }
            }

            foreach (PessoaBanco item in novo.PessoaBanco)
            {
                PessoaBanco objAtual = item.ID == 0 ? new PessoaBanco() : atual.PessoaBanco.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    // Principal is copied as sent; nothing here limits how many accounts are
                    // marked principal.
                    objAtual.PessoaID = item.PessoaID;
                    objAtual.BancoID = item.BancoID;
                    objAtual.Tipo = item.Tipo;
                    objAtual.Agencia = item.Agencia;
                    objAtual.AgenciaDV = item.AgenciaDV;
                    objAtual.Conta = item.Conta;
                    objAtual.ContaDV = item.ContaDV;
                    objAtual.Principal = item.Principal;

                    if (item.ID == 0)
                    {
                        atual.PessoaBanco.Add(objAtual);
                    }
                }
            }

            for (int i = atual.PessoaFormaPagamento.Count - 1; i >= 0; i--)
            {
                if (novo.PessoaFormaPagamento.All(x => x.ID != atual.PessoaFormaPagamento.ElementAt(i).ID))
                {
                    context.PessoaFormaPagamento.Remove(atual.PessoaFormaPagamento.ElementAt(i));
                }
            }

            foreach (PessoaFormaPagamento item in novo.PessoaFormaPagamento)
            {
                PessoaFormaPagamento objAtual = item.ID == 0 ? new PessoaFormaPagamento() : atual.PessoaFormaPagamento.FirstOrDefault(x => x.ID == item.ID);

                if (objAtual != null)
                {
                    // Payment forms always point at atual, whether new or existing.
                    objAtual.PessoaID = atual.ID;
                    objAtual.FormaPagamentoID = item.FormaPagamentoID;
                    objAtual.Tipo = item.Tipo;

                    if (item.ID == 0)
                    {
                        atual.PessoaFormaPagamento.Add(objAtual);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first address whose Tipo is EnderecoTipo.Principal, or null when there is
        /// none; no other address is used as a fallback.
        /// </summary>
        public PessoaEndereco ObterEnderecoPrincipalOuOutro(Pessoa pessoa)
        {
            return pessoa.PessoaEndereco.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal);
        }

        /// <summary>
        /// Loads the person through ObterPorId and passes it to the overload above, which reads
        /// pessoa.PessoaEndereco, so pessoaId must refer to an existing person.
        /// </summary>
        public PessoaEndereco ObterEnderecoPrincipalOuOutro(long pessoaId)
        {
            Pessoa pessoa = this.ObterPorId(pessoaId);
            return ObterEnderecoPrincipalOuOutro(pessoa);
        }

        /// <summary>
        /// The returned supplier is not added to the context; it gets the next code from
        /// GetProximoCodigoSQL for the user's company and is marked active.
        /// </summary>
        public Pessoa GetFornecedorAtravesXml(emit emi, Usuario usuario)
        {
            Pessoa fornecedor = new Pessoa();
            fornecedor.Fornecedor = true;
            fornecedor.Ativo = true;
            fornecedor.Codigo = this.GetProximoCodigoSQL(usuario.EmpresaID).ToString();
            // A non-empty CNPJ makes the issuer a legal entity with its IE; otherwise it becomes a
            // natural person and only CPF is set, with no IE.
            if (!String.IsNullOrEmpty(emi.CNPJ))
            {
                fornecedor.Tipo = (byte)Enumerador.dbo.PessoaTipo.Juridica;
                fornecedor.CNPJ = DocumentoValidacao.FormatarCpfCnpj(emi.CNPJ);
                fornecedor.IE = emi.IE;
            }
            else
            {
                fornecedor.Tipo = (byte)Enumerador.dbo.PessoaTipo.Fisica;
                fornecedor.CPF = DocumentoValidacao.FormatarCpfCnpj(emi.CPF);
            }
            fornecedor.Nome = String.IsNullOrEmpty(emi.xFant) ? emi.xNome : emi.xFant;
            // The issuer's legal name (xNome) is stored in RazaoSocial, and the trade name goes to Nome when present.
            fornecedor.RazaoSocial = emi.xNome;

            // Without an issuer address the supplier is returned with no address; with one, it
            // becomes the Principal address.
            if (emi.enderEmit != null)
            {
                var objEnde = new PessoaEndereco();
                objEnde.Tipo = (byte)Enumerador.dbo.EnderecoTipo.Principal;
                objEnde.Logradouro = emi.enderEmit.xLgr;
                objEnde.Bairro = emi.enderEmit.xBairro;
                if (!String.IsNullOrEmpty(emi.enderEmit.nro))
                {
                    // The number is cut to its first 30 characters, so a 35-character nro keeps
                    // 30; a null or empty nro leaves Numero unset.
                    if (emi.enderEmit.nro.Length > 30) {
                        objEnde.Numero = emi.enderEmit.nro.Substring(0, 30);
                    }
                    else
                    {
                        objEnde.Numero = emi.enderEmit.nro;
                    }
                }
                 
                objEnde.CEP = emi.enderEmit.CEP;
                // The municipality code from the XML is used directly as MunicipioID.
                objEnde.MunicipioID = Convert.ToInt32(emi.enderEmit.cMun);

                fornecedor.PessoaEndereco.Add(objEnde);
            }

            return fornecedor;
        }

        /// <summary>
        /// Creates a principal e-mail contact for the person and saves it, provided the person
        /// exists and belongs to the user's company.
        /// </summary>
        public void AdicionarEmail(long pessoaId, string email, Usuario usuario)
        {
            try
            {
                PessoaContato objDB = new PessoaContato();
                objDB.Inclusao = DateTime.Now;
                objDB.Edicao = DateTime.Now;
                objDB.GUID = Guid.NewGuid();
                // The new contact is marked principal without changing the flag on the person's
                // other contacts.
                objDB.Principal = true;
                objDB.Descricao = email;
                objDB.Tipo = (byte)Enumerador.dbo.ContatoTipo.Email;
                objDB.PessoaID = pessoaId;

                Pessoa participante = this.ObterPorId(pessoaId);
                // A missing person and a person of another company raise the same exception.
                if (participante == null || participante.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Participante não encontrado");
                }

                participante.PessoaContato.Add(objDB);

                context.SaveChanges();
                return;
            }
            catch (Exception ex)
            {
                // Any failure, including the check above, is rethrown as a plain Exception
                // carrying only the text built by InnerException.Exception, so the original
                // exception type is not kept.
                throw new Exception(InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Same steps as AdicionarEmail with a Celular contact, but failures are reported through
        /// the result instead of thrown, and saving uses SaveChangesBasic.
        /// </summary>
        public GenericSimpleResult AdicionarCelular(long pessoaId, string celular, Usuario usuario)
        {
            // Success stays false on every early return and on any caught exception; only the
            // completed save sets it.
            GenericSimpleResult rt = new GenericSimpleResult();
            try
            {
                PessoaContato objDB = new PessoaContato();               
                objDB.Inclusao = DateTime.Now;
                objDB.Edicao = DateTime.Now;
                objDB.GUID = Guid.NewGuid();
                objDB.Principal = true;
                objDB.Descricao = celular;
                objDB.Tipo = (byte)Enumerador.dbo.ContatoTipo.Celular;
                objDB.PessoaID = pessoaId;

                Pessoa participante = this.ObterPorId(pessoaId);
                if (participante == null || participante.EmpresaID != usuario.EmpresaID)
                {
                    // Nothing is saved when the person is missing or belongs to another company.
                    rt.Message = "Participante não encontrado";
                    return rt;
                }

                participante.PessoaContato.Add(objDB);

                context.SaveChangesBasic();

                rt.Success = true;
                return rt;
            }
            catch (Exception ex)
            {
                rt.Message = InnerException.Exception(ex,false);
                return rt;
            }
        }

        /// <summary>
        /// Builds the query text step by step: numeric filters are concatenated into the SQL, and
        /// text filters are passed as SqlParameter values.
        /// </summary>
        public IList<ParticipanteViewModel> ObterParticipantesPorScriptSQL(PessoaCondicaoViewModel condicoes, int limiteRegistros = 0)
        {
            List<SqlParameter> parametros = new List<SqlParameter>();

            string sql = " SELECT ";
            if (limiteRegistros > 0)
            {
                // The default limit of 0, or any negative value, adds no TOP clause, so every
                // matching row is returned.
                sql += " TOP " + limiteRegistros.ToString();
            }

            // The LEFT JOINs keep people who have no matching contact or address; a person with
            // several matching contacts comes back once per distinct contact.
            sql += @"       P.ID,
	                        P.Ativo,
	                        P.Codigo,
	                        P.Nome,
	                        P.CPF,
	                        P.CNPJ,
	                        P.Tipo,
	                        P.Cliente,
	                        P.Fornecedor,
	                        P.Colaborador,
	                        PE.CEP,
	                        PE.Logradouro,
	                        PE.Numero,
	                        PE.Bairro,
	                        PE.Complemento,
	                        M.Nome Municipio,
	                        UF.Sigla UF,
                            PC.Descricao ContatoTelefone
                        FROM
	                        dbo.Pessoa P
	                        LEFT JOIN dbo.PessoaContato PC on P.ID = PC.PessoaID AND PC.Tipo IN(1,2)
	                        LEFT JOIN dbo.PessoaEndereco PE ON PE.PessoaID = P.ID AND PE.Tipo = 1
	                        LEFT JOIN dbo.Municipio M ON PE.MunicipioID = M.ID
	                        LEFT JOIN dbo.UF UF ON M.UFID = UF.ID
                        WHERE
	                        P.EmpresaID = " + condicoes.EmpresaID.ToString();
            // Status 0 is always required; the Ativo filter is 1 unless condicoes.Ativo is false.
            sql += "        AND P.Status = 0 AND P.Ativo = " + (condicoes.Ativo != false ? "1" : "0");
            // ID and Tipo filters apply only when they are greater than zero.
            if (condicoes.ID > 0)
            {
                sql += " AND P.ID = " + condicoes.ID.ToString();
            }

            if (!String.IsNullOrEmpty(condicoes.Codigo))
            {
                sql += " AND P.Codigo = @Codigo";
                parametros.Add(new SqlParameter("@Codigo", condicoes.Codigo));
            }
            // "*" counts as no name filter; otherwise it matches by prefix on Nome or RazaoSocial,
            // so "Sil" finds "Silva".
            if (!String.IsNullOrEmpty(condicoes.Nome) && condicoes.Nome != "*")
            {
                // Removing apostrophes also changes condicoes.Nome as the caller sees it.
                condicoes.Nome = condicoes.Nome.Replace("'", "");
                sql += " AND (P.Nome LIKE @Nome OR P.RazaoSocial LIKE @Nome)";
                parametros.Add(new SqlParameter("@Nome", condicoes.Nome + "%"));
            }
            if (condicoes.Tipo > 0)
            {
                sql += " AND P.Tipo = " + condicoes.Tipo.ToString();
            }
            if (condicoes.Cliente)
            {
                sql += " AND P.Cliente = 1";
            }
            if (condicoes.Fornecedor)
            {
                sql += " AND P.Fornecedor = 1";
            }
            if (condicoes.Transportador)
            {
                sql += " AND P.Transportador = 1";
            }
            if (condicoes.Contador)
            {
                sql += " AND P.Contador = 1";
            }
            if (!String.IsNullOrEmpty(condicoes.Logradouro))
            {
                sql += " AND PE.Logradouro LIKE @Logradouro ";
                parametros.Add(new SqlParameter("@Logradouro", condicoes.Logradouro + "%"));
            }
            if (!String.IsNullOrEmpty(condicoes.Municipio))
            {
                sql += " AND M.Nome LIKE @Municipio ";
                parametros.Add(new SqlParameter("@Municipio", condicoes.Municipio + "%"));
            }
            if (!String.IsNullOrEmpty(condicoes.Cep))
            {
                long cepNumero;
                // A numeric CEP is also tried in masked form, so "01310100" is compared both as
                // typed and as "01310-100"; non-numeric input goes into both parameters unchanged.
                var valorFormatadoCep = Int64.TryParse(condicoes.Cep, out cepNumero) ? String.Format("{0:00000-000}", cepNumero) : condicoes.Cep;
                sql += " AND (PE.CEP = @Cep OR PE.CEP = @CepFormatado )";
                parametros.Add(new SqlParameter("@Cep", condicoes.Cep));
                parametros.Add(new SqlParameter("@CepFormatado", valorFormatadoCep));
            }
            if (!String.IsNullOrEmpty(condicoes.CPF))
            {
                // Int64.Parse requires digits only, so a CPF already containing dots or a dash
                // throws; "12345678901" is also compared as "123.456.789-01".
                var valorFormatadoCPF = String.Format("{0:000\\.000\\.000\\-00}", Int64.Parse(condicoes.CPF));
                sql += " AND (P.CPF = @CPF OR P.CPF = @CPFFormatado )";
                parametros.Add(new SqlParameter("@CPF", condicoes.CPF));
                parametros.Add(new SqlParameter("@CPFFormatado", valorFormatadoCPF));
            }
            if (!String.IsNullOrEmpty(condicoes.CNPJ))
            {
                // Same as CPF with the CNPJ mask: "12345678000199" is also compared as
                // "12.345.678/0001-99".
                var valorFormatadoCNPJ = String.Format("{0:00\\.000\\.000\\/0000\\-00}", Int64.Parse(condicoes.CNPJ));
                sql += " AND (P.CNPJ = @CNPJ OR P.CNPJ = @CNPJFormatado )";
                parametros.Add(new SqlParameter("@CNPJ", condicoes.CNPJ));
                parametros.Add(new SqlParameter("@CNPJFormatado", valorFormatadoCNPJ));
            }
            if (!String.IsNullOrEmpty(condicoes.ContatoTelefone))
            {
                // The number is parsed as digits and masked with the eleven-digit pattern, so
                // "11987654321" becomes "(11) 98765-4321"; both forms are always added as
                // parameters.
                var valorFormatadoCelular = String.Format("{0:\\(00\\) 00000\\-0000}", Int64.Parse(condicoes.ContatoTelefone));
                parametros.Add(new SqlParameter("@ContatoTelefone", condicoes.ContatoTelefone));
                parametros.Add(new SqlParameter("@ContatoTelefoneFormatado", valorFormatadoCelular));
                // With a normal form given, a contact also matches when Descricao run through
                // dbo.fncRemoveCaracteresEspeciais contains it, when it equals it, or when it
                // equals its last nine characters, such as "987654321" for "11987654321".
                if (!String.IsNullOrEmpty(condicoes.ContatoTelefoneNormal))
                {
                    sql += " AND (dbo.fncRemoveCaracteresEspeciais(PC.Descricao) LIKE @ContatoTelefoneNormalLike " +
                    " OR PC.Descricao = @ContatoTelefoneNormal" +
                    " OR PC.Descricao = @ContatoTelefone" +
                    " OR PC.Descricao = @ContatoTelefoneFormatado" +
                    " OR PC.Descricao = RIGHT(@ContatoTelefoneNormal,9) )";
                    parametros.Add(new SqlParameter("@ContatoTelefoneNormalLike", "%" + condicoes.ContatoTelefoneNormal + "%"));
                    parametros.Add(new SqlParameter("@ContatoTelefoneNormal", condicoes.ContatoTelefoneNormal));
                }
                else
                {
                    sql += " AND (PC.Descricao = @ContatoTelefone OR PC.Descricao = @ContatoTelefoneFormatado )";
                }
            }

            // The GROUP BY lists every selected column, so only fully identical rows collapse;
            // differing contact or address values still give separate rows.
            sql += " GROUP BY";
            sql += "    P.ID, P.Ativo, P.Codigo, P.Nome, P.CPF, P.CNPJ, P.Tipo, P.Cliente, P.Fornecedor,";
            sql += "    P.Colaborador, PE.CEP, PE.Logradouro, PE.Numero, PE.Bairro, PE.Complemento, M.Nome, UF.Sigla, PC.Descricao";
            sql += " ORDER BY P.Nome  ";

            // Columns are mapped onto ParticipanteViewModel by name, which is why the joined
            // columns are aliased Municipio, UF and ContatoTelefone.
            return context.Database.SqlQuery<ParticipanteViewModel>(sql, parametros.ToArray()).ToList();
        }
    }
}
