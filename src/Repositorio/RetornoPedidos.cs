/*
 * Holds an order run's count of orders, success flag and message.
 */
namespace WooSync.Repositorio
{
    public class RetornoPedidos
    {
        public int QtdPedidos { get; set; }
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
    }
}
