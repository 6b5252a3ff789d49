/*
 * Lets the user reorder a list of ActivityParams and keeps each item's Order equal to its
 * position, then saves the new order to the local database. The list comes either from an
 * ActivityService passed as navigation data or directly as the collection itself. After each
 * OrderChanged event the collection is rebuilt and re-subscribed, and when a service is present it
 * is handed back to that service.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Modules.Activity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lannetra.Core.ViewModels.Modules.FreeSession
{
    public class FreeSessionOrderableParamsViewModel : Base.BaseViewModel
    {
        private ObservableListCollection<ActivityParams> _freeSessionParams;
        public ObservableListCollection<ActivityParams> FreeSessionParams
        {
            get => _freeSessionParams;
            set
            {
                _freeSessionParams = value;
                OnPropertyChanged(nameof(FreeSessionParams));
            }
        }

        bool _isOrderable = false;

        public bool IsOrderable
        {
            get => _isOrderable;
            set
            {
                _isOrderable = value;
                OnPropertyChanged(nameof(IsOrderable));
            }
        }


        #region Initialiation

        /// <summary>
        /// navigationData is the ActivityService whose parameter list is being reordered, or the
        /// free session's own parameter list.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            activityService = navigationData as ActivityService;
            // When the navigation data is not an ActivityService, it is cast to the collection
            // type directly, and that cast throws for any other type.
            FreeSessionParams = activityService?.ActivityParams ?? (ObservableListCollection<ActivityParams>)navigationData;
            FreeSessionParams.OrderChanged += FreeSessionParams_OrderChanged;
            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region Work 

        private ActivityService activityService;

        private void FreeSessionParams_OrderChanged(object sender, EventArgs e)
        {
            // Select assigns Order from the current index as it enumerates, and ToList forces that
            // to run for every item. Moving the third item to the top gives it Order 0 and shifts
            // the two before it to 1 and 2.
            var orderedParams = FreeSessionParams.Select((x, i) => { x.Order = i; return x; }).ToList();

            // to reset the observablelistcollection
            FreeSessionParams = new ObservableListCollection<ActivityParams>(orderedParams);
            // The handler is attached per collection instance, so the rebuilt collection needs it
            // again.
            FreeSessionParams.OrderChanged += FreeSessionParams_OrderChanged;

            // The shared service then holds the rebuilt collection, which gets the OrderChanged
            // handler too, so a later move is numbered and saved as well.
            if (activityService != null)
                activityService.ActivityParams = FreeSessionParams;

            // The save runs on a background task that is not awaited, so the handler returns
            // before the database write finishes.
            Task.Run(async () =>
            {
                LocalDatabase localDataBase = await LocalDatabase.Instance;
                // ToList passes the database a list copy taken from the current collection.
                localDataBase.SaveActivityParamsOrder(FreeSessionParams.ToList());


            });
        }


        #endregion
    }
}
