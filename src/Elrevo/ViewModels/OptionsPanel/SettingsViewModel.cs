/*
 * Exposes user settings for binding, reading and writing through the IMainSettings instance
 * resolved once in the constructor. Most setters store the value, raise the change, then persist
 * with Save; ShowInTaskbar and TopMost also apply the value to the main window at once. DarkMode
 * goes through a color-change message instead of a stored flag, and AutoRun writes the per-user
 * Windows Run registry entry before saving.
 */
#region

using System;
using System.Windows;
using System.Windows.Media;
using Velvotro.Core.Enums;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.Logging;
using Microsoft.Win32;
using Elrevo.Messages;
using Elrevo.Utils;
using Velvotro.Core.Interfaces;
using Velvotro.Core;
using System.Windows.Input;

#endregion

namespace Elrevo.ViewModels.OptionsPanel
{
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from IoC once; every property reads and writes this object directly.
        /// </summary>
        private readonly IMainSettings _settings;

        public ICommand ShowSvgPopupCommand { get; }

        private bool _isSvgPopupOpen;

        public bool IsSvgPopupOpen
        {
            get => _isSvgPopupOpen;
            set
            {
                _isSvgPopupOpen = value;
                RaisePropertyChanged();
            }
        }

        public SettingsViewModel()
        {
            _settings = IoC.Get<IMainSettings>();

            ShowSvgPopupCommand = new RelayCommand(OnShowSvgPopup);
        }

        private void OnShowSvgPopup()
        {
            IsSvgPopupOpen = true;
        }

        public bool DarkMode
        {
            // The setter does not write this flag itself.
            get => _settings.IsDarkModeWasEnabled;
            set
            {
                // true sends white RGB(255,255,255), false sends black RGB(0,0,0).
                byte brightness = value ? (byte)255 : (byte)0;
                // FixMode is cleared on the settings before the message is sent and set true
                // afterwards through the property, which also raises its notification; neither
                // step calls Save.
                _settings.FixMode = false;
                Messenger.Default.Send(new RequestColorChangeMessage(Color.FromRgb(brightness, brightness, brightness)));
                FixMode = true;

                RaisePropertyChanged();
            }
        }

        public bool FixMode
        {
            get => _settings.FixMode;
            set
            {
                _settings.FixMode = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSyncEnabled
        {
            get => _settings.IsSyncEnabled;
            set
            {
                _settings.IsSyncEnabled = value;
                RaisePropertyChanged();
                _settings.Save();
            }
        }

        public bool AutoRun
        {
            get => _settings.AutoRun;
            set
            {
                // SetAutoRunSetting updates _settings.AutoRun only after the registry write
                // succeeds, so a failure keeps the old value, which the raised change then shows;
                // Save runs either way.
                SetAutoRunSetting(value);
                RaisePropertyChanged();
                _settings.Save();
            }
        }



        public bool ShowInTaskbar
        {
            get => _settings.ShowInTaskbar;
            set
            {
                // The chained assignment stores the value and applies it to the main window in one
                // step, which requires MainWindow to exist.
                Application.Current.MainWindow.ShowInTaskbar = _settings.ShowInTaskbar = value;
                RaisePropertyChanged();
                _settings.Save();
            }
        }

        public bool TopMost
        {
            get => _settings.TopMost;
            set
            {
                Application.Current.MainWindow.Topmost = _settings.TopMost = value;
                RaisePropertyChanged();
                _settings.Save();
            }
        }

        public bool SimplifiedSvg
        {
            get => _settings.SimplifiedSvg;
            set
            {
                _settings.SimplifiedSvg = value;
                RaisePropertyChanged();
                _settings.Save();
            }
        }

        private void SetAutoRunSetting(bool turnOn)
        {
            try
            {
                // Opened writable under the current user's Run key; a missing key returns without
                // touching the setting.
                using (var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (key == null)
                    {
                        return;
                    }

                    if (turnOn) // turn on
                    {
                        // The process path is quoted so a path with spaces still runs as one
                        // command.
                        key.SetValue("Elrevo", '\"' + Environment.ProcessPath + '\"');
                        _settings.AutoRun = true;
                    } 
                    else // turn off
                    {
                        // DeleteValue without the throw flag throws when the value is absent, so
                        // presence is checked first.
                        if (key.GetValue("Elrevo") != null)
                        {
                            key.DeleteValue("Elrevo");
                        }
                        _settings.AutoRun = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Registry errors such as denied access are logged and swallowed, and the setting
                // stays unchanged.
                Logger.Log(e);
            }
        }
    }
}
