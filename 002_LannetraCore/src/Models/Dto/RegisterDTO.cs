/*
 * Email registration request with a password and its confirmation plus device and app details.
 * BusinessId is nullable, so the request may name no business.
 */
namespace Lannetra.Core.Models.Dto
{
    public class RegisterDTO
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Device { get; set; }
        public string AppVersion { get; set; }
        public string Idiom { get; set; }
        public string OSVersion { get; set; }
        public string DeviceModel { get; set; }
        public int? BusinessId { get; set; }
    }
}
