/*
 * Sets up a XAML-backed page and, separately, resolves the installation id into GlobalVariables.
 * The id comes from EnvironmentService first, and the stored setting is only the fallback.
 * Exceptions in both methods are caught and their message is kept only in a local variable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class BackupLoginPage : ContentPage
    {
        public BackupLoginPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        #region Private methods

        /// <summary>
        /// Order matters: the fresh id is saved before the fallback read, so a non-empty
        /// environment value always replaces the stored one.
        /// </summary>
        void GetInstallationId()
        {
            try
            {
                // The id is stored under the GlobalVariables.InstallationId key only when it is
                // not empty, so an empty result keeps the stored value.
                GlobalVariables.installationId = EnvironmentService.getInstallationId();
                if (!string.IsNullOrEmpty(GlobalVariables.installationId))
                {
                    SettingsService.AddOrUpdateValue(GlobalVariables.InstallationId, GlobalVariables.installationId);
                    SettingsService.SaveValue(GlobalVariables.InstallationId, GlobalVariables.installationId);
                }
                // When the environment gave nothing, the global is refilled from the stored
                // setting. If nothing was ever stored, it stays an empty string.
                if (string.IsNullOrEmpty(GlobalVariables.installationId))
                {
                    GlobalVariables.installationId = SettingsService.GetValueOrDefault(GlobalVariables.InstallationId, "");
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        #endregion
    }
}
