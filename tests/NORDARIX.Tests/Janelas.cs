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
        public static void Responder(params Func<bool>[] passos)
        {
            Timer timer = new Timer { Interval = 100 };
            // A window that no step expects (an error message, say) would hold the test for ever:
            // after 20 s every open window is closed, so that the test ends and fails.
            Timer vigia = new Timer { Interval = 20000 };
            int atual = 0;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                if (passos[atual]())
                    atual++;
                if (atual < passos.Length)
                    timer.Start();
                else
                    vigia.Stop();
            };
            vigia.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    form.Close();
            };
            timer.Start();
            vigia.Start();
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
