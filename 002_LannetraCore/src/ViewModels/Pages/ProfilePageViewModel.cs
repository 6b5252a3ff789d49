/*
 * Backs a profile editing page: it copies the signed-in user from the shared context into bindable
 * properties, keeps a snapshot of those starting values, and enables the save command only when an
 * edit differs from that snapshot or a new picture was chosen. A picture comes from the gallery or
 * the camera and is resized before being held as bytes. Saving checks the body measurements,
 * writes the edits onto the shared user and sends it through the auth repository. Whatever user
 * results is stored locally, and then the page either goes home or shows an error.
 */
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.ImageResizer;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Lannetra.Core.ViewModels.Pages
{
    public class ProfilePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Snapshot of the values read by LoadData. HasBeenUpdated compares the live fields against
        /// it, and a failed save restores the shared user from it. It is set only during
        /// construction, so after a failed save the unsaved edits still count as changes and saving
        /// stays possible.
        /// </summary>
        private string _orgLastName;
        private string _orgFirstName;
        private string _orgPseudo;
        private DateTime? _orgBirthDate;
        private GenderPicker _orgGender;
        private int? _orgHeight;
        private int? _orgWeight;
        private int? _orgWaistSize;

        /// <summary>
        /// Live values bound to the page. The numeric ones are nullable: null means no value was
        /// entered, and SaveProfile stores it as 0.
        /// </summary>
        private string _lastName;
        private string _firstName;
        private string _pseudo;
        private DateTime? _birthDate;
        private GenderPicker _gender;
        private int? _height;
        private int? _weight;
        private int? _waistSize;

        private List<GenderPicker> _genders;
        /// <summary>
        /// Bytes of a newly chosen picture, null until EditProfilePicture sets one; its presence
        /// alone counts as a change in HasBeenUpdated.
        /// </summary>
        private byte[] _profilePicture;
        private string _profilePictureUrl;

        private readonly AuthRepository authRepository;

        /// <summary>
        /// Genders must be filled before LoadData runs, because LoadData picks the current gender
        /// out of that list.
        /// </summary>
        public ProfilePageViewModel()
        {
            authRepository = new AuthRepository();

            Genders = new List<GenderPicker>
            {
                new GenderPicker { DisplayText = "Homme", Value = Lannetra.Core.Models.Commons.Gender.Male },
                new GenderPicker { DisplayText = "Femme", Value = Lannetra.Core.Models.Commons.Gender.Female }
            };

            LoadData();
        }

        /// <summary>
        /// Fills the properties through their setters, then takes the snapshot from the backing
        /// fields, so the snapshot holds the parsed values. The model's "not set" values
        /// (DateTime.MinValue for the birthday, 0 or less for the measurements) become null here,
        /// and SaveProfile maps null back the same way.
        /// </summary>
        private void LoadData()
        {
            var user = Context.Instance.CurrentUser;

            LastName = user.LastName;
            FirstName = user.FirstName;
            Pseudo = user.PublicUsername;
            BirthDate = user.Birthday == DateTime.MinValue ? (DateTime?)null : user.Birthday;
            // The gender is taken by reference from Genders, so the snapshot and any later pick
            // from the same list compare equal by reference in HasBeenUpdated; a value with no
            // matching entry leaves it null.
            Gender = Genders.FirstOrDefault(x => x.Value == user.Gender);
            // The measurements go through the string setters, which parse them back: a height of
            // 175 becomes "175" and then 175 in _height, while 0 becomes null.
            Height = user.Height > 0 ? user.Height.ToString() : null;
            Weight = user.Weight > 0 ? user.Weight.ToString() : null;
            WaistSize = user.WaistSize > 0 ? user.WaistSize.ToString() : null;

            ProfilePictureUrl = user.ProfilePictureUri;

            _orgLastName = _lastName;
            _orgFirstName = _firstName;
            _orgPseudo = _pseudo;
            _orgBirthDate = _birthDate;
            _orgGender = _gender;
            _orgHeight = _height;
            _orgWeight = _weight;
            _orgWaistSize = _waistSize;
        }

        /// <summary>
        /// Uses ==, which compares strings and nullable values by value (null equals only null) and
        /// GenderPicker by reference. Editing a name and then typing the original back disables
        /// saving again, but a chosen picture always counts as a change.
        /// </summary>
        private bool HasBeenUpdated()
        {
            var hasLastName = _orgLastName != _lastName;
            var hasFirstName = _orgFirstName != _firstName;
            var hasPseudo = _orgPseudo != _pseudo;
            var hasBirthdate = _orgBirthDate != _birthDate;
            var hasGender = _orgGender != _gender;
            var hasHeight = _orgHeight != _height;
            var hasWeight = _orgWeight != _weight;
            var hasWaistSize = _orgWaistSize != _waistSize;
            var hasProfilePicture = ProfilePicture != null;
            return hasLastName || hasFirstName || hasPseudo || hasBirthdate || hasGender || hasHeight || hasWeight || hasWaistSize || hasProfilePicture;
        }

        /// <summary>
        /// Both commands are created on first access and cached in the fields at the bottom, so
        /// ChangeCanExecute reaches the same instance the page is bound to.
        /// </summary>
        public ICommand EditProfilePictureCmd => _editProfilePictureCmd ?? (_editProfilePictureCmd = new Command(async () => await EditProfilePicture()));
        /// <summary>
        /// CanExecute is checked again only when ChangeCanExecute is called, which is why every
        /// setter raises it. A save in progress keeps it disabled.
        /// </summary>
        public ICommand SaveProfileCmd => _saveProfileCmd ?? (_saveProfileCmd = new Command(async () => await SaveProfile(), () => !IsBusy && HasBeenUpdated()));

        /// <summary>
        /// The action sheet returns the text of the chosen button, so the branch is picked by
        /// comparing it with the same resource strings. A result matching neither button leaves
        /// everything unchanged.
        /// </summary>
        private async Task EditProfilePicture()
        {
            string selectSource = await UserDialogs.Instance.ActionSheetAsync(Strings.profile_selectSourceText,
                Strings.cancel, null, null, Strings.profile_camera, Strings.profile_gallery);

            if (selectSource == Strings.profile_gallery)
            {
                // A refused storage permission returns silently, whereas the camera branch shows
                // an alert before returning.
                var status = await PermissionService.CheckAndRequestAsync<Permissions.StorageRead>();

                if (status != PermissionStatus.Granted)
                    return;

                MediaFile file = await CrossMedia.Current.PickPhotoAsync();

                // A null file means the picker closed without a choice.
                if (file == null)
                    return;

                Stream stream = file.GetStreamWithImageRotatedForExternalStorage();

                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    // The picture is resized to 500 by 500 through the platform resizer before
                    // being kept. ProfilePicture's setter does not re-evaluate the save command,
                    // hence the explicit ChangeCanExecute after it.
                    byte[] imageBytes = DependencyService.Get<IImageResizerService>().ResizeImage(ms.ToArray(), 500, 500);
                    ProfilePicture = imageBytes;
                    ProfilePictureUrl = null;

                    ((Command)SaveProfileCmd).ChangeCanExecute();
                }
            }
            else if (selectSource == Strings.profile_camera)
            {
                var status = await PermissionService.CheckAndRequestAsync<Permissions.Camera>();

                if (status != PermissionStatus.Granted)
                {
                    UserDialogs.Instance.Alert(new AlertConfig
                    {
                        Title = Strings.error,
                        Message = string.Format(Strings.missing_permission, "Camera")
                    });
                    return;
                }

                // The front camera opens with cropping allowed, and the photo is saved under a
                // fixed directory and file name, so each capture uses the same name.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { DefaultCamera = CameraDevice.Front, Directory = "profilePictures", Name = "profilePicture.jpg", AllowCropping = true });
                if (file == null)
                    return;
                using (Stream stream = file.GetStreamWithImageRotatedForExternalStorage())
                {
                    using (var ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms);
                        var imageBytes = DependencyService.Get<IImageResizerService>().ResizeImage(ms.ToArray(), 500, 500);
                        ProfilePicture = imageBytes;
                        ProfilePictureUrl = null;

                        ((Command)SaveProfileCmd).ChangeCanExecute();
                    }
                }
            }
        }

        /// <summary>
        /// Runs validation, upload, local save and navigation in that order. IsBusy is set for the
        /// whole run so that the save command stays disabled, and both the validation exit and the
        /// normal end clear it and re-evaluate the command.
        /// </summary>
        private async Task SaveProfile()
        {
            IsBusy = true;
            ((Command)SaveProfileCmd).ChangeCanExecute();

            // Each range check adds its own message, so several failures are reported together in
            // one alert, one per line.
            List<string> messages = new List<string>();

            // Empty measurements are skipped. The bounds are inclusive: a height of 80 or 250
            // passes, while 79 or 251 adds a message.
            if (_height != null)
            {
                if (_height < 80 || _height > 250)
                {
                    messages.Add("Votre taille doit être comprise entre 80cm et 2m50");
                }
            }


            if (_weight != null)
            {
                if (_weight < 35 || _weight > 250)
                {
                    messages.Add("Votre poids doit être compris entre 35kg et 250kg");
                }
            }


            if (_waistSize != null)
            {
                if (_waistSize < 40 || _waistSize > 250)
                {
                    messages.Add("Votre tour de taille doit être compris entre 40cm et 250cm");
                }
            }

            if (messages.Count > 0)
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,
                    Message = string.Join("\n", messages),
                    OkText = Strings.okText
                });
                IsBusy = false;
                ((Command)SaveProfileCmd).ChangeCanExecute();
                return;
            }


            UserDialogs.Instance.ShowLoading("Sauvegarde en cours");

            // The edits are written onto the shared user object itself, before the server answers.
            Context.Instance.CurrentUser.LastName = _lastName;
            Context.Instance.CurrentUser.FirstName = _firstName;
            Context.Instance.CurrentUser.PublicUsername = _pseudo;

            // The reverse of LoadData: no birth date becomes DateTime.MinValue and an empty
            // measurement becomes 0. When no gender is picked, Male is stored.
            Context.Instance.CurrentUser.Birthday = BirthDate ?? DateTime.MinValue;
            Context.Instance.CurrentUser.Gender = Gender?.Value ?? Lannetra.Core.Models.Commons.Gender.Male;
            Context.Instance.CurrentUser.Height = _height ?? 0;
            Context.Instance.CurrentUser.Weight = _weight ?? 0;
            Context.Instance.CurrentUser.WaistSize = _waistSize ?? 0;
            // Null when no new picture was chosen.
            Context.Instance.CurrentUser.ProfilePictureBytes = ProfilePicture;

            var resProfile = await authRepository.UpdateUser(Context.Instance.CurrentUser);

            // A null response is treated as failure: the same object gets its original values
            // back, then goes through the normal path so the local copy stays consistent. The
            // refused picture's bytes are cleared too, so they are not kept locally.
            var saved = resProfile != null;
            if (resProfile == null)
            {
                var orgUser = Context.Instance.CurrentUser;
                orgUser.LastName = _orgLastName;
                orgUser.FirstName = _orgFirstName;
                orgUser.PublicUsername = _orgPseudo;
                orgUser.Birthday = _orgBirthDate ?? DateTime.MinValue;
                orgUser.Gender = _orgGender?.Value ?? Lannetra.Core.Models.Commons.Gender.Male;
                orgUser.Height = _orgHeight ?? 0;
                orgUser.Weight = _orgWeight ?? 0;
                orgUser.WaistSize = _orgWaistSize ?? 0;
                orgUser.ProfilePictureBytes = null;
                resProfile = orgUser;
            }

            // Whether it came from the server or was restored, the resulting user replaces the
            // shared one and is written to local storage.
            Context.Instance.CurrentUser = resProfile;
            LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

            UserDialogs.Instance.HideLoading();

            // The app returns home once the server took the profile; on failure the error is
            // shown and the page stays, so the user can try again.
            if (saved)
                await NavigationService.NavigateToAsync<HomePageViewModel>();
            else
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,
                    Message = Strings.errorHasOccured,
                    OkText = Strings.okText
                });
            IsBusy = false;
            ((Command)SaveProfileCmd).ChangeCanExecute();
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public string Pseudo
        {
            get => _pseudo;
            set
            {
                _pseudo = value;
                OnPropertyChanged(nameof(Pseudo));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public DateTime? BirthDate
        {
            get => _birthDate;
            set
            {
                _birthDate = value;
                OnPropertyChanged(nameof(BirthDate));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public GenderPicker Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                OnPropertyChanged(nameof(Gender));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Bound as text. The getter shows an empty string for null, and the setter keeps only
        /// whole numbers, so text such as "1.75" or "" leaves _height null. Such a value is then
        /// skipped by validation and saved as 0.
        /// </summary>
        public string Height
        {
            get => _height == null ? string.Empty : _height.Value.ToString();
            set
            {
                bool isInt = int.TryParse(value, out int i);
                _height = isInt ? (int?)i : null;
                ((Command)SaveProfileCmd).ChangeCanExecute();
                OnPropertyChanged(nameof(Height));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public string Weight
        {
            get => _weight == null ? string.Empty : _weight.Value.ToString();
            set
            {
                var isInt = int.TryParse(value, out int i);
                _weight = isInt ? (int?)i : null;
                ((Command)SaveProfileCmd).ChangeCanExecute();
                OnPropertyChanged(nameof(Weight));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        public string WaistSize
        {
            get => _waistSize == null ? string.Empty : _waistSize.Value.ToString();
            set
            {
                bool isInt = int.TryParse(value, out int i);
                _waistSize = isInt ? (int?)i : null;
                ((Command)SaveProfileCmd).ChangeCanExecute();
                OnPropertyChanged(nameof(WaistSize));
                ((Command)SaveProfileCmd).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Returns the upper-cased first letter of the last name followed by that of the first
        /// name, so "dupont" and "marie" give "DM". A missing name adds nothing, and "F" is
        /// returned when both are missing.
        /// </summary>
        public string ProfilePictureInitials
        {
            get
            {
                var initalLastname = LastName?.Length > 0 ? LastName[0].ToString().ToUpper() : string.Empty;
                var initalFirstname = FirstName?.Length > 0 ? FirstName[0].ToString().ToUpper() : string.Empty;
                var txt = string.IsNullOrEmpty(initalLastname) && string.IsNullOrEmpty(initalFirstname) ? "F" : initalLastname + initalFirstname;

                return txt;
            }
        }

        public List<GenderPicker> Genders
        {
            get => _genders;
            set
            {
                _genders = value;
                OnPropertyChanged(nameof(Genders));
            }
        }

        /// <summary>
        /// Setting this does not re-evaluate the save command; the callers in EditProfilePicture
        /// call ChangeCanExecute themselves.
        /// </summary>
        public byte[] ProfilePicture
        {
            get => _profilePicture;
            set
            {
                _profilePicture = value;
                OnPropertyChanged(nameof(ProfilePicture));
            }
        }

        public string ProfilePictureUrl
        {
            get => _profilePictureUrl;
            set
            {
                _profilePictureUrl = value;
                OnPropertyChanged(nameof(ProfilePictureUrl));
            }
        }

        #region Commands
        private ICommand _editProfilePictureCmd;
        private ICommand _saveProfileCmd;
        #endregion
    }

    /// <summary>
    /// Pairs the text shown in the gender picker with the enum value stored on the user. The
    /// profile view model compares instances by reference, not by value.
    /// </summary>
    public class GenderPicker
    {
        public string DisplayText { get; set; }
        public Gender Value { get; set; }
    }
}
