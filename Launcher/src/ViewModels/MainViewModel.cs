/*
 * Backs the main window. On load it asks LauncherModel to read the applets and publishes them for
 * binding, and its commands pass launches and the website request to the same model. Errors from
 * the model are shown in an OK dialog instead of being thrown.
 */
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using Launcher.Models;
using Launcher.Properties;
using Launcher.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Launcher.ViewModels
{
    internal class MainViewModel : ViewModel
    {
        public List<Applet> _Applets;
        private LauncherModel launcher;
        private bool settingsOpen;

        public List<Applet> Applets
        {
            get { return _Applets; }
            private set { SetProperty(ref _Applets, value); }
        }

        public ICommand LaunchCommand
        {
            // A new command is built on each read, and the bound string is handed to
            // LauncherModel.LaunchApp as the executable path.
            get { return new RelayCommand<string>(LaunchApp); }
        }

        public ICommand OpenWebsiteCommand
        {
            get { return new RelayCommand(OpenWebsite); }
        }

        public ICommand ShowSettingsCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // The flag blocks a second settings dialog while the first is still awaited,
                    // and it is cleared once that dialog closes.
                    if(settingsOpen)
                    {
                        return;
                    }
                    settingsOpen = true;
                    await DialogManager.ShowDialog(this, new SettingsDialog());
                    settingsOpen = false;
                });
            }
        }

        public MainViewModel()
        {
            launcher = new LauncherModel();
        }

        public override void OnLoad()
        {
            var result = launcher.LoadApplets();
            if (result.IsError)
            {
                DialogManager.Show(this, new Dialog()
                {
                    DialogStyle = DialogStyle.Okay,
                    Title = "Error",
                    Content = result.Error
                });

                // On failure Applets keeps its previous value, which is null on the first load.
                return;
            }

            // The model's own list is shared, not copied.
            Applets = launcher.Applets;
        }

        private void LaunchApp(string process)
        {
            var result = launcher.LaunchApp(process);
            if(result.IsError)
            {
                DialogManager.Show(this, new Dialog()
                {
                    DialogStyle = DialogStyle.Okay,
                    Title = "Error",
                    Content = result.Error
                });
            }
        }

        private void OpenWebsite()
        {
            launcher.OpenWebsite();
        }
    }
}
