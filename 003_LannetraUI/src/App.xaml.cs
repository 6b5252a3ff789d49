using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Lannetra.Core.Helpers;
using Lannetra.Core.Repositories;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.Services.Navigation;
using Lannetra.Core.ViewModels.Base;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Placeholder root page, so the app has a MainPage while OnStart is still awaiting
            // storage and network calls.
            MainPage = new ContentPage();
        }

        protected override async void OnStart()
        {
            base.OnStart();

            //Init navigation service
            INavigationService navigationService = ViewModelLocator.Resolve<INavigationService>();
            AuthRepository authRepository = new AuthRepository();

            //Read profile picture
            LocalFileStorage.Instance.LoadUserProfile();

            //Read user token
            Context.Instance.UserAccessToken = await SecureStorage.GetAsync("token");
            // The header is set before any online step, so requests on the shared client carry the
            // saved token.
            Context.Instance.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Context.Instance.UserAccessToken);

            // Only full Internet access counts as online; any other access level takes the offline
            // path.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //Skip profile load from api as we have no internet anyway
                await navigationService.InitializeAsync(this.GetType().Assembly.FullName);
                return;       //Skip data loading as we have no internet anyway
            }

            //Token loaded - confirm validit or load user informations with token
            if (!string.IsNullOrEmpty(Context.Instance.UserAccessToken))
                await Task.Run(async () =>
                {
                    await authRepository.SignInWithToken();
                });

            //Load profile informations
            if (!string.IsNullOrEmpty(Context.Instance.UserAccessToken))
                await Task.Run(async () =>
                {
                    // Saving the fetched profile here lets a later offline start restore it
                    // through LoadUserProfile.
                    Context.Instance.CurrentUser = await authRepository.GetUserInformations();
                    LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                });

            //Load all fit ranks in local database - so we won't need to look in api every time
            _ = Task.Run(async () =>
            {
                // Started without awaiting, so navigation opens while ranks are still being
                // cached.
                LocalDatabase database = await LocalDatabase.Instance;
                FitsRepository fitsRepository = new FitsRepository();

                // Ranks are fetched from the api only while the local database holds none.
                if (!await database.HasRanksLoaded())
                {
                    List<Core.Models.Dto.FitRankDTO> fitRanks = await fitsRepository.GetAllFitRanks();
                    await database.InsertAllRanks(fitRanks);
                }
            });

            await navigationService.InitializeAsync(this.GetType().Assembly.FullName);
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
