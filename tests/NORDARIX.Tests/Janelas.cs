using System;
using System.Linq;
using System.Windows.Forms;

namespace NORDARIX.Tests
{
    /// <summary>
    /// Answers the windows of a visible operation as a user would: each step runs in turn, on the
    /// thread of the operation's window, every 100 ms until it returns true.
    /// </summary>
    public static class Janelas
    {
        public static Timer Responder(params Func<bool>[] passos)
        {
            Timer timer = new Timer { Interval = 100 };
            int atual = 0;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                if (passos[atual]())
                    atual++;
                if (atual < passos.Length)
                    timer.Start();
            };
            timer.Start();
            return timer;
        }

        public static T Aberta<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        public static T Controle<T>(Form form, string nome) where T : Control
        {
            return (T)form.Controls.Find(nome, true)[0];
        }

        /// <summary>
        /// Clicks the operation window's Fechar once the operation has ended; text gets its
        /// progress text.
        /// </summary>
        public static bool FecharAoTerminar(Action<string> texto)
        {
            Form janela = Aberta<Forrm.FormComunicador>();
            if (janela == null || !Controle<Button>(janela, "btnFechar").Enabled)
                return false;
            texto(Controle<Label>(janela, "lblProgresso").Text);
            Controle<Button>(janela, "btnFechar").PerformClick();
            return true;
        }
    }
}
