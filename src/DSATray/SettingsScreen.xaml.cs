/*
 * Adds the assembly version, plus an ALPHA or BETA suffix for dev or beta builds, to the window
 * title, and hides the session-override panels in production builds.
 */
using System;
using System.Reflection;
using System.Windows;

namespace DSATray
{
    /// <summary>
    /// Interaction logic for SettingsScreen.xaml
    /// </summary>
    public partial class SettingsScreen : Window
    {
        public SettingsScreen()
        {
            InitializeComponent();

            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var alphaBetaSuffix = "";
            if (DSAUtility.Common.IsDevBuild())
            {
                alphaBetaSuffix = " ALPHA";
            }
            else if(DSAUtility.Common.IsBetaBuild())
            {
                alphaBetaSuffix = " BETA";
            }
            Title = Title + " " + version + alphaBetaSuffix;

            // Only show session overrides outside of production
            var sessionOverrideVisibility = DSAUtility.Common.IsProdBuild() ? Visibility.Hidden : Visibility.Visible;
            // Hidden, unlike Collapsed, still reserves the panels' layout space.
            SourceEnvironmentStackPanel.Visibility = sessionOverrideVisibility;
            OverrideIntelDetectionStackPanel.Visibility = sessionOverrideVisibility;
        }
    }
}
