namespace WooSync.Classes
{
    /// <summary>
    /// Engine of the company's own database. EMPRESA.SGDB stores the value as INTEGER, so the
    /// order must not change.
    /// </summary>
    public enum BancosDeDados
    {
        FireBird,
        SQLServer,
        MySQL,
        PostgreSQL,
        ODBC
    }
}
