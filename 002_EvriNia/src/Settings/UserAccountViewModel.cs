/*
 * Edits the signed-in user's account. DoLoad fetches the logged-in user, copies its fields into
 * this model with AutoMapper and refreshes every binding. Save copies the fields back and saves
 * the user. ChangeAvatar stores a chosen picture in the URL cache under its file URL and saves at
 * once.
 */
using System;
using System.Globalization;
using alroVel;
using alroVel.User;
using AutoMapper;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// The signed-in user's account: copied from the user when the view loads, written back and
    /// saved (so synchronized) by Save.
    /// </summary>
    public class UserAccountViewModel : ViewModelBase
    {
        private dravivioUser _user;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime BirthDate { get; set; }
        public float Weight { get; set; }
        public int Height { get; set; }
        public int FTP { get; set; }
        public string AvatarURL { get; set; }
        public bool AvatarChanged { get; set; }

        public string WeightGui
        {
            get { return Weight.ToString(CultureInfo.CurrentCulture); }
            // Text is read with the current culture, so in a culture with a decimal comma "72,5"
            // sets 72.5. Text that is not a number throws a FormatException.
            set { Weight = float.Parse(value, CultureInfo.CurrentCulture); }
        }

        public string HeightGui
        {
            get { return Height.ToString(CultureInfo.CurrentCulture); }
            set { Height = int.Parse(value, CultureInfo.CurrentCulture); }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            // With no one signed in, the model keeps its defaults and Save does nothing.
            if (_user == null)
                return;
            Mapper.Map(_user, this);
            Refresh();
        }

        public void Save()
        {
            if (_user == null)
                return;
            Mapper.Map(this, _user);
            _user.Save();
        }

        public void ChangeAvatar()
        {
            var file = IoC.Get<DialogService>().OpenImageDialog();
            if (string.IsNullOrEmpty(file))
                return;
            var url = new Uri(file).AbsoluteUri;
            // The upload reads the picture from the URL cache, as for a bike's picture.
            try
            {
                using (var image = System.Drawing.Image.FromFile(file))
                    IoC.Get<alroVel.Cache.dravivioURLCache>().UpdateImageDataForUrl(image, url);
            }
            catch (Exception ex)
            {
                dravivioLogger.GetLogger(this).Warn("Cannot read image file=" + file + " " + ex);
                NotificationError(Bike.Resources.OpenImageLoadError);
                return;
            }
            AvatarURL = url;
            AvatarChanged = true;
            // Save copies every field, so any other unsaved edits on the form are saved along with
            // the avatar.
            Save();
        }
    }
}
