/*
 * Saves a company's delivery-site publication settings, then rebuilds and uploads the site's
 * files. Salvar checks the site name and that it is unique, checks the user's permission, and then
 * either inserts through the base Novo or copies the fields onto the company's stored record and
 * saves it with the user. Afterwards, unless the configured system URL contains "8090", it builds
 * the site folder. It copies a template folder into a folder named after the site, makes icons
 * from the logo, fills placeholders in index.html and the script file, and sends the folder over
 * FTP. ValidarCaminhoDentroDe guards both paths built from model values.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Transactions;

namespace Repository.Delivery
{
    public class PublicacaoRepository : GenericRepository<Models.Delivery.Publicacao>
    {
        public PublicacaoRepository(Models.EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Returns the first publication whose EmpresaID matches, or null. Salvar's edit branch
        /// finds the record to change through this method, so it edits one publication per company.
        /// </summary>
        public Models.Delivery.Publicacao ObterPorEmpresa(int empresaId)
        {
            return base.context.Publicacao.FirstOrDefault(f => f.EmpresaID == empresaId);
        }

        /// <summary>
        /// Reports the outcome through the returned result and doesn't throw. A validation or
        /// authorization failure sets only Message. An exception before the file step sets Message
        /// from the exception text. Success becomes true once the record is saved, even if
        /// publishing the files fails afterwards.
        /// </summary>
        public Infra.Resource.GenericSimpleResult Salvar(Models.Delivery.Publicacao model, Models.Seguranca.Usuario usuario)
        {
            Infra.Resource.GenericSimpleResult retorno = new Infra.Resource.GenericSimpleResult();

            using (var trans = base.context.Database.BeginTransaction())
            {
                try
                {
                    // A null or empty name returns before anything is written.
                    if (String.IsNullOrEmpty(model.NomeSite))
                    {
                        retorno.Message = "Campo Nome do Site Obrigatório";
                        return retorno;
                    }

                    // Segmento is forced to 0 on every save, so the edit branch below stores 0
                    // whatever the caller sent.
                    model.Segmento = 0;

                    // The name must be unique across every company's publications. The record's
                    // own ID is excluded, so an edit that keeps its name passes. A new record (ID
                    // 0) clashes with any existing row of that name.
                    if (context.Publicacao.FirstOrDefault(f => f.ID != model.ID && f.NomeSite == model.NomeSite) != null)
                    {
                        retorno.Message = "Já existe site com esse nome";
                        return retorno;
                    }

                    var Autorizacao = new Repository.Seguranca.AutorizacaoRepository(context);


                    // Both branches check the same permission path before writing.
                    if (model.ID == 0)
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/Publicacao/Visualizar", ""))
                        {
                            retorno.Message = "Atenção: Você não tem autorização para esta ação";
                            return retorno;
                        }

                        Novo(model, usuario);
                    }
                    else
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/Publicacao/Visualizar", ""))
                        {
                            retorno.Message = "Atenção: Você não tem autorização para esta ação";
                            return retorno;
                        }

                        // The record to edit is found by EmpresaID, not by model.ID. If the
                        // company has no publication, entity is null and the next assignment
                        // throws; the outer catch turns that into the result message.
                        var entity = ObterPorEmpresa(model.EmpresaID);

                        entity.NomeSite = model.NomeSite;
                        entity.Nome = model.Nome;
                        entity.Logo = model.Logo;
                        entity.Descricao = model.Descricao;
                        entity.Segmento = model.Segmento;
                        entity.AgendarParaEntrega = model.AgendarParaEntrega;
                        entity.ExibirCategorias = model.ExibirCategorias;
                        entity.ExibirImagemCategoria = model.ExibirImagemCategoria;
                        entity.ExibirImagemProduto = model.ExibirImagemProduto;
                        entity.ExibirImagemProdutoAoClicar = model.ExibirImagemProdutoAoClicar;
                        entity.ClienteExigirCampoBairro = model.ClienteExigirCampoBairro;
                        entity.ClienteExigirCampoCEP = model.ClienteExigirCampoCEP;
                        entity.ClienteExigirCampoNumero = model.ClienteExigirCampoNumero;
                        entity.ClienteExigirCPFCNPJ = model.ClienteExigirCPFCNPJ;
                        entity.ClienteExigirLogin = model.ClienteExigirLogin;
                        entity.ClienteExigirTelefoneCelular = model.ClienteExigirTelefoneCelular;
                        entity.Atendimento = model.Atendimento;
                        entity.FormaPagamentoCartaoCredito = model.FormaPagamentoCartaoCredito;
                        entity.FormaPagamentoCartaoDebito = model.FormaPagamentoCartaoDebito;
                        entity.FormaPagamentoDinheiro = model.FormaPagamentoDinheiro;
                        entity.FormaPagamentoTicket = model.FormaPagamentoTicket;
                        entity.ValorMinimoParaPedido = model.ValorMinimoParaPedido;

                        // This SaveChanges overload takes the user, and the changes still need the
                        // Commit below to persist.
                        context.SaveChanges(usuario);
                    }

                    // Success is set here, before publishing. A failure in the file and FTP step
                    // below only overwrites Message.
                    retorno.Success = true;

                    // The API token written into the site's script comes from the user's company
                    // GUID, not from the publication's EmpresaID.
                    string authorizationApi = Infra.Security.Cryptography.Codificar(Infra.Resource.Util.GetHashSolvoLixEmpresa(usuario.Empresa.GUID));

                    try
                    {
                        string StringArquivo = "https://app.sistema.example/";
                        string StringUrl = "https://app.sistema.example/";

                        // Both locations start as fixed defaults. If the user's company has a
                        // control-panel row, they are replaced by that row's general settings.
                        var _ControlePainel = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);

                        if (_ControlePainel != null)
                        {
                            StringArquivo = _ControlePainel.PainelControleGeral.SistemaArquivo;
                            StringUrl = _ControlePainel.PainelControleGeral.SistemaUrl;
                        }

                        // When the system URL contains "8090", the whole file step is skipped and
                        // the method returns success without touching any site folder.
                        if (!(StringUrl.Contains("8090")))
                        {
                            StringArquivo = StringArquivo + "A38ECFE04DAA48D1836276F30FE53D14/Logos/";

                            string DefautLogoSite = "logodefault.png";

                            // A logo value of "1" means the default logo file. This changes only
                            // model, after the save, so it decides which logo file is loaded
                            // below.
                            if (model.Logo == "1")
                            {
                                model.Logo = DefautLogoSite;
                            }

                            string ArquivoPadrao = "D:\\SolvoLix\\";
                            string DirSite = ArquivoPadrao + model.NomeSite + "\\";

                            // Throws if the site folder doesn't resolve strictly inside the base
                            // folder, for example when the name contains "..". The inner catch
                            // receives that exception, so Message reports an upload error while
                            // Success stays true.
                            ValidarCaminhoDentroDe(ArquivoPadrao, DirSite);

                            //Apaga Diretorio
                            if (System.IO.Directory.Exists(DirSite))
                            {
                                // The site folder is deleted and copied again from the "padrao"
                                // template each time, so no file from an earlier publish survives.
                                System.IO.Directory.Delete(DirSite, true);
                            }

                            Infra.Resource.Diretorio.Copiar(ArquivoPadrao + "padrao\\", DirSite, true);

                            string logoBase = "C:\\LanroVia\\Logos\\";
                            string logoPath = logoBase + model.Logo;

                            // The same guard applies to the logo file name, which comes from the
                            // model.
                            ValidarCaminhoDentroDe(logoBase, logoPath);

                            string faviconPath = DirSite + "favicon.ico";

                            //Convertendo FavIcon
                            System.Drawing.Bitmap convertfavicon;
                            // The logo is loaded once and is the source for the icon file and for
                            // every resized PNG below.
                            convertfavicon = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(logoPath);

                            using (System.IO.FileStream fs = System.IO.File.OpenWrite(faviconPath))
                            {
                                Infra.Resource.Imagem.ConvertToIcon(convertfavicon, fs);
                            }

                            // Each line writes a square copy of the logo at the given pixel size
                            // under a fixed file name. Sizes 72, 144 and 192 are each written more
                            // than once under different names.
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 57, 57).Save(string.Format("{0}apple-icon-57x57.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 60, 60).Save(string.Format("{0}apple-icon-60x60.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 72, 72).Save(string.Format("{0}apple-icon-72x72.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 76, 76).Save(string.Format("{0}apple-icon-76x76.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 114, 114).Save(string.Format("{0}apple-icon-114x114.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 120, 120).Save(string.Format("{0}apple-icon-120x120.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 144, 144).Save(string.Format("{0}apple-icon-144x144.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 152, 152).Save(string.Format("{0}apple-icon-152x152.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 180, 180).Save(string.Format("{0}apple-icon-180x180.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 192, 192).Save(string.Format("{0}android-icon-192x192.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 32, 32).Save(string.Format("{0}favicon-32x32.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 96, 96).Save(string.Format("{0}favicon-96x96.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 16, 16).Save(string.Format("{0}favicon-16x16.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 144, 144).Save(string.Format("{0}ms-icon-144x144.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));


                            //SolvoLix Androind
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 36, 36).Save(string.Format("{0}android-icon-36x36.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 48, 48).Save(string.Format("{0}android-icon-48x48.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 72, 72).Save(string.Format("{0}android-icon-72x72.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 96, 96).Save(string.Format("{0}android-icon-96x96.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 144, 144).Save(string.Format("{0}android-icon-144x144.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));
                            Infra.Resource.Imagem.ResizeImage(convertfavicon, 192, 192).Save(string.Format("{0}android-icon-192x192.png", DirSite, System.Drawing.Imaging.ImageFormat.Png));

                            string indexHtmlPath = DirSite + "index.html";
                            // Placeholders in the copied template are replaced by plain text
                            // substitution, which changes every occurrence of each token.
                            string indexHtmlBody = System.IO.File.ReadAllText(indexHtmlPath);
                            indexHtmlBody = indexHtmlBody.Replace("NOME_SITE", model.NomeSite);
                            indexHtmlBody = indexHtmlBody.Replace("NOME_APP", model.Nome);
                            indexHtmlBody = indexHtmlBody.Replace("DESCRICAO_APP", model.Descricao);
                            System.IO.File.WriteAllText(indexHtmlPath, indexHtmlBody);

                            // The API URL written into the script keeps the panel file location,
                            // with the folder suffix added above, only when that location contains
                            // "8090". Otherwise a fixed address replaces it.
                            if (!StringArquivo.Contains("8090"))
                            {
                                StringArquivo = "http://site.sistema.example:8090/";
                            }

                            string indexControllerJSPath = DirSite + "\\js\\indexcontroller.js";
                            string indexControllerJSBody = System.IO.File.ReadAllText(indexControllerJSPath);
                            // The token and the URL chosen above replace their placeholders in the
                            // copied js/indexcontroller.js.
                            indexControllerJSBody = indexControllerJSBody.Replace("API_TOKEN", authorizationApi);
                            indexControllerJSBody = indexControllerJSBody.Replace("API_URL", StringArquivo);
                            System.IO.File.WriteAllText(indexControllerJSPath, indexControllerJSBody);

                            string uriFTP = "ftp://203.0.113.10";
                            string ftpPath = uriFTP + "/" + model.NomeSite + "/";

                            Infra.Resource.FTP ftp = new Infra.Resource.FTP("FTP_USUARIO", "FTP_SENHA");

                            // The remote folder named after the site is removed, recreated, and
                            // then filled from the local folder, so the remote copy matches the
                            // fresh local build.
                            ftp.RemoveDirectory(ftpPath);

                            //-- Cria diretorio
                            ftp.CreateDirectory(ftpPath);

                            //-- Enviar o arquivo para FTP
                            ftp.UploadDirectory(uriFTP, DirSite, model.NomeSite);
                        }
                    }
                    catch (Exception err)
                    {
                        // An upload failure is recorded in Message but not rethrown, so the commit
                        // below still runs.
                        retorno.Message = "Erro ao fazer upload do app: " + Infra.Resource.InnerException.Exception(err);
                    }

                    // The commit runs for both branches, whether publishing succeeded or not.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // An exception from earlier, such as a failed save, leaves Success false. The
                    // transaction is never committed, so disposing it rolls the changes back.
                    retorno.Message = Infra.Resource.InnerException.Exception(ex);
                }
                finally
                {
                    trans.Dispose();
                }
            }
            return retorno;
        }

        /// <summary>
        /// Throws unless caminho resolves to a location strictly below pastaBase. GetFullPath first
        /// resolves ".." and relative parts, and the comparison ignores case. Both sides get
        /// exactly one trailing separator, so a base of C:\A doesn't accept C:\AB. Example: base
        /// C:\A and path C:\A\x.png become "C:\A\" and "C:\A\x.png\"; the second is longer and
        /// starts with the first, so it passes. The path C:\A itself has the same length as the
        /// base and is rejected.
        /// </summary>
        private static void ValidarCaminhoDentroDe(string pastaBase, string caminho)
        {
            string separador = System.IO.Path.DirectorySeparatorChar.ToString();
            string baseCompleta = System.IO.Path.GetFullPath(pastaBase).TrimEnd('\\', '/') + separador;
            string completo = System.IO.Path.GetFullPath(caminho).TrimEnd('\\', '/') + separador;

            if (completo.Length <= baseCompleta.Length || !completo.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Caminho inválido: " + caminho);
            }
        }
    }
}
