/*
 * Drives the subscription screen. It works out the user's subscription status from Context's
 * current user, fetches monthly and yearly product details from the store, builds the title, price
 * text and button label for the selected period, and runs the purchase. Setting SubscriptionStatus
 * or IsMonthly reruns GenerateInterfaceText, which also refreshes SubscribeCmd's CanExecute, so
 * the button's enabled state follows every change. IsBusy blocks subscribing while products load
 * or a purchase runs. Both paths clear it and rebuild the text when they finish. After a purchase
 * the server is notified, the user is reloaded and the status is recomputed.
 */
#pragma warning disable 4014

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannetra.Core.Helpers;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Pages
{
    public class SubscriptionPageViewModel : BaseViewModel
    {

        private bool _isMonthly;
        private IInAppBilling _appBilling;
        private InAppBillingProduct _monthlySubscription;
        private InAppBillingProduct _yearlySubscription;
        private SubStatus _subscriptionStatus;
        private string _title;
        private string _premiumDescription;
        private string _button;
        private ICommand _subscribeCmd;
        public SubscriptionPageViewModel()
        {
            // The setter already runs GenerateInterfaceText. That call reaches SubscribeCmd, whose
            // getter creates the command on first access, so ChangeCanExecute works even at this
            // early point.
            IsMonthly = true;

            _appBilling = CrossInAppBilling.Current;

            // Stays true until RetrieveSubscriptions' finally block clears it, so CanSubscribe
            // returns false and the button stays disabled while products load.
            IsBusy = true;
            (SubscribeCmd as Command).ChangeCanExecute();
            // Runs on a worker thread. Its results are written back through
            // BeginInvokeOnMainThread.
            Task.Run(() => RetrieveSubscriptions());
            // Set synchronously from the cached user, so the text is already correct before
            // product prices arrive.
            DefineSubscriptionStatus();

            // A yearly subscriber starts on the yearly option, which is their current plan.
            if (SubscriptionStatus == SubStatus.PremiumPlus)
            {
                IsMonthly = false;
            }
            GenerateInterfaceText();
        }

        /// <summary>
        /// Picks strings from the status and the selected period. For example, Premium with
        /// IsMonthly true gives currentSubscription and subscribedYet, and CanSubscribe is false.
        /// Switching to yearly gives switchSubscription and switchPremiumPlus and enables the
        /// button. The price text always shows the monthly price and stays empty until
        /// MonthlySubscription is set.
        /// </summary>
        private void GenerateInterfaceText()
        {
            switch (SubscriptionStatus)
            {
                // With no subscription at all, the monthly option is worded as a free trial and
                // the yearly one as a plain subscription.
                case SubStatus.None:
                    Title = IsMonthly ? Strings.subscription_freeTrialTitle : Strings.subscription_SelectSubscription;
                    PremiumDescription = MonthlySubscription != null ? MonthlySubscription.LocalizedPrice + " " + Strings.subscription_perMonthAfterTrial : string.Empty;
                    Button = IsMonthly ? Strings.subscription_beginFreeTrial : Strings.subscription_subscribeCTA;
                    break;
                // Reached when the user has subscriptions but none still active, so the wording
                // offers no trial.
                case SubStatus.CannotTrial:
                    Title = Strings.subscription_SelectSubscription;
                    PremiumDescription = MonthlySubscription != null ? MonthlySubscription.LocalizedPrice + " " + Strings.subscription_perMonth : string.Empty;
                    Button = Strings.subscription_subscribeCTA;
                    break;
                case SubStatus.Premium:
                    Title = IsMonthly ? Strings.subscription_currentSubscription : Strings.subscription_switchSubscription;
                    PremiumDescription = MonthlySubscription != null ? MonthlySubscription.LocalizedPrice + " " + Strings.subscription_perMonth : string.Empty;
                    Button = IsMonthly ? Strings.subscription_subscribedYet : Strings.subscription_switchPremiumPlus;
                    break;
                case SubStatus.PremiumPlus:
                    Title = IsMonthly ? Strings.subscription_switchSubscription : Strings.subscription_currentSubscription;
                    PremiumDescription = MonthlySubscription != null ? MonthlySubscription.LocalizedPrice + " " + Strings.subscription_perMonth : string.Empty;
                    Button = IsMonthly ? Strings.subscription_switchPremium : Strings.subscription_subscribedYet;
                    break;
            }
            (SubscribeCmd as Command).ChangeCanExecute();

        }

        /// <summary>
        /// With no subscriptions the status is None. The first subscription in list order that ends
        /// today or later gives PremiumPlus if it is SmartYearly and Premium otherwise. If every
        /// subscription has ended, the status is CannotTrial. For example, a monthly that ended
        /// yesterday plus a yearly ending next month gives PremiumPlus.
        /// </summary>
        private void DefineSubscriptionStatus()
        {
            if (Context.Instance.CurrentUser.Subscriptions == null || !Context.Instance.CurrentUser.Subscriptions.Any())
            {
                SubscriptionStatus = SubStatus.None;
            }
            else
            {
                // Only dates are compared, so a subscription ending today still counts as active.
                var stillSubscribed = Context.Instance.CurrentUser.Subscriptions.FirstOrDefault(s => s.EndsOn.Date >= DateTime.Today);
                if (stillSubscribed != null)
                {
                    if (stillSubscribed.SubscriptionType == Models.Commons.SubscriptionType.SmartYearly)
                    {
                        SubscriptionStatus = SubStatus.PremiumPlus;
                    }
                    else
                    {
                        SubscriptionStatus = SubStatus.Premium;
                    }
                }
                else
                {
                    SubscriptionStatus = SubStatus.CannotTrial;
                }
            }
        }

        private async Task RetrieveSubscriptions()
        {
            try
            {
                // The products returned are matched back to these ids below by ProductId.
                var productIds = new[] { "lannetra_premium_monthly", "lannetra_premium_yearly" };

                // When the connection fails, neither product is set, and the finally block still
                // clears the busy state.
                var connected = await _appBilling.ConnectAsync(true);
                if (connected)
                {
                    //get info
                    var productsInfoResult = await _appBilling.GetProductInfoAsync(ItemType.Subscription, productIds);

                    // Either product can come back null when the store does not return that id.
                    // The bound properties are set on the UI thread, ahead of the finally's update.
                    var monthly = productsInfoResult.FirstOrDefault(x => x.ProductId == "lannetra_premium_monthly");
                    var yearly = productsInfoResult.FirstOrDefault(x => x.ProductId == "lannetra_premium_yearly");
                    Device.BeginInvokeOnMainThread(() => { MonthlySubscription = monthly; YearlySubscription = yearly; });
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after success, failure or no connection alike. It clears busy, rebuilds the
                // text so any fetched price appears, and then disconnects billing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = false;
                    GenerateInterfaceText();

                    await _appBilling.DisconnectAsync();
                });
            }
        }

        /// <summary>
        /// Each read returns a new Command. It only sets IsMonthly, whose setter refreshes the text
        /// and the button state.
        /// </summary>
        public ICommand SwitchMonthlySubscriptionCmd
        {
            get
            {
                return new Command(() =>
                {
                    PerformSwitchSubscription(true);
                });
            }
        }

        public ICommand SwitchYearlySubscriptionCmd
        {
            get
            {
                return new Command(() =>
                {
                    PerformSwitchSubscription(false);
                });
            }
        }

        public ICommand ShowSubscriptionTermsCmd
        {
            get
            {
                return new Command(ShowSubscriptionTerms);
            }
        }

        private void ShowSubscriptionTerms()
        {
            // Opens the terms page in the system-preferred browser without awaiting it.
            Xamarin.Essentials.Browser.OpenAsync("https://www.sportapp.example/legal/conditions", Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }

        public ICommand SubscribeCmd
        {
            get
            {
                if (_subscribeCmd == null)
                {
                    // CanSubscribe is re-evaluated only when ChangeCanExecute is called.
                    // GenerateInterfaceText and PerformSubscribe both call it.
                    _subscribeCmd = new Command(() =>
                    {
                        PerformSubscribe();
                    }, CanSubscribe);
                }
                return _subscribeCmd;
            }
        }

        /// <summary>
        /// Blocks buying the plan the user already holds: PremiumPlus may only pick monthly, and
        /// Premium may only pick yearly. None and CannotTrial may pick either period, and a busy
        /// state blocks every case.
        /// </summary>
        private bool CanSubscribe()
        {
            if (IsBusy)
            {
                return false;
            }
            else
            {
                switch (SubscriptionStatus)
                {
                    case SubStatus.PremiumPlus:
                        return IsMonthly;
                    case SubStatus.Premium:
                        return !IsMonthly;
                    default:
                        return true;
                }
            }
        }

        private void PerformSwitchSubscription(bool isMonthly)
        {
            IsMonthly = isMonthly;
        }

        /// <summary>
        /// Marks busy, connects, buys the selected product, acknowledges it on Android and reports
        /// it to the server. It then shows a success alert, reloads the user and recomputes the
        /// status. Any exception shows a generic error. The finally block disconnects, clears busy
        /// and rebuilds the text.
        /// </summary>
        private async Task PerformSubscribe()
        {
            IsBusy = true;

            (SubscribeCmd as Command).ChangeCanExecute();
            try
            {
                var connected = await _appBilling.ConnectAsync(true);
                if (connected)
                {
                    // The product id comes from the details loaded by RetrieveSubscriptions for
                    // the selected period.
                    var purchase = await _appBilling.PurchaseAsync(IsMonthly ? MonthlySubscription.ProductId : YearlySubscription.ProductId, ItemType.Subscription);

                    //Check to see if purchase was successfull
                    if (purchase != null)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            //acknowledge the purchase
                            await _appBilling.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                        }
                        // SubscriptionType follows IsMonthly. PaymentPlatform is Apple on iOS and
                        // Google on any other platform.
                        var repo = new SubscriptionRepository();
                        //Inform distant server
                        await repo.MakePurchase(new Models.Dto.SubscriptionInAppDTO
                        {
                            AutoRenewing = purchase.AutoRenewing,
                            ConsumptionState = purchase.ConsumptionState,
                            IsAcknowledged = purchase.IsAcknowledged,
                            PurchaseId = purchase.Id,
                            PurchaseToken = purchase.PurchaseToken,
                            State = purchase.State,
                            Payload = purchase.Payload,
                            TransactionDate = purchase.TransactionDateUtc,
                            SubscriptionType = IsMonthly ? Models.Commons.SubscriptionType.SmartMonthly : Models.Commons.SubscriptionType.SmartYearly,
                            PaymentPlatform = Device.RuntimePlatform == "iOS" ? Models.Commons.PaymentPlatform.Apple : Models.Commons.PaymentPlatform.Google,
                            IsFmfClubMember = false
                        });

                        // The alert is shown before the user reload below completes.
                        Acr.UserDialogs.UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig { Title = Strings.checkout_success, Message = Strings.subscription_subscriptionDoneText, OkText = Strings.okText });

                        var authRepo = new AuthRepository();
                        var context = Context.Instance;
                        // The user is fetched again so that DefineSubscriptionStatus sees the new
                        // subscription. Setting the status then rebuilds the text and the button
                        // state.
                        var userDto = await authRepo.GetUserInformations();
                        context.CurrentUser = userDto;
                        DefineSubscriptionStatus();
                    }
                }

            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig { Title = Strings.error, Message = Strings.errorHasOccured, OkText = Strings.okText });
            }
            finally
            {
                // Runs after both success and failure, and also when the connection failed.
                await _appBilling.DisconnectAsync();
                IsBusy = false;
                GenerateInterfaceText();
            }

        }


        /// <summary>
        /// The setter has no equality check, so assigning the same value still rebuilds the text,
        /// refreshes the command and raises the change.
        /// </summary>
        public bool IsMonthly
        {
            get { return _isMonthly; }
            set
            {
                _isMonthly = value;
                GenerateInterfaceText();
                OnPropertyChanged(nameof(IsMonthly));
            }
        }

        public InAppBillingProduct MonthlySubscription
        {
            get { return _monthlySubscription; }
            set
            {
                _monthlySubscription = value;
                OnPropertyChanged(nameof(MonthlySubscription));
            }
        }

        public InAppBillingProduct YearlySubscription
        {
            get { return _yearlySubscription; }
            set
            {
                _yearlySubscription = value;
                OnPropertyChanged(nameof(YearlySubscription));
            }
        }

        /// <summary>
        /// Like IsMonthly, every assignment rebuilds the interface text and refreshes SubscribeCmd
        /// before notifying bindings.
        /// </summary>
        public SubStatus SubscriptionStatus
        {
            get { return _subscriptionStatus; }
            set
            {
                _subscriptionStatus = value;
                GenerateInterfaceText();
                OnPropertyChanged(nameof(SubscriptionStatus));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string PremiumDescription
        {
            get { return _premiumDescription; }
            set
            {
                _premiumDescription = value;
                OnPropertyChanged(nameof(PremiumDescription));
            }
        }

        public string Button
        {
            get { return _button; }
            set
            {
                _button = value;
                OnPropertyChanged(nameof(Button));
            }
        }
    }
}
