/*
 * Kinds of parameter value with fixed codes 0 to 3, so a stored number always maps back to the
 * same member.
 */
namespace NORDARIX.Defs
{
    enum TipoParametro
    {
        Inteiro = 0,
        Texto = 1,
        DataDiaMes = 2,
        Evento = 3
    }
}
