namespace WooSync.Classes
{
    /// <summary>
    /// How incoming orders are saved (EMPRESA.TIPO_PEDIDOS).
    /// </summary>
    public enum ETipoSalvarPedidos
    {
        JSON
    }
}
