/*
 * Window whose constructor, after loading its XAML components, points the wbMain browser at
 * Glosarry.htm in the calling assembly's directory.
 */
using System;
using System.Windows;

namespace norvivia
{
    /// <summary>
    /// Interaction logic for Glossary.xaml
    /// </summary>
    public partial class Glossary : Window
    {
        
        public Glossary()
        {
            InitializeComponent();

            Uri glossaryWebPage = new Uri(System.IO.Path.Combine(Shared.GetAssemblyPath(), "Glosarry.htm"), UriKind.Absolute);
            wbMain.Navigate(glossaryWebPage);            
        }

    }
}
