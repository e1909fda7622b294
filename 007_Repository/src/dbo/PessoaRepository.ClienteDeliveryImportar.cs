/*
 * Creates or updates Pessoa records from two kinds of input: a delivery customer given as loose
 * strings, and one row of a participant import. Both methods first look for an existing person,
 * then fill or reuse child address and contact rows on that entity. Municipality ids are resolved
 * through MunicipioRepository and context.Bairro. New entities are added to context.Pessoa, sent
 * to ElasticSearchService when the company has ConsultaIndexada, and saved with
 * context.SaveChangesBasic. Errors are caught and returned in the result's Message rather than
 * thrown. SalvarClienteDelivery runs inside a database transaction and re-reads the saved row;
 * Importar does neither.
 */
using System;
using System.Linq;
using System.Data.Entity;
using Infra.Resource;
using Models.dbo;
using ViewModels.dbo;
using ViewModels.Migrador;
using Integration;
using ViewModels.Cadastro;
using ViewModels.Componente;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// Finds an active client of the company by normalized phone, or by name when no phone is
        /// given, or creates one. It then sets the document, one contact and one address, saves
        /// inside a transaction and returns the stored row. Success stays false and Message is set
        /// when any step throws.
        /// </summary>
        public GenericResult<Pessoa> SalvarClienteDelivery(int empresaId, string nome, string telefone, string logradouro, string numero, string complemento, string bairro, string cidade, string cep, string cpfCnpj, Estabelecimento estabelecimento)
        {
            var result = new GenericResult<Pessoa>();
            // Stays a new unsaved Pessoa with ID 0 unless the search finds a match. Its ID and
            // EmpresaID are read after the transaction to reload the row, so it must end up
            // holding the saved entity.
            var entity = new Pessoa();

            // Everything from the lookup to SaveChangesBasic runs in this transaction. Commit is
            // reached only when no step throws; otherwise the transaction is disposed without a
            // commit and its changes are rolled back.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {

                    // The search is limited to active clients of the given company; a phone or a
                    // name condition is added below. If both phone and name are empty, the filter
                    // carries only these three conditions.
                    var filter = new PessoaCondicaoViewModel
                    {
                        EmpresaID = empresaId,
                        Ativo = true,
                        Cliente = true
                    };

                    // The phone takes precedence: when a phone is given, the name is not used as a
                    // search condition at all.
                    if (!string.IsNullOrEmpty(telefone))
                    {
                        // Strips mask characters, so "(11) 2345-6789" becomes "1123456789". That
                        // is 10 digits, which no length rule below changes.
                        telefone = telefone.Replace("(", "");
                        telefone = telefone.Replace(")", "");
                        telefone = telefone.Replace("-", "");
                        telefone = telefone.Replace(" ", "");

                        // Short numbers get a fixed prefix that brings them to 11 digits. For
                        // example, 8 digits "12345678" become "85912345678", and 9 digits get "85"
                        // in front. Other lengths are kept as they are. The normalized value is
                        // both the search key and what is stored in the contact.
                        if (telefone.Length == 8)
                        {
                            telefone = "859" + telefone;
                        }
                        else if (telefone.Length == 9)
                        {
                            telefone = "85" + telefone;
                        }

                        filter.ContatoTelefone = telefone;
                    }
                    else if (!string.IsNullOrEmpty(nome))
                    {
                        filter.Nome = nome;
                    }

                    // Runs the filtered search; when several people match, only the first one
                    // returned is used.
                    var pessoaLista = ObterParticipantesPorScriptSQL(filter, 0);
                    if (pessoaLista.Any())
                    {
                        // Reloads the match with ObterPorId so its PessoaContato and
                        // PessoaEndereco collections can be edited below. An existing person's
                        // name is not overwritten.
                        entity = ObterPorId(pessoaLista[0].ID);
                    }
                    else
                    {
                        entity.GUID = Guid.NewGuid();
                        entity.Inclusao = DateTime.Now;
                        entity.Edicao = DateTime.Now;
                        entity.EmpresaID = empresaId;
                        // A new person gets the next code of the company from GetProximoCodigo,
                        // stored as text.
                        entity.Codigo = GetProximoCodigo(empresaId).ToString();
                        entity.Nome = nome;
                        entity.Ativo = true;
                        entity.Cliente = true;
                    }

                    // The document type is chosen by length. Under 13 characters is treated as a
                    // CPF with Tipo 1; anything longer is stored unchanged as a CNPJ with Tipo 2.
                    // An existing person's CPF or CNPJ is overwritten only when a value is given.
                    if (!String.IsNullOrEmpty(cpfCnpj))
                    {
                        if (cpfCnpj.Length < 13)
                        {
                            // Left-pads numbers that lost leading zeros: 9 characters get "00" and
                            // 10 get "0", so both reach 11.
                            if (cpfCnpj.Length == 9)
                                cpfCnpj = "00" + cpfCnpj;
                            else if (cpfCnpj.Length == 10)
                                cpfCnpj = "0" + cpfCnpj;

                            // Only an 11-character value is masked. "12345678901" becomes
                            // "123.456.789-01", and a padded "00123456789" becomes
                            // "001.234.567-89". long.Parse throws on non-digits, which lands in
                            // the catch and returns an unsuccessful result.
                            if (cpfCnpj.Length == 11)
                                cpfCnpj = String.Format(@"{0:000\.000\.000\-00}", long.Parse(cpfCnpj));

                            entity.Tipo = 1;
                            entity.CPF = cpfCnpj;
                        }
                        else
                        {
                            entity.Tipo = 2;
                            entity.CNPJ = cpfCnpj;
                        }
                    }
                    else
                    {
                        // Without a document the person is set to Tipo 1, and this also applies to
                        // an existing person.
                        entity.Tipo = 1;
                    }

                    if (!string.IsNullOrEmpty(telefone))
                    {
                        // For an existing person, the first contact of Tipo 1 is reused and
                        // overwritten with the new number. A new person, or one without such a
                        // contact, gets a fresh contact with its own GUID and Inclusao.
                        var pessoaContato = entity.ID == 0 ? new PessoaContato() : entity.PessoaContato.FirstOrDefault(f => f.Tipo == 1);
                        if (pessoaContato == null || pessoaContato.ID == 0)
                        {
                            pessoaContato = new PessoaContato();
                            pessoaContato.GUID = Guid.NewGuid();
                            pessoaContato.Inclusao = DateTime.Now;
                        }
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.Tipo = 1;
                        String.Format(@"{0:\(00\) 00000\-0000}", long.Parse(telefone));
                        // Descricao receives the normalized digits from above, not a masked
                        // number.
                        pessoaContato.Descricao = telefone;

                        // Only a new contact is appended to the collection; a reused one is
                        // already tracked and is updated in place.
                        if (pessoaContato.ID == 0) {
                            entity.PessoaContato.Add(pessoaContato);
                        }
                    }
 
                    if (!string.IsNullOrEmpty(logradouro))
                    {
                        // Addresses follow the same pattern: the first address of Tipo 2 is reused
                        // for an existing person, otherwise a new one is created. Every address
                        // field is overwritten, even with null or empty values.
                        var pessoaEndereco = entity.ID == 0 ? new PessoaEndereco() : entity.PessoaEndereco.FirstOrDefault(f => f.Tipo == 2);
                        if (pessoaEndereco == null || pessoaEndereco.ID == 0)
                        {
                            pessoaEndereco = new PessoaEndereco();
                            pessoaEndereco.GUID = Guid.NewGuid();
                            pessoaEndereco.Inclusao = DateTime.Now;
                        }
                        pessoaEndereco.Edicao = DateTime.Now;
                        pessoaEndereco.Tipo = 2;
                        pessoaEndereco.Logradouro = logradouro;
                        pessoaEndereco.Numero = numero;
                        pessoaEndereco.Complemento = complemento;
                        pessoaEndereco.Bairro = bairro;
                        pessoaEndereco.CEP = cep;

                        // Starts with ID 0 so that an empty city, a lookup that finds nothing or a
                        // null result all fall through to the fallback below.
                        var municipio = new Models.dbo.Municipio();
                        if (!string.IsNullOrEmpty(cidade))
                        {
                            var municipioRepository = new MunicipioRepository(context);
                            // The city is looked up by its upper-cased name. When the
                            // establishment's municipality is known, the search is narrowed to
                            // that municipality's UF sigla. If the establishment has a
                            // municipality but no UF, no lookup is done.
                            if (estabelecimento == null || estabelecimento.Municipio == null)
                            {
                                municipio = municipioRepository.ObterPorNome(cidade.ToUpper());
                            }
                            else if (estabelecimento.Municipio.UF != null)
                            {
                                municipio = municipioRepository.ObterPorNome(cidade.ToUpper(), estabelecimento.Municipio.UF.Sigla);
                            }
                        }

                        // Fallback when the city did not resolve. First it looks for a
                        // neighbourhood of the same name, ignoring case, inside the
                        // establishment's municipality when there is one, or across all
                        // neighbourhoods otherwise. If MunicipioID is still 0 after that, the
                        // establishment's municipality is used.
                        if (municipio == null || municipio.ID == 0)
                        {
                            if (!string.IsNullOrEmpty(bairro) && estabelecimento != null && estabelecimento.MunicipioID != null)
                            {
                                var bairroEntity = context.Bairro.FirstOrDefault(f => f.Nome.ToUpper() == bairro.ToUpper() && f.MunicipioID == estabelecimento.MunicipioID.Value);
                                if (bairroEntity != null)
                                {
                                    pessoaEndereco.MunicipioID = bairroEntity.MunicipioID;
                                }
                            }
                            else if (!string.IsNullOrEmpty(bairro))
                            {
                                // The first matching neighbourhood wins, so a name that exists in
                                // several municipalities takes whichever row the query returns
                                // first.
                                var bairroEntity = context.Bairro.FirstOrDefault(f => f.Nome.ToUpper() == bairro.ToUpper());
                                if (bairroEntity != null)
                                {
                                    pessoaEndereco.MunicipioID = bairroEntity.MunicipioID;
                                }
                            }

                            // A reused address that already has a non-zero MunicipioID keeps it
                            // when nothing else resolved.
                            if (pessoaEndereco.MunicipioID == 0 && estabelecimento != null && estabelecimento.MunicipioID != null)
                            {
                                pessoaEndereco.MunicipioID = estabelecimento.MunicipioID.Value;
                            }
                        }
                        else
                        {
                            pessoaEndereco.MunicipioID = municipio.ID;
                        }

                        if (pessoaEndereco.ID == 0)
                        {
                            entity.PessoaEndereco.Add(pessoaEndereco);
                        }
                    }

                    // New persons must be added to the context. An existing person came from
                    // ObterPorId, and its edits are written by the same SaveChangesBasic call.
                    if (entity.ID == 0)
                    {
                        context.Pessoa.Add(entity);

                        // When estabelecimento is given, its Empresa is read here, so it must be
                        // loaded. The index document is built from the in-memory entity before
                        // SaveChangesBasic runs.
                        if (estabelecimento != null && estabelecimento.Empresa.ConsultaIndexada)
                        {
                             var entityConsultaIndexada = ConvertePessoaEmConsultaIndexada(entity);
                            new ElasticSearchService(estabelecimento.Empresa.GUID).InsertParticipante(entityConsultaIndexada);
                        }

                    }
                    else {

                        if (estabelecimento != null && estabelecimento.Empresa.ConsultaIndexada)
                        {
                            var entityConsultaIndexada = ConvertePessoaEmConsultaIndexada(entity);
                            new ElasticSearchService(estabelecimento.Empresa.GUID).UpdateParticipante(entityConsultaIndexada);
                        }
                    }


                    // Writes the person, contact and address together before the commit.
                    context.SaveChangesBasic();

                    dbContextTransaction.Commit();
                    result.Success = true;

                }
                catch (Exception ex)
                {
                    // Message comes from InnerException.Exception; Success stays false, so Result
                    // is never loaded.
                    result.Message = InnerException.Exception(ex);
                }
                finally
                {
                    dbContextTransaction.Dispose();
                }
            }

            // After a successful commit, the saved row is read back untracked by ID and company,
            // so the caller gets a copy that is not attached to the context.
            if (result.Success){
                result.Result = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == entity.ID && f.EmpresaID == entity.EmpresaID);
            }

            return result;
        }

        /// <summary>
        /// Upserts one imported participant by Codigo within the user's company. Values from the
        /// item overwrite the entity's fields, addresses and contacts are matched and updated or
        /// appended, and new persons are indexed when the company uses ConsultaIndexada. There is
        /// no transaction here, and any failure is returned in Message.
        /// </summary>
        public GenericSimpleResult Importar(ImportacaoParticipanteViewModel item, Models.Seguranca.Usuario usuario, int? estabelecimentoMunicipioId = null, int? estabelecimentoUfId = null)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Looks up by the item's code within the user's company; no match means a new
                // Pessoa with Origem 1.
                var entity = ObterPorCodigo(item.Codigo, usuario.EmpresaID);
                if (entity == null)
                {
                    entity = new Pessoa();
                    entity.Inclusao = DateTime.Now;
                    entity.Edicao = DateTime.Now;
                    entity.GUID = Guid.NewGuid();
                    entity.EmpresaID = usuario.EmpresaID;
                    entity.Origem = 1;
                }

                entity.Ativo = item.Ativo;
                // An empty code in the item gets the company's next code, which replaces the code
                // of whatever entity was found.
                if (string.IsNullOrEmpty(item.Codigo))
                {
                    entity.Codigo = GetProximoCodigo(usuario.EmpresaID).ToString();
                }
                else
                {
                    entity.Codigo = item.Codigo;
                }
                // These scalar fields are copied even when empty, so an import row can clear
                // values on an existing person.
                entity.Tipo = item.Tipo;
                entity.Nome = item.Nome;
                entity.RazaoSocial = item.RazaoSocial;
                entity.Cliente = item.Cliente;
                entity.Fornecedor = item.Fornecedor;
                entity.Transportador = item.Transportador;
                // Tipo 1 sends CNPJCPF and IERG to CPF and RG; any other Tipo sends them to CNPJ
                // and IE. The fields of the other kind are left untouched.
                if (entity.Tipo == 1)
                {
                    entity.CPF = item.CNPJCPF;
                    entity.RG = item.IERG;
                }
                else
                {
                    entity.CNPJ = item.CNPJCPF;
                    entity.IE = item.IERG;
                }
                // The birth date is overwritten only when the row has one, while Observacao is
                // always copied.
                if (item.DataNascimento.HasValue)
                {
                    entity.Nascimento = item.DataNascimento.Value;
                }
                entity.Observacao = item.Observacao;

                // A single MunicipioRepository on the shared context serves all three address
                // blocks.
                var municipioRepository = new MunicipioRepository(context);

                if (!String.IsNullOrEmpty(item.EnderecoPrincipalLogradouro))
                {
                    // An existing address is matched by Tipo 1 and a case-insensitive street name.
                    // A different street creates an additional address instead of replacing the
                    // old one.
                    var pessoaEndereco = entity.PessoaEndereco.FirstOrDefault(f => f.Tipo == 1 && f.Logradouro.ToLower() == item.EnderecoPrincipalLogradouro.ToLower());
                    if (pessoaEndereco == null)
                    {
                        pessoaEndereco = new PessoaEndereco();
                        pessoaEndereco.Inclusao = DateTime.Now;
                        pessoaEndereco.Edicao = DateTime.Now;
                        pessoaEndereco.GUID = Guid.NewGuid();
                    }
                    pessoaEndereco.Tipo = 1;
                    pessoaEndereco.Logradouro = item.EnderecoPrincipalLogradouro;
                    pessoaEndereco.Numero = item.EnderecoPrincipalNumero;
                    pessoaEndereco.Complemento = item.EnderecoPrincipalComplemento;
                    pessoaEndereco.Bairro = item.EnderecoPrincipalBairro;
                    pessoaEndereco.CEP = item.EnderecoPrincipalCEP;
                    // An explicit municipality ID is used only if ObterPorIdDetachado finds it. An
                    // unknown ID leaves MunicipioID unchanged and no name search is tried.
                    if (item.EnderecoPrincipalMunicipioID.HasValue && item.EnderecoPrincipalMunicipioID.Value != 0)
                    {
                        if (municipioRepository.ObterPorIdDetachado(item.EnderecoPrincipalMunicipioID.Value) != null)
                        {
                            pessoaEndereco.MunicipioID = item.EnderecoPrincipalMunicipioID.Value;
                        }
                    }
                    else
                    {
                        // Without an establishment UF, 0 is passed to PesquisaPorNome; the
                        // parameter keeps that value for the later blocks. The first search result
                        // is taken.
                        if (!estabelecimentoUfId.HasValue) estabelecimentoUfId = 0;
                        var municipioLista = municipioRepository.PesquisaPorNome(item.EnderecoPrincipalCidade, 1, estabelecimentoUfId.Value);

                        if (municipioLista.Any())
                        {
                            pessoaEndereco.MunicipioID = municipioLista[0].ID;
                        }
                    }

                    // Se estiver com o municipio em branco, coloca o municpio que veio pelo parametro
                    if (estabelecimentoMunicipioId.HasValue && pessoaEndereco.MunicipioID == 0)
                    {
                        pessoaEndereco.MunicipioID = estabelecimentoMunicipioId.Value;
                    }

                    // A new address is attached only when some municipality was resolved, so a new
                    // address with MunicipioID 0 is dropped. An existing matched address is
                    // updated regardless.
                    if (pessoaEndereco.ID == 0 && pessoaEndereco.MunicipioID != 0)
                    {
                        entity.PessoaEndereco.Add(pessoaEndereco);
                    }
                }

                if (!String.IsNullOrEmpty(item.EnderecoEntregaLogradouro))
                {
                    // The delivery address goes through the same steps as the main one, matched by
                    // Tipo 2 and its own street name and city fields.
                    var pessoaEndereco = entity.PessoaEndereco.FirstOrDefault(f => f.Tipo == 2 && f.Logradouro.ToLower() == item.EnderecoEntregaLogradouro.ToLower());
                    if (pessoaEndereco == null)
                    {
                        pessoaEndereco = new PessoaEndereco();
                        pessoaEndereco.Inclusao = DateTime.Now;
                        pessoaEndereco.Edicao = DateTime.Now;
                        pessoaEndereco.GUID = Guid.NewGuid();
                    }
                    pessoaEndereco.Tipo = 2;
                    pessoaEndereco.Logradouro = item.EnderecoEntregaLogradouro;
                    pessoaEndereco.Numero = item.EnderecoEntregaNumero;
                    pessoaEndereco.Complemento = item.EnderecoEntregaComplemento;
                    pessoaEndereco.Bairro = item.EnderecoEntregaBairro;
                    pessoaEndereco.CEP = item.EnderecoEntregaCEP;
                    if (item.EnderecoEntregaMunicipioID.HasValue && item.EnderecoEntregaMunicipioID.Value != 0)
                    {
                        if (municipioRepository.ObterPorIdDetachado(item.EnderecoEntregaMunicipioID.Value) != null)
                        {
                            pessoaEndereco.MunicipioID = item.EnderecoEntregaMunicipioID.Value;
                        }
                    }
                    else
                    {
                        if (!estabelecimentoUfId.HasValue) estabelecimentoUfId = 0;
                        var municipioLista = municipioRepository.PesquisaPorNome(item.EnderecoEntregaCidade, 1, estabelecimentoUfId.Value);
                        if (municipioLista.Any())
                        {
                            pessoaEndereco.MunicipioID = municipioLista[0].ID;
                        }
                    }

                    // Se estiver com o municipio em branco, coloca o municpio que veio pelo parametro
                    if (estabelecimentoMunicipioId.HasValue && pessoaEndereco.MunicipioID == 0)
                    {
                        pessoaEndereco.MunicipioID = estabelecimentoMunicipioId.Value;
                    }

                    // Same rule as the main address: a new delivery address without a municipality
                    // is not added.
                    if (pessoaEndereco.ID == 0 && pessoaEndereco.MunicipioID != 0)
                    {
                        entity.PessoaEndereco.Add(pessoaEndereco);
                    }
                }

                if (!String.IsNullOrEmpty(item.EnderecoCobrancaLogradouro))
                {
                    // The billing address, Tipo 4, is handled only when the row has a non-zero
                    // billing municipality ID; otherwise every billing field is ignored.
                    if (item.EnderecoCobrancaMunicipioID.HasValue && item.EnderecoCobrancaMunicipioID.Value != 0)
                    {
                        var pessoaEndereco = entity.PessoaEndereco.FirstOrDefault(f => f.Tipo == 4 && f.Logradouro.ToLower() == item.EnderecoCobrancaLogradouro.ToLower());
                        if (pessoaEndereco == null)
                        {
                            pessoaEndereco = new PessoaEndereco();
                            pessoaEndereco.Inclusao = DateTime.Now;
                            pessoaEndereco.Edicao = DateTime.Now;
                            pessoaEndereco.GUID = Guid.NewGuid();
                        }
                        pessoaEndereco.Tipo = 4;
                        pessoaEndereco.Logradouro = item.EnderecoCobrancaLogradouro;
                        pessoaEndereco.Numero = item.EnderecoCobrancaNumero;
                        pessoaEndereco.Complemento = item.EnderecoCobrancaComplemento;
                        pessoaEndereco.Bairro = item.EnderecoCobrancaBairro;
                        pessoaEndereco.CEP = item.EnderecoCobrancaCEP;
                        if (item.EnderecoCobrancaMunicipioID.HasValue && item.EnderecoCobrancaMunicipioID.Value != 0)
                        {
                            // If the ID is not found, a new billing address keeps MunicipioID 0,
                            // and only estabelecimentoMunicipioId can fill it before the check
                            // below.
                            if (municipioRepository.ObterPorIdDetachado(item.EnderecoCobrancaMunicipioID.Value) != null)
                            {
                                pessoaEndereco.MunicipioID = item.EnderecoCobrancaMunicipioID.Value;
                            }
                        }
                        else
                        {
                            if (!estabelecimentoUfId.HasValue) estabelecimentoUfId = 0;
                            var municipioLista = municipioRepository.PesquisaPorNome(item.EnderecoPrincipalCidade, 1, estabelecimentoUfId.Value);
                            if (municipioLista.Any())
                            {
                                pessoaEndereco.MunicipioID = municipioLista[0].ID;
                            }
                        }

                        // Se estiver com o municipio em branco, coloca o municpio que veio pelo parametro
                        if (estabelecimentoMunicipioId.HasValue && pessoaEndereco.MunicipioID == 0)
                        {
                            pessoaEndereco.MunicipioID = estabelecimentoMunicipioId.Value;
                        }

                        if (pessoaEndereco.ID == 0 && pessoaEndereco.MunicipioID != 0)
                        {
                            entity.PessoaEndereco.Add(pessoaEndereco);
                        }
                    }
                }

                // Up to four phones are stored as Tipo 1 contacts. Matching uses the exact,
                // case-sensitive Descricao, so a known number only gets its Observacao refreshed
                // and a different number becomes a new contact. Contacts missing from the row are
                // never removed.
                if (!String.IsNullOrEmpty(item.Telefone1Numero))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 1 && f.Descricao == item.Telefone1Numero);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 1;
                    pessoaContato.Descricao = item.Telefone1Numero;
                    pessoaContato.Observacao = item.Telefone1Contato;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                // The second phone repeats the first phone's steps; if it equals the first, it
                // updates that same contact.
                if (!String.IsNullOrEmpty(item.Telefone2Numero))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 1 && f.Descricao == item.Telefone2Numero);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 1;
                    pessoaContato.Descricao = item.Telefone2Numero;
                    pessoaContato.Observacao = item.Telefone2Contato;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                if (!String.IsNullOrEmpty(item.Telefone3Numero))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 1 && f.Descricao == item.Telefone3Numero);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 1;
                    pessoaContato.Descricao = item.Telefone3Numero;
                    pessoaContato.Observacao = item.Telefone3Contato;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                if (!String.IsNullOrEmpty(item.Telefone4Numero))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 1 && f.Descricao == item.Telefone4Numero);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 1;
                    pessoaContato.Descricao = item.Telefone4Numero;
                    pessoaContato.Observacao = item.Telefone4Contato;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                // The four email pairs work like the phones, using Tipo 3 contacts: the Contato
                // value is stored as Descricao and the Descricao value as Observacao.
                if (!String.IsNullOrEmpty(item.Email1Contato))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 3 && f.Descricao == item.Email1Contato);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 3;
                    pessoaContato.Descricao = item.Email1Contato;
                    pessoaContato.Observacao = item.Email1Descricao;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                if (!String.IsNullOrEmpty(item.Email2Contato))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 3 && f.Descricao == item.Email2Contato);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 3;
                    pessoaContato.Descricao = item.Email2Contato;
                    pessoaContato.Observacao = item.Email2Descricao;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                if (!String.IsNullOrEmpty(item.Email3Contato))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 3 && f.Descricao == item.Email3Contato);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 3;
                    pessoaContato.Descricao = item.Email3Contato;
                    pessoaContato.Observacao = item.Email3Descricao;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                if (!String.IsNullOrEmpty(item.Email4Contato))
                {
                    var pessoaContato = entity.PessoaContato.FirstOrDefault(f => f.Tipo == 3 && f.Descricao == item.Email4Contato);
                    if (pessoaContato == null)
                    {
                        pessoaContato = new PessoaContato();
                        pessoaContato.Inclusao = DateTime.Now;
                        pessoaContato.Edicao = DateTime.Now;
                        pessoaContato.GUID = Guid.NewGuid();
                    }
                    pessoaContato.Tipo = 3;
                    pessoaContato.Descricao = item.Email4Contato;
                    pessoaContato.Observacao = item.Email4Descricao;
                    if (pessoaContato.ID == 0)
                    {
                        entity.PessoaContato.Add(pessoaContato);
                    }
                }

                // Only new persons are added to the context and sent to the index with
                // InsertParticipante; an existing person is not re-indexed here.
                if (entity.ID == 0)
                {
                    context.Pessoa.Add(entity);

                    // usuario.Empresa is read for every new person, so it must be loaded on the
                    // user.
                    if (usuario.Empresa.ConsultaIndexada)
                    {
                        var entityConsultaIndexada = ConvertePessoaEmConsultaIndexada(entity);
                        new ElasticSearchService(usuario.Empresa.GUID).InsertParticipante(entityConsultaIndexada);
                    }
                }

                // A single call saves all of this item's changes to the person, its addresses and
                // its contacts.
                context.SaveChangesBasic();

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Message comes from InnerException.Exception and Success stays false; changes
                // already tracked on the context are not undone here.
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }
    }
}
