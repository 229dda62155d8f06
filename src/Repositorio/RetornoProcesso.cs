/*
 * Holds two WooCommerceNET v3 batch objects, one for products and one for variations, so both
 * travel together.
 */
using WooCommerceNET.Base;
using WooCommerceNET.WooCommerce.v3;

namespace WooSync.Repositorio
{
    public class RetornoProcesso
    {
        public BatchObject<Product> Produtos { get; set; }
        public BatchObject<Variation> Variacoes { get; set; }
    }
}
