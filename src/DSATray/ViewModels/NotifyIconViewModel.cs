using DSAUtility;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSATray.ViewModels
{
    /// <summary>
    /// Every command getter builds a new DelegateCommand on each read, with no CanExecuteFunc, so
    /// all tray commands are always enabled.
    /// </summary>
    public class NotifyIconViewModel
    {
        /// <summary>
        /// Context menu shown in the system tray icon's context menu, bound to <see cref="TaskbarIcon.ContextMenu"/> 
        /// </summary>
        public ContextMenu ContextMenu
        {
            get
            {
                ContextMenu menu;
                if(!Common.IsRequiredDotNetVersionInstalled() && Common.IsUpdateInstall())
                {
                    menu = (ContextMenu)Application.Current.FindResource("PrimarySysTrayMenu");
                }
                else
                {
                    menu = (ContextMenu)Application.Current.FindResource("PrimarySysTrayMenu");
                }
                if(menu == null)
                {
                    return null;
                }
                // Every item must be a MenuItem; a Separator or other element in the menu would
                // throw InvalidCastException here.
                foreach(MenuItem item in menu.Items)
                {
                    // Matched on the x:Name from XAML, so renaming an item there leaves its XAML
                    // header unlocalized; headers are re-read from Resources on every access.
                    switch(item.Name)
                    {
                        case "CheckForNewDrivers":
                            item.Header = Resources.Resources.CheckForNewDrivers;
                            break;
                        case "Settings":
                            item.Header = Resources.Resources.Settings;
                            break;
                        case "FrequentlyAskedQuestions":
                            item.Header = Resources.Resources.FrequentlyAskedQuestions;
                            break;
                        case "GetSupport":
                            item.Header = Resources.Resources.GetSupport;
                            break;
                        case "ProductImprovementOptIn":
                            item.Header = Resources.Resources.ProductImprovementOptIn;
                            break;
                        case "Exit":
                            item.Header = Resources.Resources.Exit;
                            break;
                    }
                }
                return menu;
            }
        }

        #region Commands

        /// <summary>
        /// Action bound to the "Check for new drivers" button
        /// </summary>
        public ICommand CheckForDriversCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => 
                    {
                        // Starting a URL relies on shell execution to open it in the default
                        // browser.
                        Process.Start(GetDsaUrl());
                    }
                };
            }
        }

        /// <summary>
        /// Action bound to the "FAQ" button
        /// </summary>
        public ICommand FrequentlyAskQuestionsCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => 
                    {
                        Process.Start(GetFaqUrl());
                    }
                };
            }
        }

        /// <summary>
        /// Action bound to the "Get Support" button
        /// </summary>
        public ICommand GetSupportCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => 
                    {
                        Process.Start(GetSupportUrl());
                    }
                };
            }
        }

        /// <summary>
        /// Action bound to the "Settings" button
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () 
                        => { 
                            //Check if a settings windows is already open
                            //If it isn't then create a new one and open it
                            try
                            {
                                // Reuse an open settings window so only one exists at a time.
                                if (Application.Current.Windows.OfType<SettingsScreen>().Any())
                                {
                                    Application.Current.Windows.OfType<SettingsScreen>().First().Show();
                                }
                                else
                                {
                                    var wind = new SettingsScreen();
                                    wind.Show();
                                }
                            }
                            catch(Exception e)
                            {
                                DsaUtility.Logging.TraceError(e, GetType());
                                // DefaultDesktopOnly lets the box appear without an owner window,
                                // since the command runs from the tray.
                                MessageBox.Show(Resources.Resources.Settings_OpenWindowFailure,
                                    Resources.Resources.Settings, 
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Hand,
                                    MessageBoxResult.OK,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                // Close any settings window left over from the failed attempt so
                                // the next click creates a fresh one.
                                if (Application.Current.Windows.OfType<SettingsScreen>().Any())
                                {
                                    Application.Current.Windows.OfType<SettingsScreen>().First().Close();
                                }
                            }
                        }
                };
            }
        }

        /// <summary>
        /// Action bound to the 'Data Collection Agent Opt In' button
        /// </summary>
        public ICommand DcaToggleOptInCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        try
                        {
                            string path;
                            // Launch the local DCA executable when available, otherwise open the
                            // ICIP opt-in page.
                            if (DcaHelper.IsDcaAvailable())
                            {
                                path = DcaHelper.DcaExecutablePath();
                            }
                            else
                            {
                                path = GetIcipUrl();
                            }
                            Process.Start(path);
                        }
                        catch (Exception e)
                        {
                            // Failures are only logged; unlike the settings command, the user sees
                            // no message.
                            DSAUtility.DsaUtility.Logging.TraceError("Unable to run ICIP Command", e, GetType());
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Action bound to the "Exit" button
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                // Shutdown ends the whole application, not only the tray icon.
                return new DelegateCommand
                {
                    CommandAction = () => { Application.Current.Shutdown(); }
                };
            }
        }

        #endregion Commands

        /// <summary>
        /// Returns the appropriate URL to the driver management portal based 
        /// on the culture of the application
        /// </summary>
        /// <returns>URL to be used for the portal</returns>
        private static string GetDsaUrl()
        {
            string url;
            // The web controller's culture-specific URL wins; the resource URLs are only used when
            // it returns false.
            if (WebController.GetInstance().GetDsaUrl(CultureInfo.CurrentCulture, Common.IsProdBuild(), out url))
            {
                return url;
            }

            // Any non-production build falls back to the beta portal URL.
            return !Common.IsProdBuild() ? 
                Resources.Resources.DsaBetaUrl :
                Resources.Resources.DsaUrl;
        }

        /// <summary>
        /// Returns the appropriate URL to the FAQ based on the culture of the application
        /// </summary>
        /// <returns></returns>
        private static string GetFaqUrl()
        {
            string url;
            // Falls back to the resource FAQ URL when no culture-specific one is returned.
            if (WebController.GetInstance().GetFaqUrl(CultureInfo.CurrentCulture, out url))
            {
                return url;
            }

            return Resources.Resources.FAQUrl;
        }

        /// <summary>
        /// Returns the appropriate URL to the support site based on the culture of the 
        /// application
        /// </summary>
        /// <returns></returns>
        private static string GetSupportUrl()
        {
            string url;
            // Falls back to the resource support URL when no culture-specific one is returned.
            if (WebController.GetInstance().GetSupportUrl(CultureInfo.CurrentCulture, out url))
            {
                return url;
            }

            return Resources.Resources.SupportUrl;
        }

        /// <summary>
        /// Returns the appropriate URL to the ICIP opt-in page based on the culture of the 
        /// application
        /// </summary>
        /// <returns>URL to be used for ICIP opt.</returns>
        private static string GetIcipUrl()
        {
            string url;
            // Falls back to the resource ICIP link when no culture-specific one is returned.
            if (WebController.GetInstance().GetIcipUrl(CultureInfo.CurrentCulture, out url))
            {
                return url;
            }

            return Resources.Resources.IcipLink;
        }
    }
}
