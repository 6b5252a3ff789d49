/*
 * Drives the share screen end to end. A 40×30 JPEG and an activity are passed through navigation
 * to ShareViewModel. Choosing the full share option draws the logo and the activity's figures onto
 * a photo-sized target. The download command then adds one gallery file whose decoded width
 * matches the photo. Find searches the logical tree depth-first for the first control matching a
 * predicate.
 */
using Android.App;
using Application = Xamarin.Forms.Application;
using Android.Graphics;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.Navigation;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Droid;
using Lannetra.UI;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Lannetra.Tests
{
    [Collection("Forms")]
    public class ShareTests
    {
        /// <summary>
        /// Each child is returned if it matches, else its subtree's result; FirstOrDefault keeps
        /// the first non-null in tree order, and null comes back when nothing matches.
        /// </summary>
        static T Find<T>(Element element, Func<T, bool> match) where T : Element =>
            ((IElementController)element).LogicalChildren.Select(e => e is T t && match(t) ? t : Find(e, match)).FirstOrDefault(e => e != null);

        [Fact]
        public async Task SharingAPhotoWithTheFiguresDrawsThemAndSavesItToTheGallery()
        {
            var photo = new MemoryStream();
            // The 40×30 size later selects the photo-sized draws and is checked again on the saved
            // file.
            new Bitmap(40, 30).Compress(Bitmap.CompressFormat.Jpeg, 100, photo);
            // Expected forms: 52.5 minutes reads "0:52:30", a 5-minute pace "5:00 /km", and 10.5
            // and 12 are formatted with F2 under the current culture, e.g. "10.50 km".
            var activity = new ActivityDTO { ActivityType = ActivityType.Running, TotalDistance = 10.5, TotalDuration = TimeSpan.FromMinutes(52.5), Pace = TimeSpan.FromMinutes(5), AverageSpeed = 12, StartTime = DateTime.Now };
            Application.Current = new App();
            // Context.Instance is shared, so a token left by an earlier test is cleared before
            // navigation is initialized.
            Context.Instance.UserAccessToken = null;
            var navigation = ViewModelLocator.Resolve<INavigationService>();
            await navigation.InitializeAsync(typeof(App).Assembly.FullName);
            // As the recap opens it with the picked photo.
            await navigation.NavigateToAsync<ShareViewModel>(new ShareViewModelParam { Activity = activity, ImageBytes = photo.ToArray() });
            var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            var viewModel = Assert.IsType<ShareViewModel>(page.BindingContext);
            Assert.IsType<StreamImageSource>(viewModel.ShareImageSource);

            // Cleared so only the draws caused by choosing the full option are examined.
            Canvas.Drawn.Clear();
            Find<RadioButton>(page, b => Equals(b.Content, Strings.share_full)).IsChecked = true;

            var drawn = Canvas.Drawn.Where(d => d.Target.Width == 40 && d.Target.Height == 30).ToList();
            Assert.Contains(drawn, d => d.Bitmap?.ResourceId == Resource.Drawable.ic_initial_logo);
            // Distinct keeps first-seen order, so the figures must be drawn in this order even if
            // some are drawn more than once.
            Assert.Equal(new[] { Strings.running, $"{10.5:F2} km", "0:52:30", "5:00 /km", $"{12.0:F2} km/h" }, drawn.Select(d => d.Text).Where(t => t != null).Distinct());

            var gallery = AndroidSystem.ContentResolver.Files;
            // Compared with the count before, so files saved by earlier tests do not matter.
            var before = gallery.Count;
            viewModel.DownloadCmd.Execute(null);
            Assert.Equal(before + 1, gallery.Count);
            Assert.Equal(40, BitmapFactory.DecodeByteArray(gallery.Last().Value, 0, gallery.Last().Value.Length).Width);
        }
    }
}
