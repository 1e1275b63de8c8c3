/*
 * Forwards text, title, buttons and icon unchanged to MessageBox.Show and returns the button the
 * user pressed.
 */
using System.Windows.Forms;

namespace NORDARIX.Forrm
{
    /// <summary>
    /// Caixa de mensagem do comunicador.
    /// </summary>
    internal static class MessageBoxPRV
    {
        public static DialogResult Show(string texto, string titulo, MessageBoxButtons botoes, MessageBoxIcon icone)
        {
            return MessageBox.Show(texto, titulo, botoes, icone);
        }
    }
}
