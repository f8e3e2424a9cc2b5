/*
 * A settings editor that fills its fields from the shared CoreService.instanceSettings when
 * constructed and writes them back on save. The password and client key are stored through
 * Encryption.Protect and shown after Encryption.Unprotect. The service URL is kept as a base plus
 * a virtual directory, which are joined for display and split again on save. Both buttons close
 * the parent, which must be a Window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TransferClass.Service;
using TransferClass.Helpers;

namespace UploadClient.Controls
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
            this.loadSettings();
        }

        private void loadSettings()
        {
            try
            {
                this.textAuthUrl.Text = CoreService.instanceSettings.ClusterDetails.Authenticationurl;
                this.textAuthUser.Text = CoreService.instanceSettings.ClusterDetails.username;
                // A blank or whitespace stored password is shown as empty instead of being passed
                // to Unprotect.
                this.textAuthPw.Password = string.IsNullOrWhiteSpace(CoreService.instanceSettings.ClusterDetails.password) ? "" : Encryption.Unprotect(CoreService.instanceSettings.ClusterDetails.password, "ENCRYPTION_KEY_PLACEHOLDER");
                this.textServiceUrl.Text = CoreService.instanceSettings.ClusterDetails.ServiceUrl;
                if (CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory != "")
                {
                    this.textServiceUrl.Text = this.textServiceUrl.Text + CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory;
                }
                this.textServiceId.Text = "";
                if (!string.IsNullOrWhiteSpace(CoreService.instanceSettings.ClientKey))
                {
                    this.textServiceId.Text = Encryption.Unprotect(CoreService.instanceSettings.ClientKey, "ENCRYPTION_KEY_PLACEHOLDER");
                }
            }
            catch (Exception ex)
            {
                // Fields filled before the failure keep their values, and the remaining fields
                // keep whatever they held before.
                MessageBox.Show("Error loading settings " + ex.Message);
            }
        }

        private void bgtSave_Click(object sender, RoutedEventArgs e)
        {
            CoreService.instanceSettings.ClusterDetails.Authenticationurl = this.textAuthUrl.Text;
            CoreService.instanceSettings.ClusterDetails.username = this.textAuthUser.Text;
            // The password is stored encrypted with Protect, and load unprotects it for the
            // PasswordBox.
            CoreService.instanceSettings.ClusterDetails.password = Encryption.Protect(this.textAuthPw.Password, "ENCRYPTION_KEY_PLACEHOLDER");
            CoreService.instanceSettings.ClusterDetails.ClientAPIName = "DMXAuthenticate";
            if (Uri.TryCreate(this.textServiceUrl.Text, UriKind.Absolute, out Uri url))
            {
                CoreService.instanceSettings.ClusterDetails.ServiceUrl = url.Scheme + "://" + url.Authority;
                CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory = url.LocalPath;
            }
            else
            {
                CoreService.instanceSettings.ClusterDetails.ServiceUrl = this.textServiceUrl.Text;
                CoreService.instanceSettings.ClusterDetails.serviceVirtualDirectory = "";
            }
            // Protect is called even when the field is empty, while load only unprotects a key
            // that is not blank or whitespace.
            CoreService.instanceSettings.ClientKey = Encryption.Protect(this.textServiceId.Text, "ENCRYPTION_KEY_PLACEHOLDER");
            ServiceSettings.SaveInstanceSettings(CoreService.instanceSettings);
            // The cast assumes this control is the direct content of a Window.
            Window window = (Window)this.Parent;
            window.Close();
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)this.Parent;
            window.Close();
        }
    }
}
