/*
 * Backs the settings screen. Most toggles read from and write to the ISettingsService taken from
 * SimpleIoc at construction. Each setter stores the value, raises the change and saves
 * immediately. The ShowInTaskbar and TopMost toggles also apply their value to the main window at
 * once. DarkMode stores nothing here. It sends a color request and reads its state back from
 * ThemeManager. AutoRun goes through SetAutoRunSetting, which edits the current user's Windows Run
 * registry key.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Core.Interfaces;
using Velvotro.Messages;
using Velvotro.Utils;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly ISettingsService _settings;

        #region Commands and Dependencies

        public ICommand ShowSvgPopupCommand { get; }

        private bool _isSvgPopupOpen;
        public bool IsSvgPopupOpen
        {
            get { return _isSvgPopupOpen; }
            set { _isSvgPopupOpen = value; RaisePropertyChanged("IsSvgPopupOpen"); }
        }

        #endregion

        public SettingsViewModel()
        {
            // Resolved once here, so every property below works on the same service instance.
            _settings = SimpleIoc.Default.GetInstance<ISettingsService>();
            ShowSvgPopupCommand = new RelayCommand(OnShowSvgPopup);
        }

        private void OnShowSvgPopup()
        {
            IsSvgPopupOpen = true;
        }

        public bool DarkMode
        {
            get { return ThemeManager.DarkMode; }
            set
            {
                // True asks for black (0, 0, 0) and false for white (255, 255, 255). The getter
                // reports whatever ThemeManager holds afterwards.
                var v = value ? (byte)0 : (byte)255;
                Messenger.Default.Send(new RequestColorChangeMessage(Color.FromRgb(v, v, v)));
                RaisePropertyChanged("DarkMode");
            }
        }

        public bool IsSyncEnabled
        {
            get { return _settings.IsSyncEnabled; }
            set
            {
                _settings.IsSyncEnabled = value;
                RaisePropertyChanged("IsSyncEnabled");
                _settings.Save();
            }
        }

        public bool AutoRun
        {
            get { return _settings.AutoRun; }
            set
            {
                // The stored setting changes only if the registry write succeeds. Otherwise the
                // save below keeps the old value, and the change notification makes the toggle
                // show it again.
                SetAutoRunSetting(value);
                RaisePropertyChanged("AutoRun");
                _settings.Save();
            }
        }

        public bool ShowInTaskbar
        {
            get { return _settings.ShowInTaskbar; }
            set
            {
                // The chained assignment stores the value and applies it to the open main window
                // in one step, so this needs Application.Current.MainWindow to exist.
                Application.Current.MainWindow.ShowInTaskbar = _settings.ShowInTaskbar = value;
                RaisePropertyChanged("ShowInTaskbar");
                _settings.Save();
            }
        }

        public bool TopMost
        {
            get { return _settings.TopMost; }
            set
            {
                Application.Current.MainWindow.Topmost = _settings.TopMost = value;
                RaisePropertyChanged("TopMost");
                _settings.Save();
            }
        }

        public bool SimplifiedSvg
        {
            get { return _settings.SimplifiedSvg; }
            set
            {
                _settings.SimplifiedSvg = value;
                RaisePropertyChanged("SimplifiedSvg");
                _settings.Save();
            }
        }

        /// <summary>
        /// Adds or removes this program's entry under the current user's Run key and records the
        /// outcome in the settings. Any exception is logged and swallowed, and _settings.AutoRun
        /// then keeps its previous value.
        /// </summary>
        private void SetAutoRunSetting(bool turnOn)
        {
            try
            {
                // The key is opened writable. If it is missing, the method returns without
                // touching the setting.
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (registryKey == null)
                        return;
                    if (turnOn)
                    {
                        // The executable path is wrapped in quotes, so a path containing spaces is
                        // read as a single command.
                        registryKey.SetValue("Elrevo", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                        _settings.AutoRun = true;
                    }
                    else
                    {
                        // The value is deleted only if it exists, because
                        // RegistryKey.DeleteValue(name) throws when the value is absent.
                        if (registryKey.GetValue("Elrevo") != null)
                            registryKey.DeleteValue("Elrevo");
                        _settings.AutoRun = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppCore.Log.Error(ex, string.Format("Failed to set autorun setting value to '{0}'", turnOn));
            }
        }
    }
}
