// Stand-in for Plugin.FacebookClient: the Facebook login is played by the Device program or a test, which sets the
// account the user picks (FacebookClientManager.Account); with none set the login is cancelled.
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.FacebookClient
{
    public enum FacebookPermissionType
    {
        Read,
        Publish
    }

    public enum FacebookActionStatus
    {
        Error,
        Canceled,
        Unauthorized,
        Completed
    }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, T data)
        {
            Status = status;
            Data = data;
        }

        public FacebookActionStatus Status { get; }
        public T Data { get; }
    }

    /// <summary>A Facebook account: its id, email, name and the access token a login gives.</summary>
    public class FacebookAccount
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
    }

    public interface IFacebookClient
    {
        string ActiveToken { get; }
        void Logout();
        Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
    }

    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new FacebookClientManager();
    }

    public class FacebookClientManager : IFacebookClient
    {
        FacebookAccount _loggedIn;

        /// <summary>The account the user picks in the Facebook login; null: the user cancels.</summary>
        public static FacebookAccount Account { get; set; }

        /// <summary>Android hands over its activity and its activity results; nothing here waits on them.</summary>
        public static void Initialize(object activity) { }

        public static void OnActivityResult(int requestCode, object resultCode, object data) { }

        public string ActiveToken => _loggedIn?.Token;

        public void Logout() => _loggedIn = null;

        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            _loggedIn = Account;
            return Task.FromResult(new FacebookResponse<bool>(_loggedIn == null ? FacebookActionStatus.Canceled : FacebookActionStatus.Completed, _loggedIn != null));
        }

        /// <summary>The logged-in account as JSON with the asked fields among id, email and name.</summary>
        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            if (_loggedIn == null)
                return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Unauthorized, null));
            string value(string field) => field == "id" ? _loggedIn.Id : field == "email" ? _loggedIn.Email : field == "name" ? _loggedIn.Name : null;
            string quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            var json = "{" + string.Join(",", fields.Where(f => value(f) != null).Select(f => quote(f) + ":" + quote(value(f)))) + "}";
            return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Completed, json));
        }
    }
}
