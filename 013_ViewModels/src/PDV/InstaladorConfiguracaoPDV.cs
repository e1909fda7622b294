/*
 * Produces the text of an Inno Setup script from three inputs: a drive letter, a guid and a
 * database name. Get writes the fixed defines and sections in order and calls GetArquivos midway
 * to fill the [Files] section, all into one StringBuilder field. The guid is the AppId and names
 * the output folder, and the database backup packed into the setup is read from that same folder.
 * Use one instance per script: the builder is created in the constructor and never cleared, so a
 * second Get returns the text twice over.
 */
using System;
using System.Text;

namespace ViewModels.PDV
{
    public class InstaladorConfiguracaoPDV
    {
        /// <summary>
        /// Shared by Get and GetArquivos; both append to it, so GetArquivos must run while Get sits
        /// between the [Files] header and the next section.
        /// </summary>
        private StringBuilder texto;

        /// <summary>
        /// Only the drive letter is expected, because paths are built as disco followed by a colon,
        /// so D gives D:\PDV\...
        /// </summary>
        private string disco;
        private string guid;
        private string nomeBanco;

        public InstaladorConfiguracaoPDV(string disco, string guid, string nomeBanco)
        {
            this.disco = disco;
            this.guid = guid;
            this.nomeBanco = nomeBanco;
            this.texto = new StringBuilder();
        }

        public string Get()
        {
            // The #define lines declare preprocessor constants that later lines use as {#Name}, so
            // they must stay ahead of their first use.
            this.texto.AppendLine("#define MyAppName \"iPOS\"");
            this.texto.AppendLine("#define MyAppVersion \"1.0\"");
            this.texto.AppendLine("#define MyAppPublisher \"LanroVia Tecnologia.\"");
            this.texto.AppendLine("#define MyAppURL \"https://www.lanrovia.example/\"");
            this.texto.AppendLine("#define MyAppExeName \"TorritecPDV.exe\"");
            this.texto.AppendLine("");
            this.texto.AppendLine("[Setup]");
            // The doubled opening brace is Inno Setup's escape for a literal brace, which keeps
            // the guid from being read as a constant.
            this.texto.AppendLine("AppId={{" + this.guid + "}}");
            this.texto.AppendLine("AppName={#MyAppName}");
            this.texto.AppendLine("AppVersion={#MyAppVersion}");
            this.texto.AppendLine("AppPublisher={#MyAppPublisher}");
            this.texto.AppendLine("AppPublisherURL={#MyAppURL}");
            this.texto.AppendLine("AppSupportURL={#MyAppURL}");
            this.texto.AppendLine("AppUpdatesURL={#MyAppURL}");
            // The backslashes are doubled for C#, so the script receives "C:\LanroVia\" in quotes.
            this.texto.AppendLine("DefaultDirName=\"C:\\LanroVia\\\"");
            this.texto.AppendLine("DefaultGroupName={#MyAppName}");
            this.texto.AppendLine("OutputBaseFilename=TorritecPDV");
            this.texto.AppendLine("Compression=lzma");
            this.texto.AppendLine("SolidCompression=yes");
            // Verbatim strings keep single backslashes. With disco D and guid g, the setup is
            // written to D:\PDV\Instalacoes\g, the folder GetArquivos reads the .bak from.
            this.texto.AppendLine(String.Format(@"OutputDir={0}:\PDV\Instalacoes\{1}", this.disco, this.guid));
            this.texto.AppendLine(String.Format(@"SetupIconFile={0}:\PDV\favicon.ico", this.disco));
            // Showing the directory page lets the user change the default folder set above.
            this.texto.AppendLine("DisableDirPage=no");
            this.texto.AppendLine("");
            this.texto.AppendLine("[Languages]");
            // The compiler: prefix points to the message file shipped with the Inno Setup
            // compiler.
            this.texto.AppendLine("Name: portugues; MessagesFile: compiler:Languages\\BrazilianPortuguese.isl");
            this.texto.AppendLine("");
            this.texto.AppendLine("[Types]");
            this.texto.AppendLine("Name: normaltype; Description: Normal setup");
            this.texto.AppendLine("Name: fulltype; Description: Full setup");
            // The iscustom flag makes this the type selected when the user picks components by
            // hand.
            this.texto.AppendLine("Name: custom; Description: Custom installation; Flags: iscustom");

            this.texto.AppendLine("[Components]");
            this.texto.AppendLine("Name: normal; Description: Normal setup; Types: normaltype custom");
            this.texto.AppendLine("");
            this.texto.AppendLine("[Files]");
            // Must come right after the [Files] header, because GetArquivos appends its Source
            // lines at the builder's current end.
            this.GetArquivos();
            this.texto.AppendLine("");
            this.texto.AppendLine("[Icons]");
            this.texto.AppendLine("Name: {group}\\{#MyAppName}; Filename: {app}\\{#MyAppExeName}");
            this.texto.AppendLine("");
            this.texto.AppendLine("");
            this.texto.AppendLine("[Run]");
            // Runs InstaladorPDV.exe, copied in by GetArquivos, after setup. postinstall offers it
            // as a checkbox on the last page, skipifsilent skips it in silent installs, and nowait
            // does not block. StringChange doubles any ampersand in the name so it is not taken as
            // a menu accelerator.
            this.texto.AppendLine("Filename: {app}\\InstaladorPDV.exe; Description: {cm:LaunchProgram,{#StringChange(MyAppName, '&', '&&')}}; Flags: nowait postinstall skipifsilent");
            this.texto.AppendLine("");
            return this.texto.ToString();
        }

        private void GetArquivos()
        {
            // {app} is passed as a format argument rather than written into the format string,
            // because String.Format would read it as a malformed placeholder and throw
            // FormatException. The five archives use ignoreversion, so they overwrite existing
            // files regardless of version data; the later entries carry no flags.
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\API.zip; DestDir: {1}; DestName: API.zip; Flags: ignoreversion", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\SINCRONIZADOR.zip; DestDir: {1}; DestName: SINCRONIZADOR.zip; Flags: ignoreversion", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\PDV.zip; DestDir: {1}; DestName: PDV.zip; Flags: ignoreversion", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\CONEXAO.zip; DestDir: {1}; DestName: CONEXAO.zip; Flags: ignoreversion", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\DATABASE.zip; DestDir: {1}; DestName: DATABASE.zip; Flags: ignoreversion", this.disco, @"{app}"));
            // The remaining files come from the PDV folder and its Instalador subfolder and are
            // placed directly in the application folder under their own names.
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\NDP451-KB2858728-x86-x64-AllOS-ENU.exe; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Data.v16.2.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Data.v16.2.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Pdf.v16.2.Core.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Pdf.v16.2.Core.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Printing.v16.2.Core.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Printing.v16.2.Core.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Sparkline.v16.2.Core.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Sparkline.v16.2.Core.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Utils.v16.2.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.Utils.v16.2.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.XtraBars.v16.2.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.XtraBars.v16.2.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.XtraEditors.v16.2.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DevExpress.XtraEditors.v16.2.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DotNetZip.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\DotNetZip.xml; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\InstaladorPDV.exe; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\InstaladorPDV.exe.config; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\InstaladorPDV.pdb; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Library.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Library.pdb; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.ConnectionInfo.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.Dmf.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.Management.Sdk.Sfc.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.RegSvrEnum.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.ServiceBrokerEnum.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.Smo.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.SmoExtended.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\Microsoft.SqlServer.SqlEnum.dll; DestDir: {1}", this.disco, @"{app}"));
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalador\ACBrFramework.Net.dll; DestDir: {1}", this.disco, @"{app}"));
            // The backup comes from the same per-guid folder that Get sets as OutputDir and is
            // named after nomeBanco, for example D:\PDV\Instalacoes\g\Loja.bak. It has to exist
            // there when the script is compiled.
            this.texto.AppendLine(String.Format(@"Source: {0}:\PDV\Instalacoes\{2}\{3}.bak; DestDir: {1}", this.disco, @"{app}", this.guid, @nomeBanco));
        }
    }
}
