// Stand-in for the maker's Galsatec configuration-service client settings (outside code that can't be had).
namespace Galsatec.DataRepository.Domain.Services.Entities.Config
{
    /// <summary>Where the configuration service is; the parking lot stand-ins take their base address from Url.</summary>
    public class ConfigClientSettings
    {
        public string Url { get; set; }
    }
}
