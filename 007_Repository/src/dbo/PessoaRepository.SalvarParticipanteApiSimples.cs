/*
 * Saves a participant (Pessoa) with its contacts and addresses through two entry points that
 * follow the same shape. Each decides between insert and update, validates the code, copies fields
 * onto a tracked entity, optionally sends the record to the ElasticSearch index, and saves once at
 * the end. SalvarParticipantePDVApi finds the participant by GUID and company, checks permissions
 * unless called for synchronization, and reconciles the full posted address and contact lists
 * against the stored ones. SalvarParticipanteSimples finds it by ID, validates the name, records
 * new CEPs, and merges at most two phone numbers and the first posted address. Both work on the
 * shared repository context, so every change, including new Cep rows, is written by the single
 * save call at the end, and failures come back as a new Exception carrying the message built in
 * the catch handlers.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Infra.Extensions;
using Infra.Resource;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.dbo;
using System.Data.Entity;
using Integration;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// Inserts or updates a participant sent through the API. With sincronizacao true the
        /// permission checks are skipped, and an update copies only the core fields (Ativo, Codigo,
        /// Nome, Tipo, Cliente, CPF/RG or CNPJ, addresses and contacts), leaving the other stored
        /// fields as they are.
        /// </summary>
        public void SalvarParticipantePDVApi(Pessoa pessoa, Usuario usuario, bool sincronizacao = false)
        {
            try
            {
                // Missing GUID, Inclusao and Edicao values are filled in before the existence
                // check, so a GUID or timestamp supplied by the caller is kept, and a participant
                // sent without a GUID gets a fresh one before the lookup.
                if (pessoa.GUID == Guid.Empty)
                {
                    pessoa.GUID = Guid.NewGuid();
                }

                if (pessoa.Inclusao == DateTime.MinValue)
                {
                    pessoa.Inclusao = DateTime.Now;
                }

                if (pessoa.Edicao == DateTime.MinValue)
                {
                    pessoa.Edicao = DateTime.Now;
                }

                // The same defaults are applied to each contact and, below, to each address, so
                // new children sent with the participant carry their own GUID and timestamps.
                foreach (var item in pessoa.PessoaContato)
                {
                    if (item.GUID == Guid.Empty)
                    {
                        item.GUID = Guid.NewGuid();
                    }

                    if (item.Inclusao == DateTime.MinValue)
                    {
                        item.Inclusao = DateTime.Now;
                    }

                    if (item.Edicao == DateTime.MinValue)
                    {
                        item.Edicao = DateTime.Now;
                    }
                }

                foreach (var item in pessoa.PessoaEndereco)
                {
                    if (item.GUID == Guid.Empty)
                    {
                        item.GUID = Guid.NewGuid();
                    }

                    if (item.Inclusao == DateTime.MinValue)
                    {
                        item.Inclusao = DateTime.Now;
                    }

                    if (item.Edicao == DateTime.MinValue)
                    {
                        item.Edicao = DateTime.Now;
                    }
                }

                var myAuth = new AutorizacaoRepository(context);

                // Existence is decided by GUID together with EmpresaID. The insert branch needs
                // the Novo permission and the update branch needs the Editar permission, and both
                // checks are skipped when sincronizacao is true.
                if (!ExistePessoaComEsseGuid(pessoa.GUID, pessoa.EmpresaID))
                {
                    if (!sincronizacao && !myAuth.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Novo"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }

                    // An empty code is generated from usuario.EmpresaID by GetProximoCodigoSQL. If
                    // that fails, the error is replaced by a message asking for a manual code,
                    // which the outer catch wraps again. A supplied code must not already be used
                    // by another participant of the company, which ExisteCodigo checks with the
                    // participant's GUID.
                    if (string.IsNullOrEmpty(pessoa.Codigo))
                    {
                        try
                        {
                            pessoa.Codigo = GetProximoCodigoSQL(usuario.EmpresaID).ToString();
                        }
                        catch
                        {
                            throw new Exception("Erro ao gerar código automático do participante, por favor verifique se foi criado anteriormente participante com código com letras. Caso tenha, então digite o código do participante.");
                        }
                    }
                    else
                    {
                        if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }
                    }

                    // The new participant and its contact and address collections are only
                    // attached here; nothing is written until SaveChanges at the end of the
                    // method.
                    context.Pessoa.Add(pessoa);

                    // When the company uses indexed search, the participant is sent to the index
                    // right away, before SaveChanges runs at the end.
                    if (usuario.Empresa.ConsultaIndexada)
                    {
                        var pessoaEntity = ConvertePessoaEmConsultaIndexada(pessoa);

                        new ElasticSearchService(usuario.Empresa.GUID).InsertParticipante(pessoaEntity);
                    }
                }
                else
                {
                    if (!sincronizacao && !myAuth.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Editar"))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    // A null here means the record passed the existence check but could not be
                    // loaded, and it is reported with its GUID.
                    var entity = ObterPorGuid(pessoa.GUID, pessoa.EmpresaID);

                    if (entity == null)
                    {
                        throw new Exception("Participante não encontrado, GUID: " + pessoa.GUID);
                    }

                    // A code change is checked for duplicates only when the new code is non-empty
                    // and differs from the stored one. An empty posted code keeps the stored code,
                    // as the assignment below shows.
                    if (entity.Codigo != pessoa.Codigo && !string.IsNullOrEmpty(pessoa.Codigo) && ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                    {
                        throw new Exception("Já existe código cadastrado");
                    }

                    // These core fields are copied in every case. The block below is skipped on
                    // synchronization, so a synchronization leaves those fields as stored.
                    entity.Ativo = pessoa.Ativo;
                    if (!string.IsNullOrEmpty(pessoa.Codigo)) entity.Codigo = pessoa.Codigo;
                    entity.Nome = pessoa.Nome;
                    entity.Tipo = pessoa.Tipo;
                    entity.Cliente = pessoa.Cliente;

                    if (!sincronizacao)
                    {
                        entity.Origem = pessoa.Origem;
                        entity.IdentificaoEstrangeiro = pessoa.IdentificaoEstrangeiro;
                        entity.IE = pessoa.IE;
                        entity.IM = pessoa.IM;
                        // CRC is kept only for an accountant (Contador true); otherwise it is
                        // cleared to an empty string.
                        entity.CRC = pessoa.Contador ? pessoa.CRC : "";
                        entity.Fornecedor = pessoa.Fornecedor;
                        entity.Transportador = pessoa.Transportador;
                        entity.Procurador = pessoa.Procurador;
                        entity.Contador = pessoa.Contador;
                        entity.PessoaGrupoID = pessoa.PessoaGrupoID == null ? null : pessoa.PessoaGrupoID;
                        entity.PessoaSituacaoID = pessoa.PessoaSituacaoID == null ? null : pessoa.PessoaSituacaoID;
                        entity.Observacao = pessoa.Observacao;
                        entity.Crediario = pessoa.Crediario;
                    }

                    // The branch uses the type just copied from the posted record. A natural
                    // person (Fisica) keeps CPF and RG and clears all legal-entity fields. Any
                    // other type keeps CNPJ and clears CPF and RG, so a record switched between
                    // types never carries documents of both kinds.
                    if (entity.Tipo == (int)Enumerador.dbo.PessoaTipo.Fisica)
                    {
                        entity.CPF = pessoa.CPF;
                        entity.RG = pessoa.RG;

                        if (!sincronizacao)
                        {
                            entity.Sexo = pessoa.Sexo == null ? null : pessoa.Sexo;
                            entity.Nascimento = pessoa.Nascimento == null ? null : pessoa.Nascimento;
                        }

                        entity.CNPJ = string.Empty;
                        entity.RazaoSocial = string.Empty;
                        entity.Responsavel = string.Empty;
                        entity.Suframa = string.Empty;
                        entity.RepresentanteCPF = string.Empty;
                        entity.RepresentanteNome = string.Empty;
                    }
                    else
                    {
                        entity.CNPJ = pessoa.CNPJ;

                        if (!sincronizacao)
                        {
                            entity.RazaoSocial = pessoa.RazaoSocial;
                            entity.Responsavel = pessoa.Responsavel;
                            entity.Suframa = pessoa.Suframa;
                            entity.Abertura = pessoa.Abertura == null ? null : pessoa.Abertura;
                            entity.RepresentanteCPF = pessoa.RepresentanteCPF;
                            entity.RepresentanteNome = pessoa.RepresentanteNome;
                        }

                        entity.CPF = string.Empty;
                        entity.RG = string.Empty;
                    }

                    // Stored addresses whose GUID is absent from the posted list are deleted. The
                    // loop walks from the end so the remaining indexes stay valid if removing an
                    // address shrinks the collection.
                    for (int i = entity.PessoaEndereco.Count - 1; i >= 0; i--)
                    {
                        if (pessoa.PessoaEndereco.All(x => x.GUID != entity.PessoaEndereco.ElementAt(i).GUID))
                        {
                            context.PessoaEndereco.Remove(entity.PessoaEndereco.ElementAt(i));
                        }
                    }

                    // Records whether a delivery address has already been seen in this request.
                    bool primeiro = false;

                    // Each posted address is matched to a stored one through the GUID parsed from
                    // PessoaEnderecoGuid. Guid.Parse throws on a null or malformed value, and that
                    // error ends up in the outer catch. An unmatched GUID creates a new address
                    // carrying that GUID.
                    foreach (var enderecoPost in pessoa.PessoaEndereco)
                    {
                        var pessoaGuid = Guid.Parse(enderecoPost.PessoaEnderecoGuid);
                        var enderecoModel = entity.PessoaEndereco.FirstOrDefault(x => x.GUID == pessoaGuid);
                        // Verifica se esta existe.
                        if (enderecoModel == null)
                        {
                            enderecoModel = new PessoaEndereco();
                            enderecoModel.GUID = pessoaGuid;
                        }

                        // Only the first posted delivery address keeps Entrega; every later one
                        // becomes EntregaComercial. For example, posted types Entrega, Entrega,
                        // Entrega are stored as Entrega, EntregaComercial, EntregaComercial. Other
                        // types are copied unchanged.
                        if (enderecoPost.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Entrega)
                        {
                            if (primeiro)
                            {
                                enderecoModel.Tipo = (byte)Enumerador.dbo.EnderecoTipo.EntregaComercial; // Entrega e Comercial
                            }
                            else
                            {
                                enderecoModel.Tipo = (byte)Enumerador.dbo.EnderecoTipo.Entrega;      // Entrega
                            }

                            primeiro = true;
                        }
                        else
                        {
                            enderecoModel.Tipo = enderecoPost.Tipo;
                        }

                        enderecoModel.PessoaID = entity.ID;
                        enderecoModel.Bairro = enderecoPost.Bairro;
                        enderecoModel.CEP = enderecoPost.CEP;
                        enderecoModel.Complemento = enderecoPost.Complemento;
                        enderecoModel.Logradouro = enderecoPost.Logradouro;
                        enderecoModel.MunicipioID = enderecoPost.MunicipioID;
                        enderecoModel.Numero = enderecoPost.Numero;

                        // ID 0 marks an address that is not yet stored, so only new ones are added
                        // to the collection. Matched ones are updated in place through change
                        // tracking.
                        if (enderecoModel.ID == 0)
                        {
                            entity.PessoaEndereco.Add(enderecoModel);
                        }
                    }

                    // Contacts are reconciled the same way as addresses: stored contacts missing
                    // from the posted list are deleted, walking backwards.
                    for (int i = entity.PessoaContato.Count - 1; i >= 0; i--)
                    {
                        if (pessoa.PessoaContato.All(x => x.GUID != entity.PessoaContato.ElementAt(i).GUID))
                        {
                            context.PessoaContato.Remove(entity.PessoaContato.ElementAt(i));
                        }
                    }

                    // Posted contacts are matched through the GUID parsed from PessoaContatoGuid.
                    // A matched contact is updated in place, and an unmatched one is created and
                    // added because its ID is 0.
                    foreach (var contatoPost in pessoa.PessoaContato)
                    {
                        var pessoaContatoGuid = Guid.Parse(contatoPost.PessoaContatoGuid);
                        var contatoModel = entity.PessoaContato.FirstOrDefault(x => x.GUID == pessoaContatoGuid);
                        // Verifica se esta existe.
                        if (contatoModel == null)
                        {
                            contatoModel = new PessoaContato();
                            contatoModel.GUID = pessoaContatoGuid;
                        }

                        contatoModel.PessoaID = entity.ID;
                        contatoModel.GUID = pessoaContatoGuid;
                        contatoModel.Descricao = contatoPost.Descricao;
                        contatoModel.Tipo = contatoPost.Tipo;
                        contatoModel.Observacao = contatoPost.Observacao;

                        if (contatoModel.ID == 0)
                        {
                            entity.PessoaContato.Add(contatoModel);
                        }
                    }

                    // The index receives the entity as it stands after the merge, still before
                    // SaveChanges.
                    if (usuario.Empresa.ConsultaIndexada)
                    {
                        var pessoaEntity = ConvertePessoaEmConsultaIndexada(entity);
                        new ElasticSearchService(usuario.Empresa.GUID).UpdateParticipante(pessoaEntity);
                    }
                }
                // One save covers the insert, or every update, removal and addition above, and
                // receives the caller's Usuario.
                context.SaveChanges(usuario);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                // Entity validation errors get a message built by ExceptionDbEntityValidation.
                throw new Exception(ExceptionDbEntityValidation(e));
            }
            catch (Exception cnx)
            {
                // Any other error, including the ones thrown above, is rewrapped with the message
                // from InnerException.Exception.
                throw new Exception(InnerException.Exception(cnx, true));
            }
        }

        /// <summary>
        /// Inserts or updates a participant from a simpler form, identified by ID rather than GUID.
        /// With pdv true, recording new CEPs is skipped. No permission check is made here; on
        /// update, the participant must belong to the user's company.
        /// </summary>
        public void SalvarParticipanteSimples(Pessoa pessoa, Usuario usuario, bool pdv = false)
        {
            try
            {
                // The name must be non-empty and between 4 and 80 characters inclusive. For
                // example, "Ana" (3 characters) is rejected and "Anna" (4) is accepted.
                if (string.IsNullOrEmpty(pessoa.Nome))
                {
                    throw new Exception("Atenção: Campo Nome Obrigatório");
                }
                if (pessoa.Nome.Length < 4)
                {
                    throw new Exception("Campo Nome precisa ter no minimo 4 caracteres");
                }
                if (pessoa.Nome.Length > 80)
                {
                    throw new Exception("Limite do campo Nome é 80 caracteres");
                }
                // Outside the till (pdv false), each complete address (CEP, Logradouro, Bairro and
                // a MunicipioID other than 0) whose digits-only CEP is not found by
                // ObterPorCepViaSql gets a new Cep row, which is saved together with the
                // participant.
                if (!pdv)
                {
                    var cepRepositorio = new CepRepository(context);

                    foreach (var item in pessoa.PessoaEndereco)
                    {
                        if (!string.IsNullOrEmpty(item.CEP) && !string.IsNullOrEmpty(item.Logradouro) && !string.IsNullOrEmpty(item.Bairro) && item.MunicipioID != 0)
                        {
                            var cepAux = item.CEP.SomenteNumero();
                            var cepOld = cepRepositorio.ObterPorCepViaSql(cepAux);
                            if (cepOld == null)
                            {
                                cepOld = new Cep();
                                cepOld.CEP = cepAux;
                                cepOld.Logradouro = item.Logradouro;
                                cepOld.Bairro = item.Bairro;
                                cepOld.MunicipioID = item.MunicipioID;
                                context.Cep.Add(cepOld);
                            }
                        }
                    }
                }

                // Only the first posted address is validated here: a street with no municipality
                // (MunicipioID 0) is rejected.
                if (pessoa.PessoaEndereco.Any())
                {
                    var item = pessoa.PessoaEndereco.ToList()[0];
                    if (!string.IsNullOrEmpty(item.Logradouro) && item.MunicipioID == 0)
                    {
                        throw new Exception("Selecione o Municipio");
                    }
                }

                // ID 0 means a new participant.
                if (pessoa.ID == 0)
                {
                    // If automatic code generation fails, a random non-negative int is used
                    // instead of failing, unlike the API path. A supplied code must not already be
                    // used within the company.
                    if (string.IsNullOrEmpty(pessoa.Codigo))
                    {
                        try
                        {
                            pessoa.Codigo = GetProximoCodigoSQL(usuario.EmpresaID).ToString();
                        }
                        catch
                        {
                            var rd = new Random();
                            pessoa.Codigo = rd.Next().ToString();
                        }
                    }
                    else
                    {
                        if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }
                    }

                    // Company, timestamps and Ativo are forced for a new participant, whatever the
                    // caller sent; only a supplied GUID is kept.
                    if (pessoa.GUID == Guid.Empty)
                    {
                        pessoa.GUID = System.Guid.NewGuid();
                    }

                    pessoa.EmpresaID = usuario.EmpresaID;
                    pessoa.Inclusao = DateTime.Now;
                    pessoa.Edicao = DateTime.Now;

                    // Each phone field becomes a new telephone contact. The digits are parsed as a
                    // long and formatted with the mask: 11987654321 gives (11) 98765-4321, and 10
                    // digits such as 1133334444 are padded to (01) 13333-4444. Input whose digits
                    // do not parse as a long throws, and the outer catch rewraps that error.
                    if (!String.IsNullOrEmpty(pessoa.Telefone1))
                    {
                        var telefone = String.Format("{0:\\(00\\) 00000\\-0000}", long.Parse(pessoa.Telefone1.SomenteNumero()));
                        var telefoneProcurado = new PessoaContato();
                        telefoneProcurado.GUID = Guid.NewGuid();
                        telefoneProcurado.Inclusao = DateTime.Now;
                        telefoneProcurado.Edicao = DateTime.Now;
                        telefoneProcurado.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                        telefoneProcurado.Descricao = telefone;

                        pessoa.PessoaContato.Add(telefoneProcurado);
                    }

                    if (!String.IsNullOrEmpty(pessoa.Telefone2))
                    {
                        var telefone = String.Format("{0:\\(00\\) 00000\\-0000}", long.Parse(pessoa.Telefone2.SomenteNumero()));
                        var telefoneProcurado = new PessoaContato();

                        telefoneProcurado.GUID = Guid.NewGuid();
                        telefoneProcurado.Inclusao = DateTime.Now;
                        telefoneProcurado.Edicao = DateTime.Now;
                        telefoneProcurado.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                        telefoneProcurado.Descricao = telefone;

                        pessoa.PessoaContato.Add(telefoneProcurado);
                    }

                    // Defaults are filled for contacts and addresses that came with the request;
                    // the phone contacts created above already have them.
                    foreach (var item in pessoa.PessoaContato)
                    {
                        if (item.Inclusao == DateTime.MinValue)
                        {
                            item.Inclusao = DateTime.Now;
                        }

                        if (item.Edicao == DateTime.MinValue)
                        {
                            item.Edicao = DateTime.Now;
                        }

                        if (item.GUID == Guid.Empty)
                        {
                            item.GUID = Guid.NewGuid();
                        }
                    }

                    foreach (var item in pessoa.PessoaEndereco)
                    {
                        if (item.Inclusao == DateTime.MinValue)
                        {
                            item.Inclusao = DateTime.Now;
                        }

                        if (item.Edicao == DateTime.MinValue)
                        {
                            item.Edicao = DateTime.Now;
                        }

                        if (item.GUID == Guid.Empty)
                        {
                            item.GUID = Guid.NewGuid();
                        }
                    }

                    pessoa.Ativo = true;

                    // As in the API path, the graph is attached here and written only by
                    // SaveChangesBasic at the end, after the index insert.
                    context.Pessoa.Add(pessoa);

                    if (usuario.Empresa.ConsultaIndexada)
                    {
                        var pessoaEntity = ConvertePessoaEmConsultaIndexada(pessoa);

                        new ElasticSearchService(usuario.Empresa.GUID).InsertParticipante(pessoaEntity);
                    }
                }
                else
                {
                    // The record is loaded by ID and rejected as not found when it belongs to
                    // another company, so an ID from one company cannot edit another company's
                    // participant.
                    var myPessoa = ObterPorId(pessoa.ID);

                    if (myPessoa == null || myPessoa.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Participante não encontrado");
                    }

                    // Edicao is always stamped on update.
                    myPessoa.Edicao = DateTime.Now;
                    myPessoa.Origem = pessoa.Origem;

                    // Unlike the API path, the duplicate check runs even for an empty posted code,
                    // while an empty code still leaves the stored code unchanged.
                    if (myPessoa.Codigo != pessoa.Codigo && ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                    {
                        throw new Exception("Já existe código cadastrado");
                    }

                    if (!string.IsNullOrEmpty(pessoa.Codigo)) myPessoa.Codigo = pessoa.Codigo;
                    myPessoa.Nome = pessoa.Nome;
                    myPessoa.Observacao = pessoa.Observacao;
                    myPessoa.Cliente = pessoa.Cliente; // Cliente de Venda
                    // Only these fields, the phones and the first address are updated; Tipo, CPF,
                    // CNPJ and the other document fields are left as stored.
                    myPessoa.Ativo = pessoa.Ativo;

                    // An existing telephone contact is reused only when its Descricao equals the
                    // posted text exactly. Stored values are masked, so input in another format,
                    // such as bare digits, creates a new contact with the masked number, while a
                    // matched contact is left as is.
                    if (!String.IsNullOrEmpty(pessoa.Telefone1))
                    {
                        var telefoneProcurado = myPessoa.PessoaContato.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone && x.Descricao == pessoa.Telefone1);
                        if (telefoneProcurado == null)
                        {
                            telefoneProcurado = new PessoaContato();
                            telefoneProcurado.GUID = Guid.NewGuid();
                            telefoneProcurado.Inclusao = DateTime.Now;
                            telefoneProcurado.Edicao = DateTime.Now;
                        }

                        telefoneProcurado.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                        if (String.IsNullOrEmpty(telefoneProcurado.Descricao) || telefoneProcurado.Descricao.SomenteNumero() != pessoa.Telefone1.SomenteNumero())
                        {
                            var telefone = String.Format("{0:\\(00\\) 00000\\-0000}", long.Parse(pessoa.Telefone1.SomenteNumero()));
                            telefoneProcurado.Descricao = telefone;
                        }

                        if (telefoneProcurado.ID == 0)
                        {
                            myPessoa.PessoaContato.Add(telefoneProcurado);
                        }
                    }

                    // Telefone2 is merged the same way as Telefone1.
                    if (!String.IsNullOrEmpty(pessoa.Telefone2))
                    {
                        // Se já existe ele vai pegar ele, e não vai trocar de indice
                        var telefoneProcurado = myPessoa.PessoaContato.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone && x.Descricao == pessoa.Telefone2);
                        if (telefoneProcurado == null)
                        {
                            telefoneProcurado = new PessoaContato();

                            telefoneProcurado.GUID = Guid.NewGuid();
                            telefoneProcurado.Inclusao = DateTime.Now;
                            telefoneProcurado.Edicao = DateTime.Now;
                        }

                        telefoneProcurado.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                        if (String.IsNullOrEmpty(telefoneProcurado.Descricao) || telefoneProcurado.Descricao.SomenteNumero() != pessoa.Telefone2.SomenteNumero())
                        {
                            var telefone = String.Format("{0:\\(00\\) 00000\\-0000}", long.Parse(pessoa.Telefone2.SomenteNumero()));
                            telefoneProcurado.Descricao = telefone;
                        }
                        if (telefoneProcurado.ID == 0)
                        {
                            myPessoa.PessoaContato.Add(telefoneProcurado);
                        }
                    }

                    // Only the first posted address is merged, and only when it has a street and a
                    // municipality. It overwrites the stored address of the same Tipo, or is added
                    // as new when the participant has none of that type; other stored addresses
                    // are left untouched.
                    if (pessoa.PessoaEndereco.Any())
                    {
                        // Apenas sera capturado o endereco 0 que é o enderecoPadrão
                        var endereco = pessoa.PessoaEndereco.ToList()[0];
                        if (!string.IsNullOrEmpty(endereco.Logradouro) && endereco.MunicipioID != 0)
                        {
                            var pessoaEnderecoProcurado = myPessoa.PessoaEndereco.FirstOrDefault(x => x.Tipo == endereco.Tipo);
                            if (pessoaEnderecoProcurado == null)
                            {
                                pessoaEnderecoProcurado = new PessoaEndereco();
                                pessoaEnderecoProcurado.GUID = Guid.NewGuid();
                                pessoaEnderecoProcurado.Inclusao = DateTime.Now;
                                pessoaEnderecoProcurado.Edicao = DateTime.Now;
                            }

                            pessoaEnderecoProcurado.Tipo = endereco.Tipo;
                            pessoaEnderecoProcurado.CEP = endereco.CEP;
                            pessoaEnderecoProcurado.Logradouro = endereco.Logradouro;
                            pessoaEnderecoProcurado.Numero = endereco.Numero;
                            pessoaEnderecoProcurado.Bairro = endereco.Bairro;
                            pessoaEnderecoProcurado.BairroEstabelecimentoID = endereco.BairroEstabelecimentoID == null ? null : endereco.BairroEstabelecimentoID;
                            pessoaEnderecoProcurado.Complemento = endereco.Complemento;
                            pessoaEnderecoProcurado.PontoReferencia = endereco.PontoReferencia;
                            pessoaEnderecoProcurado.MunicipioID = endereco.MunicipioID;

                            if (pessoaEnderecoProcurado.ID == 0)
                            {
                                myPessoa.PessoaEndereco.Add(pessoaEnderecoProcurado);
                            }
                        }
                    }

                    // The index is updated from the merged entity before the save.
                    if (usuario.Empresa.ConsultaIndexada)
                    {
                        var pessoaEntity = ConvertePessoaEmConsultaIndexada(myPessoa);
                        new ElasticSearchService(usuario.Empresa.GUID).UpdateParticipante(pessoaEntity);
                    }
                }

                // One save writes the participant, its new contacts and addresses, and any new Cep
                // rows.
                context.SaveChangesBasic();

            }
            catch (Exception ex)
            {
                // Every error, including the validation ones thrown above, is rewrapped with the
                // message from InnerException.Exception.
                throw new Exception(InnerException.Exception(ex, false));
            }
        }
    }
}
