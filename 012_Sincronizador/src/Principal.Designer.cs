namespace Sincronizador
{
    partial class Principal
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctxmenuTorritecSincronizador = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.pararToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnIniciar = new System.Windows.Forms.ToolStripButton();
            this.btnParar = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnImportarManual = new System.Windows.Forms.ToolStripButton();
            this.btnExportarManual = new System.Windows.Forms.ToolStripButton();
            this.btnXML = new System.Windows.Forms.ToolStripButton();
            this.btnConfiguracoes = new System.Windows.Forms.ToolStripButton();
            this.btnLog = new System.Windows.Forms.ToolStripButton();
            this.btnAtualizar = new System.Windows.Forms.ToolStripButton();
            this.btnRabbit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnStatusAtivo = new System.Windows.Forms.ToolStripButton();
            this.btnStatusInativo = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lstConsole = new System.Windows.Forms.ListBox();
            this.label14 = new System.Windows.Forms.Label();
            this.ctxmenuTorritecSincronizador.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctxmenuTorritecSincronizador
            // 
            this.ctxmenuTorritecSincronizador.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.maximizarToolStripMenuItem,
            this.toolStripMenuItem1,
            this.pararToolStripMenuItem,
            this.sairToolStripMenuItem});
            this.ctxmenuTorritecSincronizador.Name = "ctxmenuTorritecSincronizador";
            // 
            // maximizarToolStripMenuItem
            // 
            this.maximizarToolStripMenuItem.Name = "maximizarToolStripMenuItem";
            this.maximizarToolStripMenuItem.Text = "Maximizar";
            this.maximizarToolStripMenuItem.Click += new System.EventHandler(this.maximizarToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // pararToolStripMenuItem
            // 
            this.pararToolStripMenuItem.Name = "pararToolStripMenuItem";
            this.pararToolStripMenuItem.Text = "Parar";
            this.pararToolStripMenuItem.Click += new System.EventHandler(this.pararToolStripMenuItem_Click);
            // 
            // sairToolStripMenuItem
            // 
            this.sairToolStripMenuItem.Name = "sairToolStripMenuItem";
            this.sairToolStripMenuItem.Text = "Sair";
            this.sairToolStripMenuItem.Click += new System.EventHandler(this.sairToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnIniciar,
            this.btnParar,
            this.toolStripSeparator1,
            this.btnImportarManual,
            this.btnExportarManual,
            this.btnXML,
            this.btnConfiguracoes,
            this.btnLog,
            this.btnAtualizar,
            this.btnRabbit,
            this.toolStripSeparator2,
            this.btnStatusAtivo,
            this.btnStatusInativo});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.toolStrip1.Size = new System.Drawing.Size(984, 33);
            this.toolStrip1.TabIndex = 0;
            // 
            // btnIniciar
            // 
            this.btnIniciar.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnIniciar.Name = "btnIniciar";
            this.btnIniciar.Text = "Iniciar";
            this.btnIniciar.Click += new System.EventHandler(this.btnIniciar_Click);
            // 
            // btnParar
            // 
            this.btnParar.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnParar.Enabled = false;
            this.btnParar.Name = "btnParar";
            this.btnParar.Text = "Parar";
            this.btnParar.Click += new System.EventHandler(this.btnParar_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // btnImportarManual
            // 
            this.btnImportarManual.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnImportarManual.Name = "btnImportarManual";
            this.btnImportarManual.Text = "Importar";
            this.btnImportarManual.Click += new System.EventHandler(this.menuItemImportar_Click);
            // 
            // btnExportarManual
            // 
            this.btnExportarManual.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnExportarManual.Name = "btnExportarManual";
            this.btnExportarManual.Text = "Exportar";
            this.btnExportarManual.Click += new System.EventHandler(this.menuItemExportar_Click);
            // 
            // btnXML
            // 
            this.btnXML.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnXML.Name = "btnXML";
            this.btnXML.Text = "XML";
            this.btnXML.Click += new System.EventHandler(this.btnXML_Click);
            // 
            // btnConfiguracoes
            // 
            this.btnConfiguracoes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnConfiguracoes.Name = "btnConfiguracoes";
            this.btnConfiguracoes.Text = "Configurações";
            this.btnConfiguracoes.Click += new System.EventHandler(this.menuItemConfiguracoes_Click);
            // 
            // btnLog
            // 
            this.btnLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnLog.Name = "btnLog";
            this.btnLog.Text = "Logs";
            this.btnLog.Click += new System.EventHandler(this.menuItemLogs_Click);
            // 
            // btnAtualizar
            // 
            this.btnAtualizar.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnAtualizar.Name = "btnAtualizar";
            this.btnAtualizar.Text = "Atualizar";
            this.btnAtualizar.Click += new System.EventHandler(this.menuItemAtualizarSincronizador_Click);
            // 
            // btnRabbit
            // 
            this.btnRabbit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnRabbit.Name = "btnRabbit";
            this.btnRabbit.Text = "Rabbit";
            this.btnRabbit.Click += new System.EventHandler(this.menuItemRabbit_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // btnStatusAtivo
            // 
            this.btnStatusAtivo.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnStatusAtivo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnStatusAtivo.ForeColor = System.Drawing.Color.Green;
            this.btnStatusAtivo.Name = "btnStatusAtivo";
            this.btnStatusAtivo.Text = "Online";
            this.btnStatusAtivo.Visible = false;
            // 
            // btnStatusInativo
            // 
            this.btnStatusInativo.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnStatusInativo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnStatusInativo.ForeColor = System.Drawing.Color.Red;
            this.btnStatusInativo.Name = "btnStatusInativo";
            this.btnStatusInativo.Text = "Offline";
            this.btnStatusInativo.ToolTipText = "Clique para conectar novamente";
            this.btnStatusInativo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureOffLine_MouseClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lstConsole);
            this.panel1.Controls.Add(this.label14);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 33);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(8);
            this.panel1.Size = new System.Drawing.Size(984, 528);
            this.panel1.TabIndex = 1;
            // 
            // lstConsole
            // 
            this.lstConsole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstConsole.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstConsole.FormattingEnabled = true;
            this.lstConsole.HorizontalScrollbar = true;
            this.lstConsole.IntegralHeight = false;
            this.lstConsole.ItemHeight = 15;
            this.lstConsole.Location = new System.Drawing.Point(8, 31);
            this.lstConsole.Name = "lstConsole";
            this.lstConsole.Size = new System.Drawing.Size(968, 489);
            this.lstConsole.TabIndex = 1;
            this.lstConsole.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstConsole_MouseDoubleClick);
            // 
            // label14
            // 
            this.label14.Dock = System.Windows.Forms.DockStyle.Top;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(8, 8);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(968, 23);
            this.label14.TabIndex = 0;
            this.label14.Text = "Console";
            // 
            // Principal
            // 
            this.BackColor = System.Drawing.Color.Snow;
            this.ClientSize = new System.Drawing.Size(984, 561);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "Principal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sincronizador";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Principal_FormClosing);
            this.Load += new System.EventHandler(this.Principal_Load);
            this.Resize += new System.EventHandler(this.Principal_Resize);
            this.ctxmenuTorritecSincronizador.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
