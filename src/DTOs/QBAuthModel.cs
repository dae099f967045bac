namespace Nop.Plugin.Integrations.Api.DTOs
{
    /// <summary>
    /// The content of App_Data/QBAuthKeys.json: whether the API is switched on.
    /// </summary>
    public class QBAuthModel
    {
        public bool IsActive { get; set; }
    }
}
