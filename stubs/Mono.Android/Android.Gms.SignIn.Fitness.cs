// Stand-in for Google Sign-In and Google Fit of Google Play services (Android.Gms.Auth.Api.SignIn, Android.Gms.Fitness)
// and for Android's PackageManager (installed apps):
// the sign-in screen is an activity started for a result, which the program playing the phone (or a test) answers
// through GoogleSignIn.Answer; the phone's step counts are HistoryClient.StepsByDay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Gms.Common.Apis
{
    /// <summary>A failed Play services call; status 12501 is a sign-in the user cancelled.</summary>
    public class ApiException : Java.Lang.Throwable
    {
        public ApiException(int statusCode) : base("Google Play services status " + statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInOptionsExtension
    {
        IList<string> ImpliedScopes { get; }
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions(new[] { "openid", "profile" }, null);

        private GoogleSignInOptions(IList<string> scopes, string serverClientId)
        {
            Scopes = scopes;
            ServerClientId = serverClientId;
        }

        public IList<string> Scopes { get; }

        /// <summary>Set by RequestIdToken: the account then carries an id token for that server.</summary>
        public string ServerClientId { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly List<string> _scopes;
            private string _serverClientId;

            public Builder(GoogleSignInOptions options)
            {
                _scopes = options.Scopes.ToList();
                _serverClientId = options.ServerClientId;
            }

            public Builder RequestEmail()
            {
                _scopes.Add("email");
                return this;
            }

            public Builder RequestIdToken(string serverClientId)
            {
                _serverClientId = serverClientId;
                return this;
            }

            public GoogleSignInOptions Build() => new GoogleSignInOptions(_scopes.Distinct().ToList(), _serverClientId);
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string email, string displayName, IEnumerable<string> scopes, string serverClientId)
        {
            Email = email;
            DisplayName = displayName;
            GrantedScopes = new HashSet<string>(scopes);
            // Id here is eight digits, one per leading byte of the SHA-256 of the lowercased
            // email, so one address always gives one Id; Play services gives the account's own
            // Google id.
            using (var sha = SHA256.Create())
                Id = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant())).Take(8).Select(b => (b % 10).ToString()));
            // The id token is a plain string naming Id and the server, not the signed JWT that
            // Play services returns.
            if (serverClientId != null)
                IdToken = $"google-id-token.{Id}.{serverClientId}";
        }

        public string Id { get; }
        public string IdToken { get; internal set; }
        public string Email { get; }
        public string DisplayName { get; }
        /// <summary>
        /// Both names are cut from DisplayName at its first space, where Play services reads them
        /// from the profile: "A B C" gives A and "B C".
        /// </summary>
        public string GivenName => DisplayName?.Split(' ').First();
        public string FamilyName => DisplayName != null && DisplayName.Contains(" ") ? DisplayName.Substring(DisplayName.IndexOf(' ') + 1) : null;
        /// <summary>
        /// Always null here, as if no account had a photo.
        /// </summary>
        public Android.Net.Uri PhotoUrl => null;
        public HashSet<string> GrantedScopes { get; }
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        private readonly GoogleSignInOptions _options;

        internal GoogleSignInClient(GoogleSignInOptions options)
        {
            _options = options;
        }

        /// <summary>Opens Google's sign-in screen (an activity for a result).</summary>
        public Intent SignInIntent => GoogleSignIn.RequestIntent(null, _options.Scopes, _options.ServerClientId);

        public Task SignOutAsync()
        {
            GoogleSignIn.LastSignedIn = null;
            return Task.CompletedTask;
        }
    }

    public static class GoogleSignIn
    {
        private const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        /// <summary>The Google account signed in to the app on this phone, with the scopes it granted.</summary>
        public static GoogleSignInAccount LastSignedIn { get; internal set; }

        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient(options);

        public static GoogleSignInAccount GetLastSignedInAccount(Context context) => LastSignedIn;

        /// <summary>The signed-in account, or an account holding no grant, as Play services gives.</summary>
        public static GoogleSignInAccount GetAccountForExtension(Context context, IGoogleSignInOptionsExtension extension) =>
            LastSignedIn ?? new GoogleSignInAccount("<<default account>>", null, new string[0], null);

        public static bool HasPermissions(GoogleSignInAccount account, IGoogleSignInOptionsExtension extension) =>
            account != null && extension.ImpliedScopes.All(account.GrantedScopes.Contains);

        /// <summary>
        /// The account argument is ignored: the request names LastSignedIn's email, where Play
        /// services asks about the account it is given.
        /// </summary>
        public static void RequestPermissions(Activity activity, int requestCode, GoogleSignInAccount account, IGoogleSignInOptionsExtension extension) =>
            activity.StartActivityForResult(RequestIntent(LastSignedIn?.Email, DefaultSignIn.Concat(extension.ImpliedScopes), null), requestCode);

        private static IEnumerable<string> DefaultSignIn => GoogleSignInOptions.DefaultSignIn.Scopes;

        internal static Intent RequestIntent(string email, IEnumerable<string> scopes, string serverClientId) =>
            new Intent(SignInAction).PutExtra("email", email).PutExtra("scopes", string.Join(" ", scopes)).PutExtra("serverClientId", serverClientId);

        /// <summary>The account the sign-in screen gave back; throws ApiException 12501 when the user cancelled.</summary>
        public static Task<GoogleSignInAccount> GetSignedInAccountFromIntentAsync(Intent data)
        {
            var email = data?.GetStringExtra("email");
            // A returned email that differs from LastSignedIn's also gives 12501 here, not only a
            // cancelled screen.
            if (string.IsNullOrEmpty(email) || LastSignedIn?.Email != email)
                return Task.FromException<GoogleSignInAccount>(new Android.Gms.Common.Apis.ApiException(12501));
            return Task.FromResult(LastSignedIn);
        }

        /// <summary>
        /// The user's answer on the sign-in screen of <paramref name="request"/>: the chosen account, which then is the
        /// app's signed-in account with the requested grants, or null (cancelled). Gives the activity's result data.
        /// </summary>
        public static Intent Answer(Intent request, string email, string displayName)
        {
            if (email == null)
                return null;
            var account = new GoogleSignInAccount(email, displayName, request.GetStringExtra("scopes").Split(' '), request.GetStringExtra("serverClientId"));
            if (LastSignedIn?.Id == account.Id)
                account.GrantedScopes.UnionWith(LastSignedIn.GrantedScopes);
            LastSignedIn = account;
            return new Intent().PutExtra("email", email);
        }

        public static bool IsSignInRequest(Intent intent) => intent?.Action == SignInAction;
    }
}

namespace Android.Gms.Fitness.Data
{
    public class DataType : Java.Lang.Object
    {
        public static readonly DataType TypeStepCountDelta = new DataType("com.google.step_count.delta");

        private DataType(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Field : Java.Lang.Object
    {
        public static readonly Field FieldSteps = new Field();
    }

    public class Value : Java.Lang.Object
    {
        private readonly int _value;

        internal Value(int value)
        {
            _value = value;
        }

        public int AsInt() => _value;
    }

    public class DataPoint : Java.Lang.Object
    {
        private readonly int _steps;

        internal DataPoint(int steps)
        {
            _steps = steps;
        }

        public Value GetValue(Field field) => new Value(_steps);
    }

    public class DataSet : Java.Lang.Object
    {
        internal DataSet(IList<DataPoint> dataPoints)
        {
            DataPoints = dataPoints;
        }

        public IList<DataPoint> DataPoints { get; }
    }
}

namespace Android.Gms.Fitness
{
    using Android.Gms.Auth.Api.SignIn;
    using Android.Gms.Fitness.Data;
    using Android.Gms.Fitness.Request;
    using Android.Gms.Fitness.Result;

    public class FitnessOptions : Java.Lang.Object, IGoogleSignInOptionsExtension
    {
        public const int AccessRead = 0;

        private FitnessOptions(IList<string> scopes)
        {
            ImpliedScopes = scopes;
        }

        public IList<string> ImpliedScopes { get; }

        public static Builder InvokeBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly List<string> _scopes = new List<string>();

            /// <summary>
            /// The data type is ignored, so every type asks for the fitness.activity scope, and any
            /// access other than AccessRead asks for write; Play services picks the scope from the
            /// type's category.
            /// </summary>
            public Builder AddDataType(DataType dataType, int access)
            {
                _scopes.Add("https://www.googleapis.com/auth/fitness.activity." + (access == AccessRead ? "read" : "write"));
                return this;
            }

            public FitnessOptions Build() => new FitnessOptions(_scopes.Distinct().ToList());
        }
    }

    public static class FitnessClass
    {
        public static HistoryClient GetHistoryClient(Context context, GoogleSignInAccount account) => new HistoryClient(account);
    }

    public class HistoryClient : Java.Lang.Object
    {
        private readonly GoogleSignInAccount _account;

        internal HistoryClient(GoogleSignInAccount account)
        {
            _account = account;
        }

        /// <summary>Steps the phone counted per day (local date), set by the program playing the phone.</summary>
        public static Dictionary<DateTime, int> StepsByDay { get; } = new Dictionary<DateTime, int>();

        /// <summary>One data point per counted day of the range; fails as Play services does without the read grant (status 4).</summary>
        public Task<DataReadResponse> ReadDataAsync(DataReadRequest request)
        {
            if (_account == null || !_account.GrantedScopes.Any(s => s.StartsWith("https://www.googleapis.com/auth/fitness.activity")))
                return Task.FromException<DataReadResponse>(new Android.Gms.Common.Apis.ApiException(4));
            var points = StepsByDay.Where(d => d.Key >= request.Start && d.Key < request.End).Select(d => new DataPoint(d.Value)).ToList();
            return Task.FromResult(new DataReadResponse(new DataSet(points)));
        }
    }
}

namespace Android.Gms.Fitness.Request
{
    using Android.Gms.Fitness.Data;
    using Java.Util.Concurrent;

    public class DataReadRequest : Java.Lang.Object
    {
        internal DateTime Start, End;

        public class Builder : Java.Lang.Object
        {
            private readonly DataReadRequest _request = new DataReadRequest();

            /// <summary>
            /// The data type is ignored; ReadDataAsync reads StepsByDay whatever was asked.
            /// </summary>
            public Builder Read(DataType dataType) => this;

            public Builder SetTimeRange(long startTime, long endTime, TimeUnit timeUnit)
            {
                _request.Start = DateTimeOffset.FromUnixTimeMilliseconds(timeUnit.ToMillis(startTime)).LocalDateTime;
                _request.End = DateTimeOffset.FromUnixTimeMilliseconds(timeUnit.ToMillis(endTime)).LocalDateTime;
                return this;
            }

            public DataReadRequest Build() => _request;
        }
    }
}

namespace Android.Gms.Fitness.Result
{
    using Android.Gms.Fitness.Data;

    public class DataReadResponse : Java.Lang.Object
    {
        private readonly DataSet _dataSet;

        internal DataReadResponse(DataSet dataSet)
        {
            _dataSet = dataSet;
        }

        public DataSet GetDataSet(DataType dataType) => _dataSet;
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        public static readonly TimeUnit Milliseconds = new TimeUnit(1);
        public static readonly TimeUnit Seconds = new TimeUnit(1000);

        private readonly long _millis;

        private TimeUnit(long millis)
        {
            _millis = millis;
        }

        /// <summary>
        /// Only two units exist here, and the product can overflow, where Java's TimeUnit.toMillis
        /// saturates at Long.MAX_VALUE.
        /// </summary>
        public long ToMillis(long duration) => duration * _millis;
    }
}

namespace Android.Content.PM
{
    /// <summary>The apps installed on the phone (by package name), which the program playing the phone may change.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public static HashSet<string> InstalledPackages { get; } = new HashSet<string>();

        /// <summary>The intent that opens an installed app; null when the package is not installed.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            InstalledPackages.Contains(packageName) ? new Intent(Intent.ActionMain) : null;
    }
}
