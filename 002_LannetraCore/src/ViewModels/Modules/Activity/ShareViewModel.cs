/*
 * Receives an activity and the photo bytes through InitializeAsync and prepares the picture once
 * through the platform share-image service. It keeps _image as the bytes for the checked layout
 * flag, where full takes precedence over simple and simple over empty. Each flag setter
 * regenerates the image and the preview source. Download saves _image to the gallery under a name
 * built from the activity start time, and Share writes it to a fixed app file before opening the
 * system share sheet. Both commands use _image as it was last generated, so InitializeAsync must
 * have run first.
 */
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Activity
{
    /// <summary>
    /// Shares a photo of the activity, bare or with a watermark of its figures: the checked layout
    /// rebuilds the image, which can be saved to the gallery or shared.
    /// </summary>
    public class ShareViewModel : BaseViewModel
    {
        readonly IShareImageService _shareImageService;
        ActivityDTO _activity;
        byte[] _picture;
        byte[] _image;
        ImageSource _shareImageSource;
        /// <summary>
        /// The empty layout starts checked, so the first GenerateImage call in InitializeAsync
        /// shows the bare prepared picture.
        /// </summary>
        bool _isEmptyLayout = true;
        bool _isSimpleLayout;
        bool _isFullLayout;
        ICommand _shareCmd;
        ICommand _downloadCmd;

        public ShareViewModel()
        {
            _shareImageService = DependencyService.Get<IShareImageService>();
        }

        public ImageSource ShareImageSource
        {
            get => _shareImageSource;
            set
            {
                _shareImageSource = value;
                OnPropertyChanged(nameof(ShareImageSource));
            }
        }

        public bool IsEmptyLayout
        {
            get => _isEmptyLayout;
            set
            {
                _isEmptyLayout = value;
                OnPropertyChanged(nameof(IsEmptyLayout));
                // A setter that fires before InitializeAsync reaches GenerateImage while _picture
                // is null, which returns at once.
                GenerateImage();
            }
        }

        public bool IsSimpleLayout
        {
            get => _isSimpleLayout;
            set
            {
                _isSimpleLayout = value;
                OnPropertyChanged(nameof(IsSimpleLayout));
                GenerateImage();
            }
        }

        public bool IsFullLayout
        {
            get => _isFullLayout;
            set
            {
                _isFullLayout = value;
                OnPropertyChanged(nameof(IsFullLayout));
                GenerateImage();
            }
        }

        /// <summary>
        /// The command is built on first read and cached, so bound controls always get the same
        /// instance.
        /// </summary>
        public ICommand ShareCmd => _shareCmd ?? (_shareCmd = new Command(async () => await PerformShare()));

        public ICommand DownloadCmd => _downloadCmd ?? (_downloadCmd = new Command(PerformDownload));

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be a ShareViewModelParam, or this cast fails.
            var param = (ShareViewModelParam)navigationData;
            _activity = param.Activity;
            _picture = _shareImageService.InitializeSharePicture(param.ImageBytes);
            GenerateImage();
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Rebuilds the image for the checked layout; while the radio group switches, none may be
        /// checked and the image is kept.
        /// </summary>
        void GenerateImage()
        {
            if (_picture == null)
                return;

            // The watermark calls are passed only the activity figures, not _picture.
            if (IsFullLayout)
                _image = _shareImageService.GenerateFullWatermark(_activity.TotalDistance, _activity.TotalDuration, _activity.Pace, _activity.AverageSpeed, _activity.ActivityType);
            else if (IsSimpleLayout)
                _image = _shareImageService.GenerateSimpleWatermark(_activity.TotalDistance);
            else if (IsEmptyLayout)
                _image = _picture;
            else
                return;

            // Copying _image to a local ties this source to the bytes of this call. A later
            // regeneration does not change it, and each stream opened wraps the same array.
            var image = _image;
            ShareImageSource = ImageSource.FromStream(() => new MemoryStream(image));
        }

        void PerformDownload()
        {
            // The name has eight date digits, an underscore and six time digits taken from the
            // activity start.
            _shareImageService.SaveImageToGallery(_image, $"Lannetra_{_activity.StartTime:yyyyMMdd_HHmmss}.jpg");
        }

        async Task PerformShare()
        {
            // The file name is fixed, so each share overwrites the previous file, and only the
            // latest image stays on disk.
            var path = Path.Combine(FileSystem.AppDataDirectory, "share.jpg");
            File.WriteAllBytes(path, _image);
            await Share.RequestAsync(new ShareFileRequest { Title = Strings.share, File = new ShareFile(path) });
        }
    }

    /// <summary>
    /// Carries the activity and the raw photo bytes that InitializeAsync reads.
    /// </summary>
    public class ShareViewModelParam
    {
        public ActivityDTO Activity { get; set; }

        public byte[] ImageBytes { get; set; }
    }
}
