namespace Sincronizador.Views
{
    partial class FormConfiguracao
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTitulo = new System.Windows.Forms.Label();
            this.lblEmpresaHASH = new System.Windows.Forms.Label();
            this.txtEmpresaHASH = new System.Windows.Forms.TextBox();
            this.lblEstabelecimentoHASH = new System.Windows.Forms.Label();
            this.txtEstabelecimentoHASH = new System.Windows.Forms.TextBox();
            this.lblAPIHASH = new System.Windows.Forms.Label();
            this.txtAPIHASH = new System.Windows.Forms.TextBox();
            this.lblUsuario = new System.Windows.Forms.Label();
            this.txtUsuario = new System.Windows.Forms.TextBox();
            this.lblSenha = new System.Windows.Forms.Label();
            this.txtSenha = new System.Windows.Forms.TextBox();
            this.btnSalvar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitulo
            // 
            this.lblTitulo.AutoSize = true;
            this.lblTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitulo.Location = new System.Drawing.Point(12, 9);
            this.lblTitulo.Name = "lblTitulo";
            this.lblTitulo.Text = "Configuração inicial do sincronizador";
            // 
            // lblEmpresaHASH
            // 
            this.lblEmpresaHASH.AutoSize = true;
            this.lblEmpresaHASH.Location = new System.Drawing.Point(15, 50);
            this.lblEmpresaHASH.Name = "lblEmpresaHASH";
            this.lblEmpresaHASH.Text = "Empresa (hash)";
            // 
            // txtEmpresaHASH
            // 
            this.txtEmpresaHASH.Location = new System.Drawing.Point(15, 66);
            this.txtEmpresaHASH.Name = "txtEmpresaHASH";
            this.txtEmpresaHASH.Size = new System.Drawing.Size(450, 20);
            this.txtEmpresaHASH.TabIndex = 0;
            // 
            // lblEstabelecimentoHASH
            // 
            this.lblEstabelecimentoHASH.AutoSize = true;
            this.lblEstabelecimentoHASH.Location = new System.Drawing.Point(15, 95);
            this.lblEstabelecimentoHASH.Name = "lblEstabelecimentoHASH";
            this.lblEstabelecimentoHASH.Text = "Estabelecimento (hash)";
            // 
            // txtEstabelecimentoHASH
            // 
            this.txtEstabelecimentoHASH.Location = new System.Drawing.Point(15, 111);
            this.txtEstabelecimentoHASH.Name = "txtEstabelecimentoHASH";
            this.txtEstabelecimentoHASH.Size = new System.Drawing.Size(450, 20);
            this.txtEstabelecimentoHASH.TabIndex = 1;
            // 
            // lblAPIHASH
            // 
            this.lblAPIHASH.AutoSize = true;
            this.lblAPIHASH.Location = new System.Drawing.Point(15, 140);
            this.lblAPIHASH.Name = "lblAPIHASH";
            this.lblAPIHASH.Text = "Endereço da API (hash)";
            // 
            // txtAPIHASH
            // 
            this.txtAPIHASH.Location = new System.Drawing.Point(15, 156);
            this.txtAPIHASH.Name = "txtAPIHASH";
            this.txtAPIHASH.Size = new System.Drawing.Size(450, 20);
            this.txtAPIHASH.TabIndex = 2;
            // 
            // lblUsuario
            // 
            this.lblUsuario.AutoSize = true;
            this.lblUsuario.Location = new System.Drawing.Point(15, 185);
            this.lblUsuario.Name = "lblUsuario";
            this.lblUsuario.Text = "Usuário (e-mail)";
            // 
            // txtUsuario
            // 
            this.txtUsuario.Location = new System.Drawing.Point(15, 201);
            this.txtUsuario.Name = "txtUsuario";
            this.txtUsuario.Size = new System.Drawing.Size(220, 20);
            this.txtUsuario.TabIndex = 3;
            // 
            // lblSenha
            // 
            this.lblSenha.AutoSize = true;
            this.lblSenha.Location = new System.Drawing.Point(245, 185);
            this.lblSenha.Name = "lblSenha";
            this.lblSenha.Text = "Senha";
            // 
            // txtSenha
            // 
            this.txtSenha.Location = new System.Drawing.Point(245, 201);
            this.txtSenha.Name = "txtSenha";
            this.txtSenha.Size = new System.Drawing.Size(220, 20);
            this.txtSenha.TabIndex = 4;
            this.txtSenha.UseSystemPasswordChar = true;
            // 
            // btnSalvar
            // 
            this.btnSalvar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(179)))), ((int)(((byte)(148)))));
            this.btnSalvar.Location = new System.Drawing.Point(345, 240);
            this.btnSalvar.Name = "btnSalvar";
            this.btnSalvar.Size = new System.Drawing.Size(120, 35);
            this.btnSalvar.TabIndex = 5;
            this.btnSalvar.Text = "Salvar";
            this.btnSalvar.UseVisualStyleBackColor = false;
            this.btnSalvar.Click += new System.EventHandler(this.btnSalvar_Click);
            // 
            // FormConfiguracao
            // 
            this.AcceptButton = this.btnSalvar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 290);
            this.Controls.Add(this.lblTitulo);
            this.Controls.Add(this.lblEmpresaHASH);
            this.Controls.Add(this.txtEmpresaHASH);
            this.Controls.Add(this.lblEstabelecimentoHASH);
            this.Controls.Add(this.txtEstabelecimentoHASH);
            this.Controls.Add(this.lblAPIHASH);
            this.Controls.Add(this.txtAPIHASH);
            this.Controls.Add(this.lblUsuario);
            this.Controls.Add(this.txtUsuario);
            this.Controls.Add(this.lblSenha);
            this.Controls.Add(this.txtSenha);
            this.Controls.Add(this.btnSalvar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfiguracao";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuração";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitulo;
        private System.Windows.Forms.Label lblEmpresaHASH;
        private System.Windows.Forms.TextBox txtEmpresaHASH;
        private System.Windows.Forms.Label lblEstabelecimentoHASH;
        private System.Windows.Forms.TextBox txtEstabelecimentoHASH;
        private System.Windows.Forms.Label lblAPIHASH;
        private System.Windows.Forms.TextBox txtAPIHASH;
        private System.Windows.Forms.Label lblUsuario;
        private System.Windows.Forms.TextBox txtUsuario;
        private System.Windows.Forms.Label lblSenha;
        private System.Windows.Forms.TextBox txtSenha;
        private System.Windows.Forms.Button btnSalvar;
    }
}
