using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Lannetra.Core.Services.Permission
{
    /// <summary>
    /// Service permissions
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Demande une permission
        /// </summary>
        /// <typeparam name="TPermission">Type de permission (ex: Camera, Location ...)</typeparam>
        /// <param name="usePermissionExplanation">Pourquoi l'utilisation de l'application nécessite une demande de permission </param>
        /// <returns>Permission status after ask</returns>
        Task<PermissionStatus> CheckAndRequestAsync<TPermission>(string usePermissionExplanation = null)
            where TPermission : BasePermission, new();
    }
}
