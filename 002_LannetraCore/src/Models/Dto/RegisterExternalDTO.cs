/*
 * Registration through an external login provider. It carries the user name, the provider name and
 * the provider's access token, with the same device fields and optional BusinessId as RegisterDTO.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
    public class RegisterExternalDTO
    {
        public string UserName { get; set; }
        public string Provider { get; set; }
        public string ExternalAccessToken { get; set; }
        public string Device { get; set; }
        public string AppVersion { get; set; }
        public string Idiom { get; set; }
        public string OSVersion { get; set; }
        public string DeviceModel { get; set; }
        public int? BusinessId { get; set; }
    }
}
