// Código gerado por json2csharp
// https://json2csharp.com/code-converters/json-to-csharp

using System;
using System.Collections.Generic;

namespace WooSync.Classes
{
    /// <summary>
    /// Root of the store's system status JSON. Each property name is the exact snake_case JSON key,
    /// so when bound by name, renaming a property makes that section come back null. A section
    /// missing from the JSON is also null, so callers must check before reading into it.
    /// </summary>
    public class WooSystemStatus
    {
        /// <summary>
        /// Inside WooSync.Classes the bare name Environment resolves to the class below, not
        /// System.Environment, even with using System in scope; code in this namespace that needs
        /// the system class must write System.Environment.
        /// </summary>
        public Environment environment { get; set; }
        public Database database { get; set; }
        /// <summary>
        /// ActivePlugin and InactivePlugin have no properties, so these lists only tell how many
        /// entries came back; the plugin details themselves are discarded.
        /// </summary>
        public List<ActivePlugin> active_plugins { get; set; }
        public List<InactivePlugin> inactive_plugins { get; set; }
        /// <summary>
        /// DropinsMuPlugins, Theme, Settings and Security are empty classes too, so these objects
        /// only show whether each section was present.
        /// </summary>
        public DropinsMuPlugins dropins_mu_plugins { get; set; }
        public Theme theme { get; set; }
        public Settings settings { get; set; }
        public Security security { get; set; }
        /// <summary>
        /// As with the plugin lists, Page and PostTypeCount carry no fields, leaving only the
        /// number of entries.
        /// </summary>
        public List<Page> pages { get; set; }
        public List<PostTypeCount> post_type_counts { get; set; }
        /// <summary>
        /// Also an empty class, so this section is kept only as a presence marker.
        /// </summary>
        public WcFacebookForWoocommerce wc_facebook_for_woocommerce { get; set; }
    }

    /// <summary>
    /// Server and WordPress details of the store. The numeric limits are Int32, so they hold at
    /// most 2147483647, in whatever unit the JSON uses; no conversion happens here.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// home_url and site_url are kept as raw strings; nothing here checks that they are valid
        /// URIs.
        /// </summary>
        public String home_url { get; set; }
        public String site_url { get; set; }
        public String version { get; set; }
        public String log_directory { get; set; }
        public Boolean log_directory_writable { get; set; }
        public String wp_version { get; set; }
        public Boolean wp_multisite { get; set; }
        public Int32 wp_memory_limit { get; set; }
        public Boolean wp_debug_mode { get; set; }
        public Boolean wp_cron { get; set; }
        public String language { get; set; }
        /// <summary>
        /// Typed as object, so any JSON shape (null, a string or an object) is accepted without a
        /// binding error; callers must inspect its runtime type before using it.
        /// </summary>
        public object external_object_cache { get; set; }
        public String server_info { get; set; }
        public String php_version { get; set; }
        public Int32 php_post_max_size { get; set; }
        public Int32 php_max_execution_time { get; set; }
        public Int32 php_max_input_vars { get; set; }
        public String curl_version { get; set; }
        public Boolean suhosin_installed { get; set; }
        public Int32 max_upload_size { get; set; }
        public String mysql_version { get; set; }
        public String mysql_version_string { get; set; }
        /// <summary>
        /// The store's timezone text as reported; no TimeZoneInfo lookup is made.
        /// </summary>
        public String default_timezone { get; set; }
        public Boolean fsockopen_or_curl_enabled { get; set; }
        public Boolean soapclient_enabled { get; set; }
        public Boolean domdocument_enabled { get; set; }
        public Boolean gzip_enabled { get; set; }
        public Boolean mbstring_enabled { get; set; }
        /// <summary>
        /// Each success flag is paired with the raw response text in the string property that
        /// follows it.
        /// </summary>
        public Boolean remote_post_successful { get; set; }
        public String remote_post_response { get; set; }
        public Boolean remote_get_successful { get; set; }
        public String remote_get_response { get; set; }
    }

    /// <summary>
    /// One WooCommerce table entry with data, index and engine, all kept as text with no numeric
    /// parsing. Every table class in this file has exactly these three string properties, so they
    /// differ only by the JSON key that holds them.
    /// </summary>
    public class Wpi5WoocommerceSessions
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceApiKeys
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceAttributeTaxonomies
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceDownloadableProductPermissions
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceOrderItems
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceOrderItemmeta
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceTaxRates
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceTaxRateLocations
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceShippingZones
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceShippingZoneLocations
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommerceShippingZoneMethods
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommercePaymentTokens
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    public class Wpi5WoocommercePaymentTokenmeta
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    /// <summary>
    /// Last of the fourteen WooCommerce table classes, from sessions to log; the Woocommerce class
    /// below has one property for each.
    /// </summary>
    public class Wpi5WoocommerceLog
    {
        public string data { get; set; }
        public string index { get; set; }
        public string engine { get; set; }
    }

    /// <summary>
    /// WooCommerce's own tables, one property per table key. The keys carry the wpi5_ table prefix,
    /// so a store reporting tables under another prefix leaves all of these null when bound by
    /// name.
    /// </summary>
    public class Woocommerce
    {
        public Wpi5WoocommerceSessions wpi5_woocommerce_sessions { get; set; }
        public Wpi5WoocommerceApiKeys wpi5_woocommerce_api_keys { get; set; }
        public Wpi5WoocommerceAttributeTaxonomies wpi5_woocommerce_attribute_taxonomies { get; set; }
        public Wpi5WoocommerceDownloadableProductPermissions wpi5_woocommerce_downloadable_product_permissions { get; set; }
        /// <summary>
        /// Tables are matched by key, not by position; adding a table means adding both a class and
        /// a property here.
        /// </summary>
        public Wpi5WoocommerceOrderItems wpi5_woocommerce_order_items { get; set; }
        public Wpi5WoocommerceOrderItemmeta wpi5_woocommerce_order_itemmeta { get; set; }
        public Wpi5WoocommerceTaxRates wpi5_woocommerce_tax_rates { get; set; }
        public Wpi5WoocommerceTaxRateLocations wpi5_woocommerce_tax_rate_locations { get; set; }
        public Wpi5WoocommerceShippingZones wpi5_woocommerce_shipping_zones { get; set; }
        public Wpi5WoocommerceShippingZoneLocations wpi5_woocommerce_shipping_zone_locations { get; set; }
        public Wpi5WoocommerceShippingZoneMethods wpi5_woocommerce_shipping_zone_methods { get; set; }
        public Wpi5WoocommercePaymentTokens wpi5_woocommerce_payment_tokens { get; set; }
        public Wpi5WoocommercePaymentTokenmeta wpi5_woocommerce_payment_tokenmeta { get; set; }
        public Wpi5WoocommerceLog wpi5_woocommerce_log { get; set; }
    }

    /// <summary>
    /// First of the table entries grouped under Other; like the WooCommerce ones it keeps data,
    /// index and engine as plain strings.
    /// </summary>
    public class Wpi5ActionschedulerActions
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5ActionschedulerClaims
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5ActionschedulerGroups
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5ActionschedulerLogs
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Commentmeta
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Comments
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Links
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    /// <summary>
    /// Entries for tables outside WooCommerce's core, such as this one, bind only if the store
    /// reports a table with this exact key; otherwise the property stays null.
    /// </summary>
    public class Wpi5MobileassistantAccounts
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5MobileassistantDevices
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5MobileassistantFailedLogin
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5MobileassistantPushSettings
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5MobileassistantSessionKeys
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5MobileassistantUsers
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Options
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Postmeta
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    /// <summary>
    /// Each table class is a separate type despite the identical shape, so a value of one cannot be
    /// assigned to a property of another without copying its three fields.
    /// </summary>
    public class Wpi5Posts
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5SbiInstagramFeedsPosts
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5SbiInstagramPosts
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5StockLog
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Termmeta
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Terms
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5TermRelationships
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5TermTaxonomy
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Usermeta
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5Users
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcAdminNotes
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcAdminNoteActions
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcCategoryLookup
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcCustomerLookup
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcDownloadLog
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcOrderCouponLookup
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    public class Wpi5WcOrderProductLookup
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    /// <summary>
    /// Last of the 33 table classes, each referenced by one property of Other.
    /// </summary>
    public class Wpi5WcOrderStats
    {
        public String data { get; set; }
        public String index { get; set; }
        public String engine { get; set; }
    }

    /// <summary>
    /// The store's database section: its tables under database_tables, WooCommerce's own under
    /// woocommerce and every other table under other.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Null when the JSON has no database_tables key; reach a table through
        /// database_tables.woocommerce or database_tables.other, checking each level for null.
        /// </summary>
        public DatabaseTables database_tables { get; set; }
    }

    /// <summary>
    /// Tables arrive as JSON objects keyed by table name, not as arrays, which is why each group is
    /// a class with one property per table.
    /// </summary>
    public class DatabaseTables
    {
        /// <summary>
        /// Null if the JSON omits this group; each table inside can also be null on its own.
        /// </summary>
        public Woocommerce woocommerce { get; set; }
        public Other other { get; set; }
    }

    /// <summary>
    /// One property per table key; any table the JSON lists that has no matching property here is
    /// dropped.
    /// </summary>
    public class Other
    {
        public Wpi5ActionschedulerActions wpi5_actionscheduler_actions { get; set; }
        public Wpi5ActionschedulerClaims wpi5_actionscheduler_claims { get; set; }
        public Wpi5ActionschedulerGroups wpi5_actionscheduler_groups { get; set; }
        public Wpi5ActionschedulerLogs wpi5_actionscheduler_logs { get; set; }
        public Wpi5Commentmeta wpi5_commentmeta { get; set; }
        public Wpi5Comments wpi5_comments { get; set; }
        public Wpi5Links wpi5_links { get; set; }
        public Wpi5MobileassistantAccounts wpi5_mobileassistant_accounts { get; set; }
        public Wpi5MobileassistantDevices wpi5_mobileassistant_devices { get; set; }
        public Wpi5MobileassistantFailedLogin wpi5_mobileassistant_failed_login { get; set; }
        public Wpi5MobileassistantPushSettings wpi5_mobileassistant_push_settings { get; set; }
        public Wpi5MobileassistantSessionKeys wpi5_mobileassistant_session_keys { get; set; }
        public Wpi5MobileassistantUsers wpi5_mobileassistant_users { get; set; }
        public Wpi5Options wpi5_options { get; set; }
        public Wpi5Postmeta wpi5_postmeta { get; set; }
        public Wpi5Posts wpi5_posts { get; set; }
        public Wpi5SbiInstagramFeedsPosts wpi5_sbi_instagram_feeds_posts { get; set; }
        public Wpi5SbiInstagramPosts wpi5_sbi_instagram_posts { get; set; }
        public Wpi5StockLog wpi5_stock_log { get; set; }
        public Wpi5Termmeta wpi5_termmeta { get; set; }
        public Wpi5Terms wpi5_terms { get; set; }
        public Wpi5TermRelationships wpi5_term_relationships { get; set; }
        public Wpi5TermTaxonomy wpi5_term_taxonomy { get; set; }
        public Wpi5Usermeta wpi5_usermeta { get; set; }
        public Wpi5Users wpi5_users { get; set; }
        public Wpi5WcAdminNotes wpi5_wc_admin_notes { get; set; }
        public Wpi5WcAdminNoteActions wpi5_wc_admin_note_actions { get; set; }
        public Wpi5WcCategoryLookup wpi5_wc_category_lookup { get; set; }
        public Wpi5WcCustomerLookup wpi5_wc_customer_lookup { get; set; }
        public Wpi5WcDownloadLog wpi5_wc_download_log { get; set; }
        public Wpi5WcOrderCouponLookup wpi5_wc_order_coupon_lookup { get; set; }
        public Wpi5WcOrderProductLookup wpi5_wc_order_product_lookup { get; set; }
        public Wpi5WcOrderStats wpi5_wc_order_stats { get; set; }
    }

    /// <summary>
    /// Has no members: entries bind as empty objects and every field in them is ignored.
    /// </summary>
    public class ActivePlugin { }

    /// <summary>
    /// Same as ActivePlugin, for the inactive plugin list.
    /// </summary>
    public class InactivePlugin { }

    public class DropinsMuPlugins { }

    /// <summary>
    /// Empty, so the theme section's contents are dropped; only its presence is kept.
    /// </summary>
    public class Theme { }

    public class Settings { }

    public class Security { }

    /// <summary>
    /// Empty, so each page entry only adds to the list's count.
    /// </summary>
    public class Page { }

    public class PostTypeCount { }

    /// <summary>
    /// Empty; the section is reduced to whether it was present.
    /// </summary>
    public class WcFacebookForWoocommerce { }
}
