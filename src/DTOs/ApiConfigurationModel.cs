/*
 * LinqToDB's Column attribute maps each property to its snake_case column, so the SELECT * queries
 * in ConfigurationController fill this model by column name.
 */
using LinqToDB.Mapping;

namespace Nop.Plugin.Integrations.Api.DTOs
{
    /// <summary>
    /// One API client: a row of qbc_api_configuration.
    /// </summary>
    public class ApiConfigurationModel
    {
        [Column("id")]
        public int Id { get; set; }

        [Column("client_name")]
        public string ClientName { get; set; }

        [Column("client_id")]
        public string ClientId { get; set; }

        [Column("client_secret")]
        public string ClientSecret { get; set; }

        [Column("callback_url")]
        public string CallbackUrl { get; set; }

        /// <summary>
        /// Nullable, so a form that leaves this field out binds null and the row stores NULL.
        /// </summary>
        [Column("access_token_life_time")]
        public int? AccessTokenLifeTime { get; set; }

        [Column("refresh_token_life_time")]
        public int? RefreshTokenLifeTime { get; set; }

        [Column("is_active")]
        public bool? IsActive { get; set; }
    }
}
