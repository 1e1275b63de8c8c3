/*
 * Fingerprint management screen shown modally in place of a host control. ExecuteForm stores the
 * IGerenciamentoBiometrico and the host, and makes the form borderless and the host's size; the
 * Shown handler then moves it onto the host's screen position. Each button asks for a .bcm file
 * and, only if the dialog returns OK, hands the path to the matching gerenciamento call. Backup
 * uses the save dialog, while restore and test file use the open dialog. Fechar and Esc close the
 * screen with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NORDARIX.GB;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Fingerprint screen, shown modally over its host: backup, restore and test file of a .bcm
    /// file chosen by the user, each through IGerenciamentoBiometrico, whose own texts show the
    /// result.
    /// </summary>
    internal class FGerenciamentoBiometrico : Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox grpOperacoes;
        private Button btnBackup;
        private Button btnRestore;
        private Button btnArquivoTeste;
        private Button btnFechar;
        private Label lblInformacao;
        private SaveFileDialog dlgSalvar;
        private OpenFileDialog dlgAbrir;
        /// <summary>
        /// Set only by ExecuteForm, and the buttons call it unchecked, so the screen must be shown
        /// through ExecuteForm.
        /// </summary>
        private IGerenciamentoBiometrico gerenciamento;
        private Control parentControl;

        public FGerenciamentoBiometrico()
        {
            InitializeComponent();
        }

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
            this.grpOperacoes = new System.Windows.Forms.GroupBox();
            this.lblInformacao = new System.Windows.Forms.Label();
            this.btnBackup = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.btnArquivoTeste = new System.Windows.Forms.Button();
            this.btnFechar = new System.Windows.Forms.Button();
            this.dlgSalvar = new System.Windows.Forms.SaveFileDialog();
            this.dlgAbrir = new System.Windows.Forms.OpenFileDialog();
            this.grpOperacoes.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpOperacoes
            // 
            this.grpOperacoes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpOperacoes.Controls.Add(this.lblInformacao);
            this.grpOperacoes.Controls.Add(this.btnBackup);
            this.grpOperacoes.Controls.Add(this.btnRestore);
            this.grpOperacoes.Controls.Add(this.btnArquivoTeste);
            this.grpOperacoes.Controls.Add(this.btnFechar);
            this.grpOperacoes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grpOperacoes.Location = new System.Drawing.Point(2, 2);
            this.grpOperacoes.Name = "grpOperacoes";
            this.grpOperacoes.Size = new System.Drawing.Size(418, 187);
            this.grpOperacoes.TabIndex = 0;
            this.grpOperacoes.TabStop = false;
            this.grpOperacoes.Text = "Gerenciamento biométrico ";
            // 
            // lblInformacao
            // 
            this.lblInformacao.Location = new System.Drawing.Point(10, 19);
            this.lblInformacao.Name = "lblInformacao";
            this.lblInformacao.Size = new System.Drawing.Size(397, 30);
            this.lblInformacao.TabIndex = 0;
            this.lblInformacao.Text = "Escolha a operação e o arquivo de digitais (.bcm).";
            // 
            // btnBackup
            // 
            this.btnBackup.Location = new System.Drawing.Point(10, 60);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(397, 23);
            this.btnBackup.TabIndex = 1;
            this.btnBackup.Text = "Backup das digitais do REP";
            this.btnBackup.UseVisualStyleBackColor = true;
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.Location = new System.Drawing.Point(10, 89);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(397, 23);
            this.btnRestore.TabIndex = 2;
            this.btnRestore.Text = "Restaurar digitais no REP";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // btnArquivoTeste
            // 
            this.btnArquivoTeste.Location = new System.Drawing.Point(10, 118);
            this.btnArquivoTeste.Name = "btnArquivoTeste";
            this.btnArquivoTeste.Size = new System.Drawing.Size(397, 23);
            this.btnArquivoTeste.TabIndex = 3;
            this.btnArquivoTeste.Text = "Gerar arquivo de teste";
            this.btnArquivoTeste.UseVisualStyleBackColor = true;
            this.btnArquivoTeste.Click += new System.EventHandler(this.btnArquivoTeste_Click);
            // 
            // btnFechar
            // 
            this.btnFechar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnFechar.Location = new System.Drawing.Point(332, 158);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new System.Drawing.Size(75, 23);
            this.btnFechar.TabIndex = 4;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            // 
            // dlgSalvar
            // 
            this.dlgSalvar.DefaultExt = "bcm";
            this.dlgSalvar.Filter = "Arquivo de digitais (*.bcm)|*.bcm";
            // 
            // dlgAbrir
            // 
            this.dlgAbrir.DefaultExt = "bcm";
            this.dlgAbrir.Filter = "Arquivo de digitais (*.bcm)|*.bcm";
            // 
            // FGerenciamentoBiometrico
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnFechar;
            this.ClientSize = new System.Drawing.Size(422, 194);
            this.Controls.Add(this.grpOperacoes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FGerenciamentoBiometrico";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Gerenciamento Biométrico";
            this.Shown += new System.EventHandler(this.FGerenciamentoBiometrico_Shown);
            this.grpOperacoes.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows the screen modally, borderless and filling parentControl, as FPenDriveList does.
        /// </summary>
        public DialogResult ExecuteForm(Control parentControl, IGerenciamentoBiometrico gerenciamento)
        {
            this.gerenciamento = gerenciamento;
            this.parentControl = parentControl;
            this.Dock = DockStyle.Fill;
            this.FormBorderStyle = FormBorderStyle.None;
            // Without a host the designer size of 422 by 194 stays.
            if (parentControl != null)
            {
                this.Width = parentControl.Width;
                this.Height = parentControl.Height;
            }
            return ShowDialog();
        }

        /// <summary>
        /// Places the screen over parentControl.
        /// </summary>
        private void FGerenciamentoBiometrico_Shown(object sender, EventArgs e)
        {
            if (parentControl == null || parentControl.Parent == null)
            {
                return;
            }
            // The host's Location is relative to its parent, so the parent converts it to screen
            // coordinates; StartPosition is Manual, so this Location is kept.
            this.Location = parentControl.Parent.PointToScreen(parentControl.Location);
        }

        private void btnBackup_Click(object sender, EventArgs e)
        {
            if (dlgSalvar.ShowDialog(this) == DialogResult.OK)
            {
                // The chosen path is passed as is; the save dialog asks before overwriting an
                // existing file.
                gerenciamento.EfetuarBackupDigitais(dlgSalvar.FileName);
            }
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            int alertas;
            int quantidadeDigitais;
            if (dlgAbrir.ShowDialog(this) == DialogResult.OK)
            {
                gerenciamento.EfetuarRestoreDigitais(dlgAbrir.FileName, out alertas, out quantidadeDigitais);
            }
        }

        private void btnArquivoTeste_Click(object sender, EventArgs e)
        {
            if (dlgAbrir.ShowDialog(this) == DialogResult.OK)
            {
                gerenciamento.GerarArquivoTesteBiometrico(dlgAbrir.FileName);
            }
        }
    }
}
