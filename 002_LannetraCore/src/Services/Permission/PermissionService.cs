using System.Threading.Tasks;

using Acr.UserDialogs;

using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Lannetra.Core.Services.Permission
{
    /// <summary>
    /// Service permissions
    /// </summary>
    public class PermissionService : IPermissionService
    {
        /// <summary>
        /// Vérifie la permission, explique si besoin pourquoi elle est demandée, puis la demande
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestAsync<TPermission>(string usePermissionExplanation = null)
            where TPermission : BasePermission, new()
        {
            PermissionStatus status = await CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted)
                return status;

            if (!string.IsNullOrEmpty(usePermissionExplanation) && ShouldShowRationale<TPermission>())
                UserDialogs.Instance.Alert(usePermissionExplanation);

            return await RequestAsync<TPermission>();
        }
    }
}
