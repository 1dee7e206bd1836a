/*
 * Merges the plugin's resource dictionaries into the application resources: the listed Material
 * theme files, the plugin styles and a shared dictionary, followed by a color style step for
 * hosted use. Application.Current must exist before LoadTelerikResource is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Thorlabs.Device.Plugin.UserControls;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin;
using System.Windows.Documents;
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginTheme
    {
        public static void LoadTelerikResource(bool isStandAlone)
        {

            List<string> themeFiles = new List<string>() { };

            //Load Telerik Resource
            foreach (string item in themeFiles)
            {
                // Each listed theme name is appended to the Material theme path, and the
                // dictionary is merged only if no merged dictionary already has the same Source.
                string themeFile = string.Format(@"/Telerik.Windows.Themes.Material;component/Themes/" + item);
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri(themeFile, UriKind.RelativeOrAbsolute);
                if (IsNewResourceDictionary(dict))
                {
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
            }

            //Load Plugin Style
            ResourceDictionary pluginStyle = new ResourceDictionary();
            pluginStyle.Source = new Uri(string.Format(@"/Thorlabs.SA201B.Plugin;component/Styles/PluginStyles.xaml"), UriKind.RelativeOrAbsolute);
            // These two dictionaries skip the duplicate check, so each call merges them again.
            // Because they are merged later, their keys take precedence over the theme
            // dictionaries.
            Application.Current.Resources.MergedDictionaries.Add(pluginStyle);

            //Load Dictionary
            ResourceDictionary dicStyle = new ResourceDictionary();
            dicStyle.Source = new Uri(string.Format(@"/Thorlabs.SA201B.Plugin;component/Styles/Dictionary.xaml"), UriKind.RelativeOrAbsolute);
            Application.Current.Resources.MergedDictionaries.Add(dicStyle);



            //Set color style
            if (!isStandAlone)
            {
                //Get color style
                SetColorStyle();
            }
        }

        /// <summary>
        /// Returns false as soon as a merged dictionary's Source Uri equals the candidate's.
        /// Returns true when none matches or the list is empty.
        /// </summary>
        static bool IsNewResourceDictionary(ResourceDictionary dict)
        {
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                ResourceDictionary d = Application.Current.Resources.MergedDictionaries[i];
                if (d.Source == dict.Source)
                {
                    return false;
                }
            }
            return true;
        }

        public static void SetColorStyle()
        {

        }
    }
}
