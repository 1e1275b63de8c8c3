/*
 * Log message kinds; members take the implicit values 0 to 5 in declaration order.
 */
namespace NORDARIX.LogEventos
{
    public enum TipoMensagem
    {
        None,
        Info,
        Alerta,
        Erro,
        Excecao,
        Espaco
    }
}
