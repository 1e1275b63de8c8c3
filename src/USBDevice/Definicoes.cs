namespace NORDARIX.USBDevice
{
    /// <summary>
    /// Eventos de cada acao executada
    /// </summary>
    /// <param name="acaoExecutada">Enum que indica qual acao foi executada</param>
    internal delegate void OnAcaoExecutada(TipoAcaoExecutar acaoExecutada);

    /// <summary>
    /// Enum de cada acao que pode ser executada
    /// </summary>
    enum TipoAcaoExecutar
    {
        Cancelar,
        Atualizar
    }

    /// <summary>
    /// The handler sets cancelado to tell the caller whether to stop when the disk is full.
    /// </summary>
    internal delegate void DiskFullDelegate(out bool cancelado);
}
