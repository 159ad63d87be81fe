/*
 * Backs a dialog that registers a Brarelio licence key for the product of a TTS route. SetData
 * must run first to record the product and build the prompt. InfoWindow must be assigned before
 * Confirm or Close, and SerialKey is validated as it is set. Confirm sends the product and key to
 * the licences manager, closes the window on success and otherwise shows an error notification.
 */
using System;
using System.Text.RegularExpressions;

using Caliburn.Micro;

using alroVel;
using alroVel.Brarelio;
using alroVel.Route.Rlv;

using EvriNia.Controls;
using static EvriNia.Controls.Validations;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;

namespace EvriNia.Settings
{
    public class BrarelioLicenceDialogViewModel: ViewModelBase
    {
        private readonly dravivioBrarelioLicencesManager licencesManager;

        public IInfoWindow InfoWindow { private get; set; }

        private string _mainText;

        public string MainText
        {
            get { return _mainText; }
            set
            {
                _mainText = value;
                NotifyOfPropertyChange(() => MainText);
            }
        }

        public bool SerialKeyValid
        {
            get { return _serialKeyValid; }
            set
            {
                _serialKeyValid = value;
                NotifyOfPropertyChange(() => SerialKeyValid);
            }
        }


        public string SerialKey
        {
            get { return _serialKey; }

            set
            {
                // SerialKeyValid is cleared first and set true only after both checks and the
                // store, so a check that stops the setter leaves it false and keeps the previous
                // key.
                SerialKeyValid = false;
                CheckMandatory(value);
                CheckSerialKeyFormat(value);
                _serialKey = value;
                SerialKeyValid = true;
                NotifyOfPropertyChange(() => SerialKey);
            }
        }

        private string product;
        private string _serialKey;
        private bool _serialKeyValid;

        /// <summary>
        /// Six groups of five word characters joined by hyphens, the same shape as the placeholder
        /// in MainText, e.g. ABCDE-12345-ABCDE-12345-ABCDE-12345.
        /// </summary>
        private static Regex serialKeyRegex = new Regex(@"^(\w{5}-){5}\w{5}$");

        public BrarelioLicenceDialogViewModel(dravivioBrarelioLicencesManager licencesManager)
        {
            this.licencesManager = licencesManager;
        }

        public void SetData(TtsRoute route)
        {
            product = route.Product;
            MainText = string.Format(Resources.BrarelioLicenceDialogText, $"{product} - {route.VideoDescription}", "xxxxx-xxxxx-xxxxx-xxxxx-xxxxx-xxxxx");
        }

        public async void Confirm()
        {
            InfoWindow.ProgressVisible = true;
            dravivioApiOperationPostBrarelioLicenceResult result;
            try
            {
                // The progress flag is cleared in finally on every path, including the caught
                // backend error that returns early.
                result = await licencesManager.AddLicence(product, SerialKey);
            }
            catch (alroVelException x)
            {
                // Only alroVelException is caught here; it is turned into a translated message,
                // with the server communication text passed as the second argument.
                NotificationError(Main.BackendErrors.BackendErrors.Translate(x, Main.BackendErrors.Resources.ServerCommunicationFailed));
                return;
            }
            finally
            {
                InfoWindow.ProgressVisible = false;
            }

            if (result.IsSuccess)
            {
                Close();
                return;
            }

            // A failed result keeps the dialog open so the key can be corrected.
            var msg = ErrorMessageForApiResult(result);
            _messenger.PublishOnUIThread(NotificationMessage.Error(msg, this, false));
        }

        public void Close()
        {
            InfoWindow.Close();
        }

        private void CheckSerialKeyFormat(string key)
        {
            if (!serialKeyRegex.IsMatch(key))
            {
                ThrowWrongFormat();
            }
        }

        private string ErrorMessageForApiResult(dravivioApiOperationPostBrarelioLicenceResult result)
        {
            // Two known codes get localized texts; any other code shows the message returned with
            // the result.
            switch (result.Code)
            {
                case "keyInvalid":
                    return Resources.BrarelioLicenceErrKeyInvalid;

                case "keyUsed":
                    return Resources.BrarelioLicenceErrKeyUsed;

                default:
                    return result.Message;
            }
        }
    }
}
