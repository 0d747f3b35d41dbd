/*
 * Defines two WPF attached properties, HeaderText and BodyText, that let any element carry a
 * tooltip header string and body string, each defaulting to empty. The static Get and Set pairs
 * follow the naming WPF needs for XAML attribute syntax, and they read or write the value on the
 * given object.
 */
using System;
using System.Windows;

namespace EthernetIPTool.Components.UI
{
    class MyTooltipData : DependencyObject
    {
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.RegisterAttached("HeaderText",
                                                typeof(string),
                                                typeof(MyTooltipData),
                                                new PropertyMetadata(""));

        public static readonly DependencyProperty BodyTextProperty =
            DependencyProperty.RegisterAttached("BodyText",
                                                typeof(string),
                                                typeof(MyTooltipData),
                                                new PropertyMetadata(""));

        /// <summary>
        /// Throws on a null target instead of letting SetValue fail. A null text is stored as given
        /// and replaces the empty default.
        /// </summary>
        public static void SetHeaderText(DependencyObject d, string text)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }

            d.SetValue(HeaderTextProperty, text);
        }

        /// <summary>
        /// Returns the empty default when nothing was set on d.
        /// </summary>
        public static string GetHeaderText(DependencyObject d)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }
            return (string)d.GetValue(HeaderTextProperty);
        }


        public static void SetBodyText(DependencyObject d, string text)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }

            d.SetValue(BodyTextProperty, text);
        }

        public static string GetBodyText(DependencyObject d)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }

            return (string)d.GetValue(BodyTextProperty);
        }
    }
}
