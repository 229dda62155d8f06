// Stand-in for the WooCommerceNET library: the v3 endpoints and objects the program uses, in the
// wire format of the WooCommerce REST API v3.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WooCommerceNET.Base;

namespace WooCommerceNET.WooCommerce.v3
{
    public class WCObject
    {
        public WCObject(RestAPI api)
        {
            Product = new WCProduct(api);
            Category = new WCItem<ProductCategory>(api, "products/categories");
            Order = new WCItem<Order>(api, "orders");
        }

        public WCProduct Product { get; }
        public WCItem<ProductCategory> Category { get; }
        public WCItem<Order> Order { get; }
    }

    public class WCItem<T>
    {
        protected readonly RestAPI api;
        protected readonly string endpoint;

        public WCItem(RestAPI api, string endpoint)
        {
            this.api = api;
            this.endpoint = endpoint;
        }

        /// <summary>
        /// One page of the list; parms carries per_page and page.
        /// </summary>
        public Task<List<T>> GetAll(Dictionary<string, string> parms = null) => api.Send<List<T>>(endpoint, HttpMethod.Get, null, parms);

        public Task<T> Add(T item) => api.Send<T>(endpoint, HttpMethod.Post, item);

        public Task<T> Update(int id, T item) => api.Send<T>(endpoint + "/" + id, HttpMethod.Put, item);

        public Task<BatchObject<T>> UpdateRange(BatchObject<T> batch) => api.Send<BatchObject<T>>(endpoint + "/batch", HttpMethod.Post, batch);

        public Task<BatchObject<T>> AddRange(BatchObject<T> batch) => UpdateRange(batch);
    }

    public class WCProduct : WCItem<Product>
    {
        public WCProduct(RestAPI api) : base(api, "products")
        {
            Variations = new WCVariation(api);
        }

        public WCVariation Variations { get; }
    }

    public class WCVariation
    {
        private readonly RestAPI api;

        public WCVariation(RestAPI api)
        {
            this.api = api;
        }

        public Task<List<Variation>> GetAll(int? productId, Dictionary<string, string> parms = null) => api.Send<List<Variation>>("products/" + productId + "/variations", HttpMethod.Get, null, parms);

        public Task<BatchObject<Variation>> UpdateRange(int productId, BatchObject<Variation> batch) => api.Send<BatchObject<Variation>>("products/" + productId + "/variations/batch", HttpMethod.Post, batch);
    }

    public class ProductBatch : BatchObject<Product>
    {
    }

    /// <summary>
    /// Only these fields are mapped, unlike the library's Product, which covers most of the API's
    /// product fields, so any other field the store sends is dropped on reading and never sent
    /// back.
    /// </summary>
    public class Product
    {
        public int? id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string sku { get; set; }
        public string description { get; set; }
        public string short_description { get; set; }
        [JsonConverter(typeof(PriceConverter))]
        public decimal? regular_price { get; set; }
        [JsonConverter(typeof(PriceConverter))]
        public decimal? sale_price { get; set; }
        public bool? on_sale { get; set; }
        public bool? manage_stock { get; set; }
        public int? stock_quantity { get; set; }
        public string stock_status { get; set; }
        public List<ProductCategoryLine> categories { get; set; }
        public List<ProductImage> images { get; set; }
    }

    public class Variation
    {
        public int? id { get; set; }
        public string sku { get; set; }
        [JsonConverter(typeof(PriceConverter))]
        public decimal? regular_price { get; set; }
        [JsonConverter(typeof(PriceConverter))]
        public decimal? sale_price { get; set; }
        public bool? on_sale { get; set; }
        /// <summary>
        /// A bool, or the text "parent" when the parent product manages the stock.
        /// </summary>
        public object manage_stock { get; set; }
        public int? stock_quantity { get; set; }
        public string stock_status { get; set; }
    }

    public class ProductCategory
    {
        public int? id { get; set; }
        public string name { get; set; }
    }

    public class ProductCategoryLine
    {
        public int? id { get; set; }
        public string name { get; set; }
    }

    public class ProductImage
    {
        public int? id { get; set; }
        public string name { get; set; }
        public string src { get; set; }
    }

    /// <summary>
    /// Keeps every field the store sent, so it serializes back whole.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Only the id is a typed property here, unlike the library's Order, which maps the order's
        /// documented fields to typed properties of their own.
        /// </summary>
        public int? id { get; set; }
        [JsonExtensionData]
        public IDictionary<string, JToken> fields { get; set; }
    }
}
