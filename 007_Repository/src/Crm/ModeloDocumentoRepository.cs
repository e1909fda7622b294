/*
 * Stores and reads document templates (ModeloDocumento) per company and fills in their
 * placeholders. The queries restrict by EmpresaID. Salvar checks the route permission inside a
 * transaction, stamps the user's company on new templates and, on edit, changes only the name and
 * content. The two static helpers work on template text: LerTags lists the ##NAME## markers a
 * template contains. SubstituirDadosEmpresa replaces the company markers with data from the user's
 * establishment, the company's head office (Matriz) and the user's person record.
 */
using Models;
using Models.Crm;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Crm
{
    public class ModeloDocumentoRepository : GenericRepository<ModeloDocumento>
    {
        public ModeloDocumentoRepository(EntitiesContext context) : base(context)
        {
        }


        /// <summary>
        /// Materialised with ToList and read without change tracking, since the id/name pairs are
        /// only displayed; ordered by name.
        /// </summary>
        public List<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            var result = context.ModeloDocumento.AsNoTracking().Where(x=>x.EmpresaID == empresaId).Select(s =>

                   new ComboBoxGrandeID()
                   {
                       id = s.ID,
                       nome = s.Nome
                   }).OrderBy(o => o.nome).ToList();

            return result;
        }

        public ModeloDocumento ObterPorGuid(String guid, int empresaId)
        {
            // Compares the GUID as text with the given string, together with the company, so
            // another company's template is not found; returns null when nothing matches.
            return context.ModeloDocumento.FirstOrDefault(x => x.GUID.ToString() == guid && x.EmpresaID == empresaId);
        }


        public void Salvar(ModeloDocumento modelo, Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction tran = context.Database.BeginTransaction())
            {

                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    //Novo
                    if (modelo.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/ModeloDocumento/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        // The company comes from the logged-in user, not from the submitted model,
                        // before the record is handed to the inherited Novo.
                        modelo.EmpresaID = usuario.EmpresaID;
                        Novo(modelo, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/CRM/ModeloDocumento/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var _modelo = ObterPorId(modelo.ID);

                        if (_modelo == null || _modelo.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Registro não encontrado");
                        }

                        // Only content and name are editable; every other stored field stays
                        // unchanged.
                        _modelo.Conteudo = modelo.Conteudo;
                        _modelo.Nome = modelo.Nome;

                        context.SaveChanges(usuario);
                    }
                    tran.Commit();
                }
                catch (Exception e)
                {
                    // Any failure, including the permission messages, is rethrown as a plain
                    // Exception whose message is built by Infra.Resource.InnerException.Exception.
                    // The original exception is not attached as the inner exception, and the
                    // uncommitted transaction is rolled back on dispose.
                    throw new Exception(Infra.Resource.InnerException.Exception(e, false));
                }
                finally
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Scans the text one character at a time, pairing the current and previous characters to
        /// spot "##". The first "##" opens a tag and restarts the buffer as "##", dropping any text
        /// before it; the next "##" closes the tag and stores the buffer with its delimiters.
        /// Example: "Sr. ##NOME##, ##CEP##" yields "##NOME##" and "##CEP##". Duplicates are kept in
        /// order of appearance, an unclosed tag is dropped, and a null template throws.
        /// </summary>
        public static List<string> LerTags(string template)
        {
            List<string> listaTags = new List<string>();
            string Tag = "";
            bool TagAberta = false;
            string UltChar = "";
            for (int index = 0; index < template.Length; index++)
            {
                string caractere = template.Substring(index, 1);
                Tag += caractere;
                if (caractere + UltChar == "##")
                {
                    if (TagAberta)
                    {
                        listaTags.Add(Tag);
                        TagAberta = false;
                        Tag = "";
                        // Clearing caractere leaves UltChar empty, so the closing # cannot pair
                        // with a following # to open a new tag. For "##A####B##" this gives
                        // "##A##" and "##B##".
                        caractere = "";
                    }
                    else
                    {
                        TagAberta = true;
                        Tag = "##";
                    }
                }
                UltChar = caractere;
            }
            return listaTags;
        }

        /// <summary>
        /// Replaces the company markers in the text and returns the result; usuario, its
        /// Estabelecimento and its Empresa must be non-null. ##EMPRESA## takes the name of the
        /// user's establishment, not of the head office.
        /// </summary>
        public static string SubstituirDadosEmpresa(string resultado, Usuario usuario)
        {
            //Empresa
            resultado = resultado.Replace("##EMPRESA##", usuario.Estabelecimento.Nome);

            // The head office is the first establishment of the user's company flagged Matriz, or
            // null when there is none.
            var Matriz = usuario.Empresa.Estabelecimento.FirstOrDefault(e => e.Matriz);

            // Without a head office, ##ENDERECO## stays in the text, while ##LOGRADOURO##,
            // ##BAIRRO## and ##CEP## are removed, because String.Replace with a null value deletes
            // the marker.
            if(Matriz != null)
                resultado = resultado.Replace("##ENDERECO##", string.Format("{0}{1},{2}, CEP:{3}", Matriz.Logradouro, Matriz.Numero, Matriz.Bairro, Matriz.CEP));

            resultado = resultado.Replace("##LOGRADOURO##", Matriz?.Logradouro);
            resultado = resultado.Replace("##BAIRRO##", Matriz?.Bairro);

            // City and state names need their navigation objects to be present; otherwise the
            // markers are replaced with empty text.
            if (Matriz?.Municipio != null)
                resultado = resultado.Replace("##CIDADE##", Matriz.Municipio.Nome);
            else
                resultado = resultado.Replace("##CIDADE##", "");

            if (Matriz?.Municipio != null && Matriz.Municipio.UF != null)
                resultado = resultado.Replace("##UF##", Matriz.Municipio.UF.Nome);
            else
                resultado = resultado.Replace("##UF##", "");


            if (Matriz?.Municipio != null && Matriz.Municipio.UF != null)
                resultado = resultado.Replace("##NUMEROENDERECO##", Matriz.Numero.ToString());
            else
                resultado = resultado.Replace("##NUMEROENDERECO##", "");

            resultado = resultado.Replace("##CEP##", Matriz?.CEP);
            
            // CPF/CNPJ priority starts with the establishment CNPJ. It is written alone for a
            // MultiEmpresa company, or as CNPJBase plus "/" plus the establishment CNPJ otherwise.
            // Next comes the user's person CPF, reached only when the marker exists and the
            // establishment has no CNPJ; otherwise the marker is removed.
            if (resultado.Contains("##CPF/CNPJ##") && usuario.Estabelecimento.CNPJ != null)
            {
                if (usuario.Empresa.MultiEmpresa)
                {
                    resultado = resultado.Replace("##CPF/CNPJ##", usuario.Estabelecimento.CNPJ);
                }
                else {
                    resultado = resultado.Replace("##CPF/CNPJ##", usuario.Empresa.CNPJBase + "/" + usuario.Estabelecimento.CNPJ);
                }
            }
            else if(resultado.Contains("##CPF/CNPJ##") && usuario.Pessoa.CPF != null)
            {
                resultado = resultado.Replace("##CPF/CNPJ##", usuario.Pessoa.CPF);
            }
            else
            {
                resultado = resultado.Replace("##CPF/CNPJ##", "");
            }

            // IM and IE follow the same rule: the establishment's value when it is present,
            // otherwise the marker is removed.
            if (resultado.Contains("##IM##") && usuario.Estabelecimento.IM != null)
            {
                resultado = resultado.Replace("##IM##", usuario.Estabelecimento.IM);
            }
            else
            {
                resultado = resultado.Replace("##IM##", "");
            }

            if (resultado.Contains("##IE##") && usuario.Estabelecimento.IE != null)
            {
                resultado = resultado.Replace("##IE##", usuario.Estabelecimento.IE);
            }
            else
            {
                resultado = resultado.Replace("##IE##", "");
            }

            

            return resultado;
        }


    }
}
